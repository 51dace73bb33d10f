/*
 * Runs the garage car-setup screen: it finds every SetupCar under this object, picks the one whose
 * index was saved in PlayerPrefs, and routes UI callbacks to that selected car. Awake publishes
 * the instance as a static singleton. Start then indexes the cars, so any method that reads
 * selectedCar or cars depends on Start having run. Slider and toggle handlers find their controls
 * by fixed paths under the GarageManager canvas and pass the values to SetupCar. Editing follows a
 * preview, then save or cancel, pattern: a change handler previews a value, save persists it,
 * cancel resets it, and both save and cancel close the panel and clear currentCustomizationOption.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CarSetupManager : MonoBehaviour
{

    public Transform[] parts;

    /// <summary>
    /// Base prices. The paint and rim-customization costs are returned unchanged; the five upgrade
    /// costs are scaled by the getters further down.
    /// </summary>
    private int bodyPaintCost = 500;
    private int rimPaintCost = 250;
    private int rimCustomizationCost = 500;
    private int torqueUpgradeCost = 250;
    private int engineUpgradeCost = 500;
    private int topSpeedUpgradeCost = 250;
    private int accelerationUpgradeCost = 250;
    private int brakeUpgradeCost = 250;

    /// <summary>
    /// Filled by initCars in GetComponentsInChildren order; the position in this array is the car
    /// index used by every int-index method here and stored under SelectedCarIndex.
    /// </summary>
    public SetupCar[] cars;

    /// <summary>
    /// initCars replaces this with a new empty list, so cars added through addAICar before Start
    /// are discarded.
    /// </summary>
    public List<SetupCar> aiCars;

    // Paint Customization Options
    public string currentPaintOption;

    /// <summary>
    /// Values for currentPaintOption. setColor, showColorMenu, saveColor and the gloss and metallic
    /// handlers act only on BODY or RIM; with NONE or any other value they do nothing, except that
    /// saveColor still closes the scroll view.
    /// </summary>
    public const string PAINTOPTION_CAR_BODY = "PaintOptionCarBody";
    public const string PAINTOPTION_RIM = "PaintOptionRim";
    public const string PAINTOPTION_NONE = "PaintOptionNone";

    // Other Customization Options
    public string currentCustomizationOption;

    /// <summary>
    /// Values for currentCustomizationOption. showRimCustomizationMenu sets RIM, and each save or
    /// cancel of a customization panel sets NONE.
    /// </summary>
    public const string CUSTOMIZATIONOPTION_RIM = "CustomizationOptionRim";
    public const string CUSTOMIZATIONOPTION_RIDEHEIGHT = "CustomizationOptionRideHeight";
    public const string CUSTOMIZATIONOPTION_TIREWIDTH = "CustomizationOptionTireWidth";
    public const string CUSTOMIZATIONOPTION_WHEELSIZE = "CustomizationOptionWheelSize";
    public const string CUSTOMIZATIONOPTION_DRIVETYPE = "CustomizationOptionDriveType";
    public const string CUSTOMIZATIONOPTION_GLASSOPACITY = "CustomizationOptionGlassOpacity";
    public const string CUSTOMIZATIONOPTION_NONE = "CustomizationOptionNone";

    /// <summary>
    /// Set in initCars and setActiveCar; purchaseCar changes selectedCar without updating carIndex.
    /// </summary>
    private SetupCar selectedCar;
    /// <summary>
    /// setColor uses carIndex to ask CarHolderManager for the displayed car whose wheels get the
    /// rim colour.
    /// </summary>
    private int carIndex;

    /// <summary>
    /// Singleton handle set in Awake, so other components can use it from their own Start; if
    /// several instances exist, the last one to wake wins.
    /// </summary>
    public static CarSetupManager ins;

    public void Awake()
    {
        ins = this;
    }

    // Use this for initialization
    void Start()
    {
        // Both options start at NONE, so no paint or customization target is active until the UI
        // sets one.
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
        currentPaintOption = PAINTOPTION_NONE;
        // showCars runs after initCars, so the cars are indexed and selectedCar is set by the time
        // it runs.
        initCars();
        CarHolderManager.ins.showCars();
    }

    public int getBodyPaintCost(){ return bodyPaintCost; }
    public int getRimPaintCost() { return rimPaintCost; }
    public int getRimCustomizationCost() { return rimCustomizationCost; }
    /// <summary>
    /// Each upgrade costs (base + defaultPrice/10) * (current level + 1), using integer division.
    /// For example, an engine upgrade on a car with defaultPrice 20000 costs (500+2000)*1 = 2500 at
    /// level 0 and 7500 at level 2. With defaultPrice 1234 the added part is 123. These getters
    /// need selectedCar, so they fail before Start.
    /// </summary>
    public int getEngineUpgradeCost() { return (engineUpgradeCost + selectedCar.defaultPrice / 10) * (selectedCar.engineUpgradeLevel + 1); }
    public int getTorqueUpgradeCost() { return (torqueUpgradeCost + selectedCar.defaultPrice / 10) * (selectedCar.torqueUpgradeLevel + 1); }
    public int getTopSpeedUpgradeCost() { return (topSpeedUpgradeCost + selectedCar.defaultPrice / 10) * (selectedCar.topSpeedUpgradeLevel + 1); }
    public int getAccelerationUpgradeCost() { return (accelerationUpgradeCost + selectedCar.defaultPrice / 10) * (selectedCar.accelerationUpgradeLevel + 1); }
    public int getBrakeUpgradeCost() { return (brakeUpgradeCost + selectedCar.defaultPrice / 10) * (selectedCar.brakeUpgradeLevel + 1); }

    /// <summary>
    /// Marks the Purchase_Body mission complete when it is the active mission and its flag is still
    /// 0, so the flag is written at most once.
    /// </summary>
    private void initMission()
    {
        if (PlayerPrefs.GetString("Mission", "").Equals("Purchase_Body") && PlayerPrefs.GetInt("Mission_Purchase_Body", 0) == 0)
        {
            PlayerPrefs.SetInt("Mission_Purchase_Body", 1); // Purchase Body Mission Completed
            PlayerPrefs.Save();
        }
    }

    private void initCars()
    {

        // Finds active SetupCar components, including one on this object itself if present; their
        // order fixes each car's index.
        cars = GetComponentsInChildren<SetupCar>();
        aiCars = new List<SetupCar>();

        int i = 0;
        foreach (SetupCar car in cars)
        {
            // Each car receives its array position as its index, which saveSelectedCarIndex later
            // stores.
            car.initCar(i);
            i++;
        }

        // The saved index is used without a range check; a stored value outside cars throws
        // IndexOutOfRangeException here.
        int index = getSelectedCarIndex();
        selectedCar = cars[index];
        carIndex = index;
    }

    public void addAICar(SetupCar car)
    {
        aiCars.Add(car);
    }

    public int getSelectedCarIndex()
    {
        // Returns 0 when no selection has been saved yet, so the first car in the array is the
        // default.
        return PlayerPrefs.GetInt("SelectedCarIndex", 0);
    }

    public void saveSelectedCarIndex()
    {
        // Only a purchased car is remembered, so previewing an unowned car never changes which car
        // loads next time.
        if (!selectedCar.purchased) { return; }
        PlayerPrefs.SetInt("SelectedCarIndex", selectedCar.index);
        PlayerPrefs.Save();
    }

    public void resetBodyColor()
    {
        selectedCar.resetBodyColor();
    }

    /// <summary>
    /// setBodyColorAICar, setBodyColor and the other car-taking methods below just forward to the
    /// given SetupCar, which may be an AI car rather than the selected one.
    /// </summary>
    public void setBodyColorAICar(SetupCar car, Color color)
    {
        car.setBodyColor(color);
    }

    public void setBodyColor(SetupCar car, Color color)
    {
        car.setBodyColor(color);
    }

    public void changeBodyColor(Color color)
    {
        selectedCar.changeBodyColor(color);
    }

    public void setBodyColor(SetupCar car, Transform source)
    {
        car.setBodyColor(source);
    }

    /// <summary>
    /// Called by each palette button created in ColorSelector, with that button as source. For body
    /// paint the button transform is handed to SetupCar. For rim paint only the button's Image
    /// colour is used, applied to the wheels of the car CarHolderManager holds at carIndex.
    /// </summary>
    public void setColor(Transform source)
    {
        if (currentPaintOption == PAINTOPTION_CAR_BODY)
        {
            selectedCar.setBodyColor(source);
        }
        else if (currentPaintOption == PAINTOPTION_RIM)
        {
            selectedCar.setRimColor(source.GetComponent<Image>().color, CarHolderManager.ins.getCar(carIndex).GetComponent<WheelDrive_HN>().getWheelsParent());
        }
    }

    private void setBodyGlossinessAndMetallic(SetupCar car)
    {
        car.setBodyGlossinessAndMetallic();
    }

    private void setRimGlossinessAndMetallic(SetupCar car)
    {
        car.setRimGlossinessAndMetallic();
    }

    public void saveBodyColor(SetupCar car)
    {
        car.saveBodyColor();
    }

    public void saveSelectedCarBodyColor()
    {
        selectedCar.saveBodyColor();
    }

    public void showColorMenu()
    {
        // Copies the current body and rim paint into the previous* fields before the picker opens,
        // so the values from before editing stay on record while the buttons and sliders overwrite
        // the live ones.
        selectedCar.previousBodyColor = selectedCar.bodyColor;
        selectedCar.previousBodyColorGloss = selectedCar.bodyColorGloss;
        selectedCar.previousBodyColorMetallic = selectedCar.bodyColorMetallic;
        selectedCar.previousRimColor = selectedCar.rimColor;
        selectedCar.previousRimColorGloss = selectedCar.rimColorGloss;
        selectedCar.previousRimColorMetallic = selectedCar.rimColorMetallic;

        // The palette is built only on the first call; later calls just reuse the existing
        // buttons.
        ColorSelector.ins.initColorButtons();
        CarHolderManager.ins.showScrollView();

        // The gloss and metallic sliders are moved to the values of whichever surface is being
        // painted.
        if (currentPaintOption == PAINTOPTION_CAR_BODY)
        {
            ColorSelector.ins.setGlossValue(selectedCar.bodyColorGloss);
            ColorSelector.ins.setMetallicValue(selectedCar.bodyColorMetallic);
        }
        else if(currentPaintOption == PAINTOPTION_RIM)
        {
            ColorSelector.ins.setGlossValue(selectedCar.rimColorGloss);
            ColorSelector.ins.setMetallicValue(selectedCar.rimColorMetallic);
        }
        
    }

    public void saveColor()
    {
        if (currentPaintOption == PAINTOPTION_CAR_BODY) {
            selectedCar.saveBodyColor();
        }
        else if (currentPaintOption == PAINTOPTION_RIM)
        {
            // Rim previews are stored in previewColor, so that colour is copied into rimColor
            // before saving. Body paint is saved directly.
            selectedCar.rimColor = selectedCar.previewColor;
            selectedCar.saveRimColor();
        }

        // Runs for every paint option, including NONE.
        CarHolderManager.ins.closeScrollView();
    }

    public void setRimColor(SetupCar car, Color color, Transform wheelsParent)
    {
        car.setRimColor(color, wheelsParent);
    }

    public void saveRimColor(SetupCar car)
    {
        car.saveRimColor();
    }

    public void resetRimColor()
    {
        selectedCar.resetRimColor();
    }

    public void OnMetallicChanged()
    {
        // The slider is found by its path on each call, so renaming or moving it in the hierarchy
        // breaks this handler. The label shows two decimals; for example, 0.456 is displayed as
        // "0.46".
        Slider slider = GarageManager.ins.getCanvas().Find("ScrollView").Find("BgImage").Find("MetallicSlider").GetComponent<Slider>();
        float value = slider.value;
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");

        // The value goes into the field for the surface being painted, and that surface's material
        // is reapplied at once as a preview.
        if (currentPaintOption == PAINTOPTION_CAR_BODY)
        {
            selectedCar.bodyColorMetallic = value;
            selectedCar.setBodyGlossinessAndMetallic();
        }
        else if(currentPaintOption == PAINTOPTION_RIM)
        {
            selectedCar.rimColorMetallic = value;
            selectedCar.setRimGlossinessAndMetallic();
        }
    }

    public void OnGlossinessChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("ScrollView").Find("BgImage").Find("GlossSlider").GetComponent<Slider>();
        float value = slider.value;
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");

        if (currentPaintOption == PAINTOPTION_CAR_BODY)
        {
            selectedCar.bodyColorGloss = value;
            selectedCar.setBodyGlossinessAndMetallic();
        }
        else if(currentPaintOption == PAINTOPTION_RIM)
        {
            selectedCar.rimColorGloss = value;
            selectedCar.setRimGlossinessAndMetallic();
        }
    }

    public void saveRims(SetupCar car)
    {
        car.saveRims();
    }

    /// <summary>
    /// The index is not range-checked. The driving component of the matching displayed car is
    /// pointed at this car, and the choice is persisted only if the car is purchased.
    /// </summary>
    public void setActiveCar(int index)
    {
        carIndex = index;
        selectedCar = cars[carIndex];
        CarHolderManager.ins.getCar(index).GetComponent<WheelDrive_HN>().setActiveCar(selectedCar);
        saveSelectedCarIndex();
    }

    /// <summary>
    /// Returns one flag per car in array order, 1 for purchased and active, 0 otherwise; for
    /// example, three cars with only the first and third owned and active give [1, 0, 1].
    /// </summary>
    public int[] getOwnedCars()
    {
        int[] ownedCars = new int[cars.Length];
        int i = 0;
        foreach (SetupCar car in cars)
        {
            if (car.purchased && car.isActive) // Only owned and active cars
            {
                ownedCars[i] = 1;
            }
            else
            {
                ownedCars[i] = 0;
            }

            i++;
        }

        return ownedCars;
    }

    public int getOwnedCarCount()
    {
        int count = 0;
        foreach (SetupCar car in cars)
        {
            if (car.purchased && car.isActive) { count++; } // Count only owned and active cars
        }
        return count;
    }

    /// <summary>
    /// Returns the array index of the first car that is both purchased and active, or -1 if there
    /// is none.
    /// </summary>
    public int getFirstOwnedCar()
    {
        int index = -1;
        foreach (SetupCar car in cars)
        {
            index++;
            if (car.purchased && car.isActive) { return index; }
        }
        return -1;
    }

    /// <summary>
    /// Scans every car and keeps the last match, so the result is the highest qualifying index, or
    /// -1.
    /// </summary>
    public int getLastOwnedCar()
    {
        int index = -1;
        int lastOwnedCar = -1;
        foreach (SetupCar car in cars)
        {
            index++;
            if (car.purchased && car.isActive) { lastOwnedCar = index; }
        }
        return lastOwnedCar;
    }

    /// <summary>
    /// Purchasable means active but not purchased; for example, with cars [owned, unowned-active,
    /// unowned-inactive] this returns 1.
    /// </summary>
    public int getFirstPurchasableCar()
    {
        int index = -1;
        foreach (SetupCar car in cars)
        {
            index++;
            if (!car.purchased && car.isActive) { return index; }
        }
        return -1;
    }

    public int getLastPurchasableCar()
    {
        int index = -1;
        int lastPurchaseableCar = -1;
        foreach (SetupCar car in cars)
        {
            index++;
            if (!car.purchased && car.isActive) { lastPurchaseableCar = index; }
        }
        return lastPurchaseableCar;
    }

    /// <summary>
    /// Returns the empty string when no car qualifies, and the same for getFirstPurchasableCarName.
    /// </summary>
    public string getFirstOwnedCarName()
    {
        foreach (SetupCar car in cars)
        {
            if (car.purchased && car.isActive)
            {
                return car.name;
            }
        }
        return "";
    }

    public string getFirstPurchasableCarName()
    {
        foreach (SetupCar car in cars)
        {
            if (!car.purchased && car.isActive)
            {
                return car.name;
            }
        }
        return "";
    }

    /// <summary>
    /// Checks purchased only; unlike the owned-car searches above, it ignores isActive.
    /// </summary>
    public bool isCarOwned(int index)
    {
        return cars[index].purchased;
    }

    public bool isCarSold(int index)
    {
        return cars[index].sold;
    }

    public bool isCarActive(int index)
    {
        return cars[index].isActive;
    }

    public int getDefaultPrice(int index)
    {
        return cars[index].defaultPrice;
    }

    public SetupCar getAICar(int index)
    {
        return aiCars[index];
    }

    public SetupCar getCar(int index)
    {
        return cars[index];
    }

    /// <summary>
    /// Compares names with ordinal, case-sensitive Equals and returns the first match, or null if
    /// none matches.
    /// </summary>
    public SetupCar getCar(string name)
    {
        foreach (SetupCar car in cars)
        {
            if (car.name.Equals(name)) { return car; } 
        }
        return null;
    }

    public SetupCar getSelectedCar()
    {
        return selectedCar;
    }

    /// <summary>
    /// The bought car becomes the selected car, and its index is saved if purchase() marked it
    /// purchased.
    /// </summary>
    public void purchaseCar(int index)
    {
        SetupCar car = cars[index];
        car.purchase();
        selectedCar = car;
        saveSelectedCarIndex();
    }

    /// <summary>
    /// Unlock flags are stored per car under "&lt;car name&gt;_BodyPaintUnlocked" and similar keys;
    /// only the value 1 counts as unlocked, and cars that share a name share these flags.
    /// </summary>
    public bool bodyPaintUnlocked()
    {
        if(PlayerPrefs.GetInt(selectedCar.name + "_BodyPaintUnlocked", 0) != 1)
        {
            return false;
        }
        return true;
    }

    public bool rimPaintUnlocked()
    {
        if (PlayerPrefs.GetInt(selectedCar.name + "_RimPaintUnlocked", 0) != 1)
        {
            return false;
        }
        return true;
    }

    public void unlockBodyPaint()
    {
        PlayerPrefs.SetInt(selectedCar.name + "_BodyPaintUnlocked", 1);
        PlayerPrefs.Save();
    }

    public void unlockRimPaint()
    {
        PlayerPrefs.SetInt(selectedCar.name + "_RimPaintUnlocked", 1);
        PlayerPrefs.Save();
    }

    public bool rimCustomizationUnlocked()
    {
        if (PlayerPrefs.GetInt(selectedCar.name + "_RimCustomizationUnlocked", 0) != 1)
        {
            return false;
        }
        return true;
    }

    public void unlockRimCustomization()
    {
        PlayerPrefs.SetInt(selectedCar.name + "_RimCustomizationUnlocked", 1);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Records the rim model and rim paint as the previous values and marks rim customization as
    /// the current option.
    /// </summary>
    public void showRimCustomizationMenu()
    {
        selectedCar.previousRimIndex = selectedCar.rimIndex;
        selectedCar.previousRimColor = selectedCar.rimColor;
        selectedCar.previousRimColorGloss = selectedCar.rimColorGloss;
        selectedCar.previousRimColorMetallic = selectedCar.rimColorMetallic;
        currentCustomizationOption = CUSTOMIZATIONOPTION_RIM;
    }

    public void OnFrontRideHeightChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("RideHeightPanel").Find("BgImage").Find("FrontRideHeightSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setFrontRideHeight(value);
        // The label shows 1 minus the slider value, so a slider at 0.30 reads "0.70" while 0.30 is
        // what goes to SetupCar; the same inversion applies to the rear slider.
        slider.transform.Find("ValueText").GetComponent<Text>().text = (1f - slider.value).ToString("F2");
    }

    public void OnRearRideHeightChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("RideHeightPanel").Find("BgImage").Find("RearRideHeightSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setRearRideHeight(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = (1f - slider.value).ToString("F2");
    }

    public void saveRideHeight()
    {
        // Reads all three ride sliders together, so a saved ride height always includes the
        // stiffness value shown in the same panel.
        Slider sliderFrontRideHeight = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("RideHeightPanel").Find("BgImage").Find("FrontRideHeightSlider").GetComponent<Slider>();
        Slider sliderRearRideHeight = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("RideHeightPanel").Find("BgImage").Find("RearRideHeightSlider").GetComponent<Slider>();
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("RideHeightPanel").Find("BgImage").Find("RideStiffnessSlider").GetComponent<Slider>();

        selectedCar.saveRideHeight(sliderFrontRideHeight.value, sliderRearRideHeight.value);
        selectedCar.saveDampingRatio(slider.value);

        CustomizePanel.ins.closeRideHeightPanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    /// <summary>
    /// Resets both ride height and damping on the car, then closes the panel without reading any
    /// slider.
    /// </summary>
    public void cancelRideHeight()
    {
        // Undo Ride height
        selectedCar.resetRideHeight(); // This method will reset the cached ride height values

        // Undo Ride stiffness
        selectedCar.resetDampingRatio();

        CustomizePanel.ins.closeRideHeightPanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    public void OnRideStiffnessChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("RideHeightPanel").Find("BgImage").Find("RideStiffnessSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setDampingRatio(value);
        // After the new damping ratio is set, the physical car's rigidbody gets a -200 impulse
        // along the setup car's up vector, added as a relative force, which jolts the body so the
        // suspension reacts.
        selectedCar.physicalCar.GetComponent<Rigidbody>().AddRelativeForce(selectedCar.transform.up * -200f, ForceMode.Impulse);

        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void OnFrontTireWidthChanged()
    {
        // The front tire handlers set the garage camera's field of view to 20; the rear handlers,
        // save and cancel set it to 60.
        GarageCamera.ins.setCameraFov(20f);
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("FrontTireWidthSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setFrontTireWidth(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void OnFrontTirePositionChanged()
    {
        GarageCamera.ins.setCameraFov(20f);
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("FrontTirePositionSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setFrontTirePosition(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void OnRearTireWidthChanged()
    {
        GarageCamera.ins.setCameraFov(60f);
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("RearTireWidthSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setRearTireWidth(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void OnRearTirePositionChanged()
    {
        GarageCamera.ins.setCameraFov(60f);
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("RearTirePositionSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setRearTirePosition(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void saveTireWidth()
    {
        GarageCamera.ins.setCameraFov(60f);

        // All four tire sliders are read and saved together, so one save commits both width and
        // position for both axles.
        Slider sliderFrontTireWidth = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("FrontTireWidthSlider").GetComponent<Slider>();
        Slider sliderFrontTirePosition = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("FrontTirePositionSlider").GetComponent<Slider>();
        Slider sliderRearTireWidth = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("RearTireWidthSlider").GetComponent<Slider>();
        Slider sliderRearTirePosition = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("TireWidthPanel").Find("BgImage").Find("RearTirePositionSlider").GetComponent<Slider>();

        selectedCar.saveTireWidth(sliderFrontTireWidth.value, sliderFrontTirePosition.value, sliderRearTireWidth.value, sliderRearTirePosition.value);

        CustomizePanel.ins.closeTireWidthPanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    public void cancelTireWidth()
    {
        GarageCamera.ins.setCameraFov(60f);
        selectedCar.resetTireWidth();
        CustomizePanel.ins.closeTireWidthPanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    public void OnFrontWheelSizeChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("WheelSizePanel").Find("BgImage").Find("FrontWheelSizeSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setFrontWheelSize(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void OnRearWheelSizeChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("WheelSizePanel").Find("BgImage").Find("RearWheelSizeSlider").GetComponent<Slider>();
        float value = slider.value;

        selectedCar.setRearWheelSize(value);
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

    public void saveWheelSize()
    {
        Slider sliderFrontWheelSize = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("WheelSizePanel").Find("BgImage").Find("FrontWheelSizeSlider").GetComponent<Slider>();
        Slider sliderRearWheelSize = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("WheelSizePanel").Find("BgImage").Find("RearWheelSizeSlider").GetComponent<Slider>();

        selectedCar.saveWheelSize(sliderFrontWheelSize.value, sliderRearWheelSize.value);

        CustomizePanel.ins.closeWheelSizePanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    /// <summary>
    /// Besides resetting the wheel size, this also resets the cached ride height, after the panel
    /// is closed.
    /// </summary>
    public void cancelWheelSize()
    {
        selectedCar.resetWheelSize();
        CustomizePanel.ins.closeWheelSizePanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
        selectedCar.resetRideHeight(); // This method will reset the cached ride height values
    }

    public void saveDriveType()
    {
        Transform characteristics = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("DriveTypePanel").Find("BgImage");

        // Front-wheel drive is the fallback when no toggle is on. The toggles are checked RWD,
        // then FWD, then AWD, so if several are on, the first in that order wins.
        DriveType_HN driveType = DriveType_HN.FrontWheelDrive;

        Slider sliderMaxSteeringAngle = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("DriveTypePanel").Find("BgImage").Find("MaxSteeringAngleSlider").GetComponent<Slider>();

        if (characteristics.Find("RWDToggle").GetComponent<Toggle>().isOn)
        {
            driveType = DriveType_HN.RearWheelDrive;
        }
        else if (characteristics.Find("FWDToggle").GetComponent<Toggle>().isOn)
        {
            driveType = DriveType_HN.FrontWheelDrive;
        }
        else if (characteristics.Find("AWDToggle").GetComponent<Toggle>().isOn)
        {
            driveType = DriveType_HN.AllWheelDrive;
        }

        selectedCar.saveDriveType(driveType);
        selectedCar.saveMaxSteeringAngle(sliderMaxSteeringAngle.value);

        CustomizePanel.ins.closeDriveTypePanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    /// <summary>
    /// Only closes the panel. Drive type and steering angle reach the car only through
    /// saveDriveType, and OnMaxSteeringAngleChanged changes nothing but the label, so there is
    /// nothing to reset.
    /// </summary>
    public void cancelDriveType()
    {
        CustomizePanel.ins.closeDriveTypePanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    /// <summary>
    /// The overload without a value asks SetupCar to reapply its own opacity; cancelGlassOpacity
    /// uses it to undo the previews made through the float overload.
    /// </summary>
    public void setGlassOpacity(SetupCar car)
    {
        car.setGlassOpacity();
    }

    public void setGlassOpacity(float val)
    {
        selectedCar.setGlassOpacity(val);
    }

    public void OnGlassOpacityChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("GlassOpacityPanel").Find("BgImage").Find("GlassOpacitySlider").GetComponent<Slider>();
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");

        selectedCar.setGlassOpacity(slider.value);
    }

    public void saveGlassOpacity()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("GlassOpacityPanel").Find("BgImage").Find("GlassOpacitySlider").GetComponent<Slider>();
        
        selectedCar.saveGlassOpacity(slider.value);

        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
        CustomizePanel.ins.closeGlassOpacityPanel();
    }

    public void cancelGlassOpacity()
    {
        // Undo Glass Opacity
        selectedCar.setGlassOpacity();

        CustomizePanel.ins.closeGlassOpacityPanel();
        currentCustomizationOption = CUSTOMIZATIONOPTION_NONE;
    }

    public void OnMaxSteeringAngleChanged()
    {
        Slider slider = GarageManager.ins.getCanvas().Find("CustomizePanel").Find("DriveTypePanel").Find("BgImage").Find("MaxSteeringAngleSlider").GetComponent<Slider>();
        // Shown with no decimals, so 34.6 reads "35".
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F0");
    }

    /// <summary>
    /// These upgrade methods only forward to SetupCar; no cost from the getters above is checked or
    /// charged here.
    /// </summary>
    public void upgradeEngine()
    {
        selectedCar.upgradeEngine();
    }

    public void upgradeAcceleration()
    {
        selectedCar.upgradeAcceleration();
    }

    public void upgradeBrakes()
    {
        selectedCar.upgradeBrakes();
    }
}
