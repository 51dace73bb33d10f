using UnityEngine;

/// <summary>
/// The car's dials: each needle turns about its local Z axis from its start angle (value at the
/// range's minimum) to its end angle (value at the maximum), in proportion to the value.
/// </summary>
public class DashBoard : MonoBehaviour
{
    public Transform speedNeedle;
    public float speedNeedleStartAngle;
    public float speedNeedleEndAngle;

    public Transform rpmNeedle;
    public float rpmNeedleStartAngle;
    public float rpmNeedleEndAngle;

    /// <summary>
    /// Values outside a range hold the needle at its end. Speed is negative in reverse and is
    /// shown by its size, as the speed dial text is.
    /// </summary>
    public void updateDashBoard(float speed, float minSpeed, float maxSpeed, float rpm, float minRpm, float maxRpm)
    {
        float speedAngle = Mathf.Lerp(speedNeedleStartAngle, speedNeedleEndAngle, Mathf.InverseLerp(minSpeed, maxSpeed, Mathf.Abs(speed)));
        speedNeedle.localEulerAngles = new Vector3(0f, 0f, speedAngle);

        float rpmAngle = Mathf.Lerp(rpmNeedleStartAngle, rpmNeedleEndAngle, Mathf.InverseLerp(minRpm, maxRpm, rpm));
        rpmNeedle.localEulerAngles = new Vector3(0f, 0f, rpmAngle);
    }
}
