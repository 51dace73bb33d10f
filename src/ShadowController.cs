using UnityEngine;

/// <summary>
/// Keeps a shadow object following this object, slightly below it and turned with its yaw and roll.
/// </summary>
public class ShadowController : MonoBehaviour
{
    public Transform shadowPrefab;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.position;
        pos.y -= 0.1f;
        shadowPrefab.position = pos;
        // Pitch is left at zero so the shadow does not tip when the object pitches.
        shadowPrefab.eulerAngles = new Vector3(0, transform.eulerAngles.y, transform.eulerAngles.z);
    }
}
