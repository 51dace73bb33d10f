using UnityEngine;

/// <summary>
/// Inputs for an AI copy of a car (WheelDrive_HN reads them when isAI): full gas, steering back
/// to the lane it started in, and braking when a ray straight ahead hits something close.
/// </summary>
public class AICar : MonoBehaviour
{
    // Distance along the lane, ahead of the car's place on it, of the point it steers toward.
    float lookAhead = 10f;
    // A hit straight ahead closer than this brakes.
    float brakeDistance = 15f;

    Vector3 laneStart;
    Vector3 laneDirection;

    void Start()
    {
        laneStart = transform.position;
        laneDirection = transform.forward;
    }

    public float getGasInput()
    {
        return 1f;
    }

    /// <summary>
    /// -1 is full left and 1 full right: the sine of the angle between the car's heading and its
    /// lane point ahead.
    /// </summary>
    public float getSteeringInput()
    {
        float along = Vector3.Dot(transform.position - laneStart, laneDirection);
        Vector3 target = transform.InverseTransformPoint(laneStart + laneDirection * (along + lookAhead));
        return target.x / target.magnitude;
    }

    public float getBrakeInput()
    {
        RaycastHit hit;
        if (Physics.Raycast(transform.position + transform.up * 0.5f, transform.forward, out hit, brakeDistance))
        {
            return 1f;
        }
        return 0f;
    }
}
