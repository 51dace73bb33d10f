using UnityEngine;

/// <summary>
/// State of the on-screen driving controls under Canvas/CarControls, which WheelDrive_HN reads
/// each frame. Each control's press and release handlers are wired to its pointer down and up.
/// </summary>
public class MobileInput : MonoBehaviour
{
    public float gasInputMobile;
    public float brakeInputMobile;
    public float steeringInputMobile;
    // Seconds the brake control has been held; WheelDrive_HN reverses after 0.5 s and sets it
    // back to 0 while the car moves forward.
    public float brakeDurationForReverseGear;

    // 0 tilt, 1 buttons, 2 wheel, as CarGameSettingsPanel's toggles.
    int controlType;
    float controlSensitivity;

    public static MobileInput ins;

    void Awake()
    {
        ins = this;
        controlType = PlayerPrefs.GetInt("ControlType", 0);
        controlSensitivity = PlayerPrefs.GetFloat("ControlSensitivity", 1);
    }

    void Update()
    {
        if (brakeInputMobile > 0f)
        {
            brakeDurationForReverseGear += Time.deltaTime;
        }

        // With tilt control the steering follows the device's sideways tilt, replacing what the
        // steering buttons set.
        if (controlType == 0)
        {
            steeringInputMobile = Mathf.Clamp(Input.acceleration.x * controlSensitivity, -1f, 1f);
        }
    }

    public float getControlSensitivity()
    {
        return controlSensitivity;
    }

    public void OnControlSettingsChanged(int controlType, float controlSensitivity)
    {
        this.controlType = controlType;
        this.controlSensitivity = controlSensitivity;
        // Drops a tilt value left over from the previous control type.
        steeringInputMobile = 0f;
    }

    public void onGasPressed()
    {
        gasInputMobile = 1f;
    }

    public void onGasReleased()
    {
        gasInputMobile = 0f;
    }

    public void onBrakePressed()
    {
        brakeInputMobile = 1f;
    }

    public void onBrakeReleased()
    {
        brakeInputMobile = 0f;
        brakeDurationForReverseGear = 0f;
    }

    public void onLeftPressed()
    {
        steeringInputMobile = -1f;
    }

    public void onLeftReleased()
    {
        steeringInputMobile = 0f;
    }

    public void onRightPressed()
    {
        steeringInputMobile = 1f;
    }

    public void onRightReleased()
    {
        steeringInputMobile = 0f;
    }
}
