using UnityEngine;

/// <summary>
/// Sits on the car beside WheelDrive_HN and, every frame, keeps the suspension of the car's active
/// WheelColliders damped by dampingRatio and their force application point forceShift below the
/// centre of mass, so values set by SetupCar and WheelDrive_HN take effect at once.
/// </summary>
public class EasySuspension_HN : MonoBehaviour
{
    public float dampingRatio;
    public float forceShift;

    void Update()
    {
        WheelCollider[] wheels = GetComponentsInChildren<WheelCollider>();
        Rigidbody body = GetComponent<Rigidbody>();
        // The car's mass is shared evenly by its wheels.
        float massPerWheel = body.mass / wheels.Length;

        foreach (WheelCollider wheel in wheels)
        {
            // dampingRatio is the share of critical damping, 2 * sqrt(spring * mass).
            JointSpring spring = wheel.suspensionSpring;
            spring.damper = 2f * dampingRatio * Mathf.Sqrt(spring.spring * massPerWheel);
            wheel.suspensionSpring = spring;

            // The distance is measured up from the base of the wheel: from there to the centre of
            // mass, less forceShift.
            Vector3 wheelPosition = transform.InverseTransformPoint(wheel.transform.position);
            wheel.forceAppPointDistance = body.centerOfMass.y - wheelPosition.y + wheel.radius - forceShift;
        }
    }
}
