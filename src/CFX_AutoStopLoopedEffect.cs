using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
    public float effectDuration = 2.5f;
    float timeLeft;

    void OnEnable()
    {
        // The countdown restarts each time the object is enabled.
        timeLeft = effectDuration;
    }

    void Update()
    {
        // Once timeLeft passes zero the check skips, so Stop is called only once.
        if (timeLeft > 0)
        {
         timeLeft -= Time.deltaTime;
         if (timeLeft <= 0)
         {
             GetComponent<ParticleSystem>().Stop(true);
             var demo = gameObject.GetComponent<CFX_Demo_Translate>();
             if (demo != null) demo.enabled = false;
         }
        }
    }
}
