/*
 * Fills and toggles the upgrade panel. Awake publishes the instance through ins, Start hides the
 * panel, and showUpgradePanel activates it and then refills its texts. updateUpgradeValues takes
 * each level from CarSetupManager's selected car and each cost from CarSetupManager's getters,
 * writing them into Text children of BgImage found by name, so those names must match the scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the selected car's engine, acceleration and brake upgrade levels and the cost of the next
/// level of each.
/// </summary>
public class UpgradePanel : MonoBehaviour
{
    public static UpgradePanel ins;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        gameObject.SetActive(false);
    }

    public void showUpgradePanel()
    {
        gameObject.SetActive(true);
        updateUpgradeValues();
    }

    public void closeUpgradePanel()
    {
        gameObject.SetActive(false);
    }

    public void updateUpgradeValues()
    {
        // The car is read on every call, so the texts follow whichever car is selected at that
        // moment.
        SetupCar car = CarSetupManager.ins.getSelectedCar();
        Transform bgImage = transform.Find("BgImage");

        bgImage.Find("EngineLevelText").GetComponent<Text>().text = "Level " + car.engineUpgradeLevel;
        bgImage.Find("EngineCostText").GetComponent<Text>().text = CarSetupManager.ins.getEngineUpgradeCost().ToString();
        bgImage.Find("AccelerationLevelText").GetComponent<Text>().text = "Level " + car.accelerationUpgradeLevel;
        bgImage.Find("AccelerationCostText").GetComponent<Text>().text = CarSetupManager.ins.getAccelerationUpgradeCost().ToString();
        bgImage.Find("BrakeLevelText").GetComponent<Text>().text = "Level " + car.brakeUpgradeLevel;
        bgImage.Find("BrakeCostText").GetComponent<Text>().text = CarSetupManager.ins.getBrakeUpgradeCost().ToString();
    }
}
