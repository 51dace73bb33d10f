using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
    public float effectDuration = 2.5f;
    float d;

    void OnEnable()
    {
        // The countdown restarts each time the object is enabled.
        d = effectDuration;
    }

    void Update()
    {
        // Once d passes zero the check skips, so Stop is called only once.
        if (d > 0)
        {
         d -= Time.deltaTime;
         if (d <= 0)
         {
             GetComponent<ParticleSystem>().Stop(true);
             var demo = gameObject.GetComponent<CFX_Demo_Translate>();
             if (demo != null) demo.enabled = false;
         }
        }
    }
}
