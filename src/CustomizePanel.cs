using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The garage's customize menu on Canvas/CustomizePanel: the option buttons (CustomizeOptions), the
/// paint options (PaintOptions) and one sub-panel per setting, shown in place of the options. The
/// sub-panels' sliders and toggles are read and saved by CarSetupManager.
/// </summary>
public class CustomizePanel : MonoBehaviour
{
    public static CustomizePanel ins;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        // Hidden in Start rather than Awake, so ins is already set while the panel is inactive.
        closeCustomizePanel();
    }

    public void showCustomizePanel()
    {
        gameObject.SetActive(true);
        transform.Find("RideHeightPanel").gameObject.SetActive(false);
        transform.Find("TireWidthPanel").gameObject.SetActive(false);
        transform.Find("WheelSizePanel").gameObject.SetActive(false);
        transform.Find("DriveTypePanel").gameObject.SetActive(false);
        transform.Find("GlassOpacityPanel").gameObject.SetActive(false);
        transform.Find("PaintOptions").gameObject.SetActive(false);
        transform.Find("CustomizeOptions").gameObject.SetActive(true);
    }

    public void closeCustomizePanel()
    {
        gameObject.SetActive(false);
    }

    public void showPaintOptions()
    {
        transform.Find("CustomizeOptions").gameObject.SetActive(false);
        transform.Find("PaintOptions").gameObject.SetActive(true);
    }

    /// <summary>
    /// The show*Panel methods set the sliders from the selected car's saved values; a value that
    /// differs from the slider's fires its onValueChanged, which applies it to the car and writes
    /// its label.
    /// </summary>
    public void showRideHeightPanel()
    {
        SetupCar car = CarSetupManager.ins.getSelectedCar();
        Transform bgImage = showSubPanel("RideHeightPanel");
        bgImage.Find("FrontRideHeightSlider").GetComponent<Slider>().value = car.frontRideHeight;
        bgImage.Find("RearRideHeightSlider").GetComponent<Slider>().value = car.rearRideHeight;
        bgImage.Find("RideStiffnessSlider").GetComponent<Slider>().value = car.dampingRatio;
        CarSetupManager.ins.currentCustomizationOption = CarSetupManager.CUSTOMIZATIONOPTION_RIDEHEIGHT;
    }

    public void closeRideHeightPanel()
    {
        closeSubPanel("RideHeightPanel");
    }

    public void showTireWidthPanel()
    {
        SetupCar car = CarSetupManager.ins.getSelectedCar();
        Transform bgImage = showSubPanel("TireWidthPanel");
        bgImage.Find("FrontTireWidthSlider").GetComponent<Slider>().value = car.frontTireWidth;
        bgImage.Find("FrontTirePositionSlider").GetComponent<Slider>().value = car.frontTirePos;
        bgImage.Find("RearTireWidthSlider").GetComponent<Slider>().value = car.rearTireWidth;
        bgImage.Find("RearTirePositionSlider").GetComponent<Slider>().value = car.rearTirePos;
        CarSetupManager.ins.currentCustomizationOption = CarSetupManager.CUSTOMIZATIONOPTION_TIREWIDTH;
    }

    public void closeTireWidthPanel()
    {
        closeSubPanel("TireWidthPanel");
    }

    public void showWheelSizePanel()
    {
        SetupCar car = CarSetupManager.ins.getSelectedCar();
        Transform bgImage = showSubPanel("WheelSizePanel");
        bgImage.Find("FrontWheelSizeSlider").GetComponent<Slider>().value = car.frontWheelSize;
        bgImage.Find("RearWheelSizeSlider").GetComponent<Slider>().value = car.rearWheelSize;
        CarSetupManager.ins.currentCustomizationOption = CarSetupManager.CUSTOMIZATIONOPTION_WHEELSIZE;
    }

    public void closeWheelSizePanel()
    {
        closeSubPanel("WheelSizePanel");
    }

    public void showDriveTypePanel()
    {
        SetupCar car = CarSetupManager.ins.getSelectedCar();
        Transform bgImage = showSubPanel("DriveTypePanel");
        // Each toggle is set, so the right one is on whether or not they share a ToggleGroup.
        bgImage.Find("RWDToggle").GetComponent<Toggle>().isOn = car.driveType == DriveType_HN.RearWheelDrive;
        bgImage.Find("FWDToggle").GetComponent<Toggle>().isOn = car.driveType == DriveType_HN.FrontWheelDrive;
        bgImage.Find("AWDToggle").GetComponent<Toggle>().isOn = car.driveType == DriveType_HN.AllWheelDrive;
        bgImage.Find("MaxSteeringAngleSlider").GetComponent<Slider>().value = car.maxSteeringAngle;
        CarSetupManager.ins.currentCustomizationOption = CarSetupManager.CUSTOMIZATIONOPTION_DRIVETYPE;
    }

    public void closeDriveTypePanel()
    {
        closeSubPanel("DriveTypePanel");
    }

    public void showGlassOpacityPanel()
    {
        SetupCar car = CarSetupManager.ins.getSelectedCar();
        Transform bgImage = showSubPanel("GlassOpacityPanel");
        bgImage.Find("GlassOpacitySlider").GetComponent<Slider>().value = car.glassOpacity;
        CarSetupManager.ins.currentCustomizationOption = CarSetupManager.CUSTOMIZATIONOPTION_GLASSOPACITY;
    }

    public void closeGlassOpacityPanel()
    {
        closeSubPanel("GlassOpacityPanel");
    }

    /// <summary>
    /// Shows the sub-panel in place of the options and returns its BgImage.
    /// </summary>
    private Transform showSubPanel(string panelName)
    {
        transform.Find("CustomizeOptions").gameObject.SetActive(false);
        transform.Find("PaintOptions").gameObject.SetActive(false);
        transform.Find(panelName).gameObject.SetActive(true);
        return transform.Find(panelName).Find("BgImage");
    }

    private void closeSubPanel(string panelName)
    {
        transform.Find(panelName).gameObject.SetActive(false);
        transform.Find("CustomizeOptions").gameObject.SetActive(true);
    }
}
