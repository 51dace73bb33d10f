using UnityEngine;

/// <summary>
/// Sits beside a WheelCollider and reports how much its tire slips; WheelDrive_HN's traction
/// control reads totalSlip.
/// </summary>
public class WheelController : MonoBehaviour
{
    public float totalSlip;

    WheelCollider wheelCollider;

    void Awake()
    {
        wheelCollider = GetComponent<WheelCollider>();
    }

    // FixedUpdate runs before Update, so WheelDrive_HN's Update reads this frame's slip.
    void FixedUpdate()
    {
        WheelHit hit;
        if (wheelCollider.GetGroundHit(out hit))
        {
            totalSlip = Mathf.Abs(hit.forwardSlip) + Mathf.Abs(hit.sidewaysSlip);
        }
        else
        {
            totalSlip = 0f;
        }
    }
}
