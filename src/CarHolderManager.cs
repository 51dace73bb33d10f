/*
 * Runs the garage car showroom. On Awake it collects every active WheelDrive_HN car under the
 * "Cars" child into the cars array. It then shows one car at a time at the "SpawnPoint", in either
 * an owned-cars mode or a purchasable-cars mode, and the mode flags decide which index getCarIndex
 * returns. Navigation scans for the next eligible car, and updateOwnedCar/updateCar show it, hide
 * the rest, fit its rims from WheelContainer and refresh the details panel. Purchases take two
 * calls: a button handler stores currentItemToPurchase and opens a confirmation dialog, and
 * purchaseItem later dispatches on that same string to spend coins or open the IAP window.
 * createAICar clones a showroom car and its SetupCar and appends them to aiCars, whose last entry
 * the AI wheel and rim methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Exposed as a singleton through ins, set in Awake, so other components reach it as
/// CarHolderManager.ins.
/// </summary>
public class CarHolderManager : MonoBehaviour
{
	/// <summary>
	/// Pairs a scene car with its SetupCar data; initCars and createAICar fill physicalCar, while
	/// addSetupCar fills setupCar for showroom cars.
	/// </summary>
	[Serializable]
	public class Car
	{
		public Transform physicalCar;

		public SetupCar setupCar;

		public bool isAI;
	}

	/// <summary>
	/// Ordered as GetComponentsInChildren returns the cars, and the same position is passed to
	/// CarSetupManager.getCar, so both sides must agree on the ordering.
	/// </summary>
	public Car[] cars;

	/// <summary>
	/// AI copies built by createAICar; setWheelsFromContainerAI and initRimColorAI act on the last
	/// entry, so the car just created must be the last one added.
	/// </summary>
	public List<Car> aiCars;

	/// <summary>
	/// Holds one of the PURCHASE_/UNLOCK_ constants so that showPurchaseWindow and the later
	/// purchaseItem call act on the same item.
	/// </summary>
	public string currentItemToPurchase;

	public const string PURCHASE_ITEM_CAR_BODY = "CarBody";

	public const string PURCHASE_ITEM_BODY_PAINT = "PurchaseBodyPaint";

	public const string PURCHASE_ITEM_UPGRADE_TORQUE = "PurchaseUpgradeTorque";

	public const string PURCHASE_ITEM_UPGRADE_ENGINE = "PurchaseUpgradeEngine";

	public const string PURCHASE_ITEM_UPGRADE_TOPSPEED = "PurchaseUpgradeTopSpeed";

	public const string PURCHASE_ITEM_UPGRADE_ACCELERATION = "PurchaseUpgradeAcceleration";

	public const string PURCHASE_ITEM_UPGRADE_BRAKES = "PurchaseUpgradeBrakes";

	public const string PURCHASE_ITEM_NONE = "PurchaseNone";

	public const string UNLOCK_ITEM_BODY_PAINT = "UnlockBodyPaint";

	public const string UNLOCK_ITEM_RIM_PAINT = "UnlockRimPaint";

	public const string UNLOCK_ITEM_RIM_CUSTOMIZATION = "UnlockRimCustomization";

	public const string UNLOCK_ITEM_NONE = "UnlockNone";

	private int[] ownedCars;

	/// <summary>
	/// Index into cars of the car shown in owned mode; carIndex plays the same role in all-cars
	/// mode.
	/// </summary>
	private int ownedCarIndex;

	private int carIndex;

	/// <summary>
	/// Last index applied by updateOwnedCar; a value of -1 forces the next update to run even when
	/// the index is 0.
	/// </summary>
	private int previousOwnedCarIndex;

	private int previousCarIndex;

	/// <summary>
	/// showOwnedCars and showAllCars each set one flag and clear the other; showCars clears both,
	/// and with both false getCarIndex returns -1.
	/// </summary>
	private bool bShowOwnedCars;

	private bool bShowAllCars;

	private SetupCar currentCar;

	private bool canSwipe;

	public static CarHolderManager ins;

	private void Awake()
	{
		// Assigned before initCars so other scripts' Start methods, which Unity runs after every
		// Awake, can already use it.
		ins = this;
		initCars();
	}

	private void Start()
	{
	}

	private void initCars()
	{
		// GetComponentsInChildren with no argument skips inactive objects, so only cars active at
		// Awake get a slot in cars.
		WheelDrive_HN[] wheelDrives = transform.Find("Cars").GetComponentsInChildren<WheelDrive_HN>();
		cars = new Car[wheelDrives.Length];
		for (int i = 0; i < wheelDrives.Length; i++)
		{
			cars[i] = new Car();
			cars[i].physicalCar = wheelDrives[i].transform;
			cars[i].isAI = false;
		}
		aiCars = new List<Car>();
	}

	/// <summary>
	/// Resets navigation before entering owned mode. Both flags are cleared because showOwnedCars
	/// returns early when bShowOwnedCars is already set, and the -1 previous indices make the next
	/// update apply.
	/// </summary>
	public void showCars()
	{
		canSwipe = true;
		bShowOwnedCars = false;
		bShowAllCars = false;
		ownedCarIndex = 0;
		carIndex = 0;
		previousOwnedCarIndex = -1;
		previousCarIndex = -1;
		GarageManager.ins.getCanvas().Find("ScrollView").gameObject.SetActive(false);
		hideTuningPanel();
		hideCarDetailsPanel();
		hideCustomizationNavigationButtons();
		showOwnedCars();
	}

	/// <summary>
	/// car.index must be a valid position in cars; an out-of-range value throws
	/// IndexOutOfRangeException.
	/// </summary>
	public void addSetupCar(SetupCar car)
	{
		cars[car.index].setupCar = car;
	}

	public void refreshReflectionProbe()
	{
	}

	public Transform getCar(int index)
	{
		return cars[index].physicalCar;
	}

	/// <summary>
	/// Returns null when neither mode flag is set, because getCarIndex then yields -1.
	/// </summary>
	public Transform getSelectedCar()
	{
		if (getCarIndex() < 0)
		{
			return null;
		}
		return cars[getCarIndex()].physicalCar;
	}

	/// <summary>
	/// Scans forward for a car that is both owned and active. If none is found, ownedCarIndex stays
	/// the same and updateOwnedCar returns early. Example: with owned cars at 1 and 4 and the
	/// current index 1, the scan checks 2, 3 and 4 and stops at 4.
	/// </summary>
	private void nextOwnedCar()
	{
		// The clamp keeps the start inside the array; at the last slot, the scan starts on the
		// current car itself, which leaves the index unchanged.
		for (int i = Mathf.Clamp(ownedCarIndex + 1, 0, cars.Length - 1); i < cars.Length; i++)
		{
			if (CarSetupManager.ins.isCarOwned(i) && CarSetupManager.ins.isCarActive(i))
			{
				ownedCarIndex = i;
				break;
			}
		}
		// Keeps the index within cars before updateOwnedCar uses it to index the array.
		ownedCarIndex = Mathf.Clamp(ownedCarIndex, 0, cars.Length - 1);
		updateOwnedCar();
	}

	/// <summary>
	/// Mirror of nextOwnedCar: scans backward from the slot before the current one and stops at
	/// index 0.
	/// </summary>
	private void previousOwnedCar()
	{
		for (int i = Mathf.Clamp(ownedCarIndex - 1, 0, cars.Length - 1); i >= 0; i--)
		{
			if (CarSetupManager.ins.isCarOwned(i) && CarSetupManager.ins.isCarActive(i))
			{
				ownedCarIndex = i;
				break;
			}
		}
		ownedCarIndex = Mathf.Clamp(ownedCarIndex, 0, cars.Length - 1);
		updateOwnedCar();
	}

	/// <summary>
	/// The early return turns repeated navigation at either end into a no-op; callers set
	/// previousOwnedCarIndex to -1 to force a refresh.
	/// </summary>
	private void updateOwnedCar()
	{
		if (previousOwnedCarIndex == ownedCarIndex)
		{
			return;
		}
		previousOwnedCarIndex = ownedCarIndex;
		// In owned mode getCarIndex equals ownedCarIndex, so this reads the SetupCar of the car
		// about to be shown.
		currentCar = CarSetupManager.ins.getCar(getCarIndex());
		cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().setActiveCar(currentCar);
		for (int i = 0; i < cars.Length; i++)
		{
			// Only the selected car is activated, and only if it is owned; every other car is
			// deactivated, so the spawn point holds at most one visible car.
			if (i == ownedCarIndex && CarSetupManager.ins.isCarOwned(i))
			{
				cars[i].physicalCar.gameObject.SetActive(true);
				// GameObject.Find searches the scene by name on every call; if no "SpawnPoint"
				// object exists, it returns null and the .transform access throws.
				cars[i].physicalCar.position = GameObject.Find("SpawnPoint").transform.position;
				cars[i].physicalCar.rotation = GameObject.Find("SpawnPoint").transform.rotation;
			}
			else
			{
				cars[i].physicalCar.gameObject.SetActive(false);
			}
		}
		CarSetupManager.ins.setActiveCar(ownedCarIndex);
		setWheelsFromContainer();
		// A negative rimIndex means no custom rim is set, so the stock rim is selected instead;
		// for example, rimIndex -1 with stockRimIndex 2 selects wheel 2.
		int rimIndex = currentCar.rimIndex;
		if (rimIndex < 0)
		{
			rimIndex = currentCar.stockRimIndex;
		}
		WheelContainer.ins.setWheelIndex(rimIndex);
		// The engine starts here only for cars flagged runEngineAtAwake; initSounds and
		// hideExhaustFlame run for every car shown.
		if (currentCar.physicalCar.GetComponent<WheelDrive_HN>().runEngineAtAwake)
		{
			currentCar.physicalCar.GetComponent<WheelDrive_HN>().startEngine();
		}
		currentCar.physicalCar.GetComponent<WheelDrive_HN>().initSounds();
		currentCar.physicalCar.GetComponent<WheelDrive_HN>().hideExhaustFlame();
		// The details panel belongs only to the garage scene; updateCarDetailsPanel also returns
		// early outside it.
		if (GarageManager.ins.isGarage)
		{
			showCarDetailsPanel();
			updateCarDetailsPanel(ownedCarIndex);
		}
	}

	/// <summary>
	/// Same scan as nextOwnedCar, but it looks for cars that are active and not owned, which are
	/// the purchasable ones.
	/// </summary>
	private void nextCar()
	{
		for (int i = Mathf.Clamp(carIndex + 1, 0, cars.Length - 1); i < cars.Length; i++)
		{
			if (!CarSetupManager.ins.isCarOwned(i) && CarSetupManager.ins.isCarActive(i))
			{
				carIndex = i;
				break;
			}
		}
		carIndex = Mathf.Clamp(carIndex, 0, cars.Length - 1);
		updateCar();
	}

	private void previousCar()
	{
		for (int i = Mathf.Clamp(carIndex - 1, 0, cars.Length - 1); i >= 0; i--)
		{
			if (!CarSetupManager.ins.isCarOwned(i) && CarSetupManager.ins.isCarActive(i))
			{
				carIndex = i;
				break;
			}
		}
		carIndex = Mathf.Clamp(carIndex, 0, cars.Length - 1);
		updateCar();
	}

	/// <summary>
	/// Unlike updateOwnedCar, this shows the selected car whether or not it is owned, and it
	/// toggles the buy button.
	/// </summary>
	private void updateCar()
	{
		if (previousCarIndex == carIndex)
		{
			return;
		}
		previousCarIndex = carIndex;
		currentCar = CarSetupManager.ins.getCar(getCarIndex());
		cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().setActiveCar(currentCar);
		for (int i = 0; i < cars.Length; i++)
		{
			if (i == carIndex)
			{
				cars[i].physicalCar.gameObject.SetActive(true);
				cars[i].physicalCar.position = GameObject.Find("SpawnPoint").transform.position;
				cars[i].physicalCar.rotation = GameObject.Find("SpawnPoint").transform.rotation;
			}
			else
			{
				cars[i].physicalCar.gameObject.SetActive(false);
			}
		}
		CarSetupManager.ins.setActiveCar(carIndex);
		if (GarageManager.ins.isGarage)
		{
			showCarDetailsPanel();
			updateCarDetailsPanel(carIndex);
		}
		// updateCarDetailsPanel turns BuyButton on outside owned mode, so an owned car needs it
		// hidden again here; this check also runs outside the garage.
		if (CarSetupManager.ins.isCarOwned(carIndex))
		{
			hideBuyButton();
		}
		else
		{
			showBuyButton();
		}
		setWheelsFromContainer();
		int rimIndex = currentCar.rimIndex;
		if (rimIndex < 0)
		{
			rimIndex = currentCar.stockRimIndex;
		}
		WheelContainer.ins.setWheelIndex(rimIndex);
	}

	/// <summary>
	/// Linear search on GameObject names; with duplicate names the first match wins, and -1 is
	/// returned when no name matches.
	/// </summary>
	private int getCarIndexByName(string name)
	{
		for (int i = 0; i < cars.Length; i++)
		{
			if (name == cars[i].physicalCar.name)
			{
				return i;
			}
		}
		return -1;
	}

	public void showOwnedCars()
	{
		// Returns early when owned mode is already set, so repeated taps don't reset the view.
		if (bShowOwnedCars)
		{
			return;
		}
		bShowAllCars = false;
		bShowOwnedCars = true;
		hideAllCars();
		hideNavigationButtons();
		hideTuningPanel();
		hideCarDetailsPanel();
		// With no owned car, it shows a message and falls back to the purchasable list. If
		// showAllCars also finds nothing, owned mode stays set with every car hidden.
		if (CarSetupManager.ins.getOwnedCarCount() == 0)
		{
			GarageManager.ins.showMessageBox("You don't have any cars yet. Select to buy one.");
			showAllCars();
			return;
		}
		int selectedCarIndex = CarSetupManager.ins.getSelectedCarIndex();
		// A negative selected index leaves every car hidden and the navigation arrows off.
		if (selectedCarIndex < 0)
		{
			return;
		}
		// Clearing the previous index forces updateOwnedCar to apply the selection even if it
		// matches the last one shown.
		previousOwnedCarIndex = -1;
		ownedCarIndex = selectedCarIndex;
		updateOwnedCar();
		showTuningPanel();
		showNavigationButtons();
		if (GarageManager.ins.isGarage)
		{
			showCarDetailsPanel();
			updateCarDetailsPanel(ownedCarIndex);
		}
	}

	public void showAllCars()
	{
		if (!bShowAllCars)
		{
			int firstPurchasableCar = CarSetupManager.ins.getFirstPurchasableCar();
			// When nothing is purchasable, only a message is shown and the current mode and view
			// are left as they are.
			if (firstPurchasableCar < 0)
			{
				GarageManager.ins.showMessageBox("There is no car to purchase. New cars will be added with the next updates.");
				return;
			}
			bShowAllCars = true;
			bShowOwnedCars = false;
			showCarDetailsPanel();
			closeScrollView();
			hideTuningPanel();
			// Forces updateCar to run even when the first purchasable car is the one last shown.
			previousCarIndex = -1;
			carIndex = firstPurchasableCar;
			updateCar();
			showNavigationButtons();
		}
	}

	public void showNextCar()
	{
		// When neither mode flag is set, this falls through to the purchasable-car scan. The
		// arrows are recomputed after every move.
		if (bShowOwnedCars)
		{
			nextOwnedCar();
		}
		else
		{
			nextCar();
		}
		updateNavigationButtons();
	}

	public void showPreviousCar()
	{
		if (bShowOwnedCars)
		{
			previousOwnedCar();
		}
		else
		{
			previousCar();
		}
		updateNavigationButtons();
	}

	public void hideAllCars()
	{
		for (int i = 0; i < cars.Length; i++)
		{
			cars[i].physicalCar.gameObject.SetActive(false);
		}
	}

	public int getCarIndex()
	{
		// bShowAllCars is checked first, so it decides the result if both flags are set; the
		// result is -1 when neither flag is set.
		int result = -1;
		if (bShowAllCars)
		{
			result = carIndex;
		}
		else if (bShowOwnedCars)
		{
			result = ownedCarIndex;
		}
		return result;
	}

	/// <summary>
	/// The car's WheelDrive_HN moves WheelContainer's index on, and that index is copied into
	/// previewRimIndex, which saveCustomization later commits to rimIndex.
	/// </summary>
	private void nextWheelFromContainer()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().nextWheelFromContainer();
		car.previewRimIndex = WheelContainer.ins.getWheelIndex();
		applyCurrentRimColor();
		// The last valid wheel index is count - 1; for example, 5 wheels give a last index of 4.
		updateCustomizationNavigationButtons(car.previewRimIndex, WheelContainer.ins.getWheelCount() - 1);
	}

	private void previousWheelFromContainer()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().previousWheelFromContainer();
		car.previewRimIndex = WheelContainer.ins.getWheelIndex();
		applyCurrentRimColor();
		updateCustomizationNavigationButtons(car.previewRimIndex, WheelContainer.ins.getWheelCount() - 1);
	}

	/// <summary>
	/// Both arrows are hidden first, then each is shown only if an item exists on its side; for
	/// example, index 0 with last index 4 shows only the next arrow.
	/// </summary>
	private void updateCustomizationNavigationButtons(int itemIndex, int lastItemIndex)
	{
		GarageManager.ins.getCanvas().Find("CustomizationNavigation").Find("PreviousItemButton")
			.gameObject.SetActive(value: false);
		GarageManager.ins.getCanvas().Find("CustomizationNavigation").Find("NextItemButton")
			.gameObject.SetActive(value: false);
		if (itemIndex > 0)
		{
			GarageManager.ins.getCanvas().Find("CustomizationNavigation").Find("PreviousItemButton")
				.gameObject.SetActive(value: true);
		}
		if (itemIndex < lastItemIndex)
		{
			GarageManager.ins.getCanvas().Find("CustomizationNavigation").Find("NextItemButton")
				.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Resets previewRimIndex to the saved rimIndex and refits the saved wheels, which discards any
	/// unsaved rim browsing; cancelCustomization depends on this.
	/// </summary>
	public void setWheelsFromContainer()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		car.previewRimIndex = car.rimIndex;
		int wheelIndex = car.rimIndex;
		Transform wheels = WheelContainer.ins.getWheels(wheelIndex);
		cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().setWheelsFromContainer(car, wheels);
		initRimColor();
	}

	/// <summary>
	/// Reads the template SetupCar at carIndex, not the AI copy's, but fits the wheels onto the
	/// newest AI car in aiCars.
	/// </summary>
	public void setWheelsFromContainerAI(int carIndex)
	{
		SetupCar car = CarSetupManager.ins.getCar(carIndex);
		car.previewRimIndex = car.rimIndex;
		int wheelIndex = car.rimIndex;
		Transform wheels = WheelContainer.ins.getWheels(wheelIndex);
		aiCars[aiCars.Count - 1].physicalCar.GetComponent<WheelDrive_HN>().setWheelsFromContainer(car, wheels);
		initRimColorAI(carIndex);
	}

	/// <summary>
	/// The saved rim gets its saved colour, and its gloss and metallic are copied into the
	/// previous* fields. Any other rim gets the stock colour, gloss and metallic.
	/// applyCurrentRimColor later restores gloss and metallic from those previous* fields.
	/// </summary>
	private void initRimColor()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		int wheelIndex = WheelContainer.ins.getWheelIndex();
		Color color = car.stockRimColor;
		if (wheelIndex == car.rimIndex)
		{
			color = car.rimColor;
			car.previousRimColorGloss = car.rimColorGloss;
			car.previousRimColorMetallic = car.rimColorMetallic;
		}
		else
		{
			car.rimColorGloss = car.stockRimGloss;
			car.rimColorMetallic = car.stockRimMetallic;
		}
		CarSetupManager.ins.setRimColor(car, color, cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().getWheelsParent());
	}

	/// <summary>
	/// Same colour choice as initRimColor, applied to the template SetupCar at carIndex.
	/// </summary>
	private void initRimColorAI(int carIndex)
	{
		SetupCar car = CarSetupManager.ins.getCar(carIndex);
		int wheelIndex = WheelContainer.ins.getWheelIndex();
		Color color = car.stockRimColor;
		if (wheelIndex == car.rimIndex)
		{
			color = car.rimColor;
			car.previousRimColorGloss = car.rimColorGloss;
			car.previousRimColorMetallic = car.rimColorMetallic;
		}
		else
		{
			car.rimColorGloss = car.stockRimGloss;
			car.rimColorMetallic = car.stockRimMetallic;
		}
		// The wheels parent is the AI copy's that setWheelsFromContainerAI just fitted.
		CarSetupManager.ins.setRimColor(car, color, aiCars[aiCars.Count - 1].physicalCar.GetComponent<WheelDrive_HN>().getWheelsParent());
	}

	/// <summary>
	/// Used while browsing rims. Returning to the saved rim restores its colour and the gloss and
	/// metallic captured by initRimColor. Any other rim gets the fixed colour below with gloss 0.95
	/// and metallic 0.7, not the car's stock values.
	/// </summary>
	public void applyCurrentRimColor()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		int wheelIndex = WheelContainer.ins.getWheelIndex();
		Color color = new Color(0.7f, 0.7f, 0.72f);
		if (wheelIndex == car.rimIndex)
		{
			color = car.rimColor;
			car.rimColorGloss = car.previousRimColorGloss;
			car.rimColorMetallic = car.previousRimColorMetallic;
		}
		else
		{
			car.rimColorGloss = 0.95f;
			car.rimColorMetallic = 0.7f;
		}
		CarSetupManager.ins.setRimColor(car, color, cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().getWheelsParent());
	}

	/// <summary>
	/// Applies a colour to the selected car's current wheels without changing which rim is fitted.
	/// </summary>
	public void setRimColor(Color color)
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		CarSetupManager.ins.setRimColor(car, color, cars[getCarIndex()].physicalCar.GetComponent<WheelDrive_HN>().getWheelsParent());
	}

	public Transform getSpawnPoint()
	{
		return GameObject.Find("SpawnPoint").transform;
	}

	public void hideCarGalleryButtons()
	{
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("MyCarsButton")
			.gameObject.SetActive(value: false);
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("AllCarsButton")
			.gameObject.SetActive(value: false);
	}

	public void showCarGalleryButtons()
	{
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("MyCarsButton")
			.gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("AllCarsButton")
			.gameObject.SetActive(value: true);
	}

	public void hideCoinInfo()
	{
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("CoinInfo")
			.gameObject.SetActive(value: false);
	}

	public void showCoinInfo()
	{
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("CoinInfo")
			.gameObject.SetActive(value: true);
	}

	/// <summary>
	/// Also hides the camera rotate button, which showNavigationButtons turns back on.
	/// </summary>
	public void hideNavigationButtons()
	{
		GarageManager.ins.getCanvas().Find("NextCarButton").gameObject.SetActive(value: false);
		GarageManager.ins.getCanvas().Find("PreviousCarButton").gameObject.SetActive(value: false);
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("CameraRotateButton")
			.gameObject.SetActive(value: false);
	}

	public void showNavigationButtons()
	{
		GarageManager.ins.getCanvas().Find("TopPanelImage").Find("CameraRotateButton")
			.gameObject.SetActive(value: true);
		// With one or zero owned cars there is nowhere to navigate, so both arrows stay hidden;
		// otherwise updateNavigationButtons decides each arrow.
		if (bShowOwnedCars && CarSetupManager.ins.getOwnedCarCount() <= 1)
		{
			GarageManager.ins.getCanvas().Find("NextCarButton").gameObject.SetActive(value: false);
			GarageManager.ins.getCanvas().Find("PreviousCarButton").gameObject.SetActive(value: false);
		}
		else
		{
			updateNavigationButtons();
		}
	}

	/// <summary>
	/// Each arrow shows only if the current index has room on that side of the first..last range
	/// reported by CarSetupManager. For example, a purchasable range of 2..6 at index 2 shows only
	/// the next arrow. With neither mode flag set, both arrows stay hidden.
	/// </summary>
	private void updateNavigationButtons()
	{
		GarageManager.ins.getCanvas().Find("NextCarButton").gameObject.SetActive(value: false);
		GarageManager.ins.getCanvas().Find("PreviousCarButton").gameObject.SetActive(value: false);
		if (bShowOwnedCars)
		{
			if (getCarIndex() < CarSetupManager.ins.getLastOwnedCar())
			{
				GarageManager.ins.getCanvas().Find("NextCarButton").gameObject.SetActive(value: true);
			}
			if (getCarIndex() > CarSetupManager.ins.getFirstOwnedCar())
			{
				GarageManager.ins.getCanvas().Find("PreviousCarButton").gameObject.SetActive(value: true);
			}
		}
		else if (bShowAllCars)
		{
			if (getCarIndex() < CarSetupManager.ins.getLastPurchasableCar())
			{
				GarageManager.ins.getCanvas().Find("NextCarButton").gameObject.SetActive(value: true);
			}
			if (getCarIndex() > CarSetupManager.ins.getFirstPurchasableCar())
			{
				GarageManager.ins.getCanvas().Find("PreviousCarButton").gameObject.SetActive(value: true);
			}
		}
	}

	public void showCustomizationNavigationButtons()
	{
		// The car arrows are hidden so car navigation and item navigation are never shown
		// together.
		hideNavigationButtons();
		GarageManager.ins.getCanvas().Find("CustomizationNavigation").gameObject.SetActive(value: true);
		if (CarSetupManager.ins.currentCustomizationOption == CarSetupManager.CUSTOMIZATIONOPTION_RIM)
		{
			// The item arrows are refreshed only for the rim option; for other options they keep
			// their last state.
			updateCustomizationNavigationButtons(WheelContainer.ins.getWheelIndex(), WheelContainer.ins.getWheelCount() - 1);
		}
	}

	public void hideCustomizationNavigationButtons()
	{
		GarageManager.ins.getCanvas().Find("CustomizationNavigation").gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Only the rim option is handled; for any other option, this and previousCustomizationItem do
	/// nothing.
	/// </summary>
	public void nextCustomizationItem()
	{
		if (CarSetupManager.ins.currentCustomizationOption == CarSetupManager.CUSTOMIZATIONOPTION_RIM)
		{
			nextWheelFromContainer();
		}
	}

	public void previousCustomizationItem()
	{
		if (CarSetupManager.ins.currentCustomizationOption == CarSetupManager.CUSTOMIZATIONOPTION_RIM)
		{
			previousWheelFromContainer();
		}
	}

	/// <summary>
	/// Fills the stats text and scales each bar's FillImage along x. The main bars use top speed /
	/// 2, (10 - acceleration seconds) * 20 and HP / 4, clamped to 0..195. The upgrade bars use the
	/// upgrade amount / 2, * 10 and / 4, clamped to 0..97.
	/// </summary>
	public void updateCarDetailsPanel(int carIndex)
	{
		if (!GarageManager.ins.isGarage)
		{
			return;
		}
		Transform detailsPanel = GarageManager.ins.getCanvas().Find("CarDetailsPanel");
		detailsPanel.Find("TopSpeedValueText").GetComponent<Text>().text = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().topSpeed
			.ToString() + " km/h";
		detailsPanel.Find("AccelerationValueText").GetComponent<Text>().text = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().accelerationSeconds
			.ToString() + " s";
		detailsPanel.Find("HPValueText").GetComponent<Text>().text = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().HP.ToString();
		detailsPanel.Find("BuyButton").Find("Text").GetComponent<Text>()
			.text = CarSetupManager.ins.getDefaultPrice(carIndex).ToString();
		// BuyButton is enabled first and disabled in owned mode; updateCar may hide it again for
		// an owned car.
		detailsPanel.Find("BuyButton").gameObject.SetActive(value: true);
		if (bShowOwnedCars)
		{
			detailsPanel.Find("BuyButton").gameObject.SetActive(value: false);
		}
		// Example: 240 km/h gives 120. Any speed of 390 or more reaches the 195 cap.
		float barScale = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().topSpeed / 2f;
		barScale = Mathf.Clamp(barScale, 0f, 195f);
		detailsPanel.Find("TopSpeedBar").Find("FrameImage").Find("FillImage")
			.localScale = new Vector3(barScale, 1f, 1f);
		// An upgrade amount of 194 or more fills the upgrade bar to its 97 cap.
		float upgradeBarScale = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().getTopSpeedUpgradeAmount() / 2f;
		upgradeBarScale = Mathf.Clamp(upgradeBarScale, 0f, 97f);
		detailsPanel.Find("TopSpeedBar").Find("Upgrade").Find("FrameImage")
			.Find("FillImage")
			.localScale = new Vector3(upgradeBarScale, 1f, 1f);
		// Fewer seconds give a longer bar: 4 s gives (10 - 4) * 20 = 120, 10 s or more clamps to
		// 0, and 0.25 s or less reaches 195.
		barScale = (10f - cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().accelerationSeconds) * 20f;
		barScale = Mathf.Clamp(barScale, 0f, 195f);
		detailsPanel.Find("AccelerationBar").Find("FrameImage").Find("FillImage")
			.localScale = new Vector3(barScale, 1f, 1f);
		upgradeBarScale = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().getAccelerationUpgradeAmount() * 10f;
		upgradeBarScale = Mathf.Clamp(upgradeBarScale, 0f, 97f);
		detailsPanel.Find("AccelerationBar").Find("Upgrade").Find("FrameImage")
			.Find("FillImage")
			.localScale = new Vector3(upgradeBarScale, 1f, 1f);
		// Example: 300 HP gives 75, and 780 HP or more reaches the cap.
		barScale = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().HP / 4f;
		barScale = Mathf.Clamp(barScale, 0f, 195f);
		detailsPanel.Find("HPBar").Find("FrameImage").Find("FillImage")
			.localScale = new Vector3(barScale, 1f, 1f);
		upgradeBarScale = cars[carIndex].physicalCar.GetComponent<WheelDrive_HN>().getHPUpgradeAmount() / 4f;
		upgradeBarScale = Mathf.Clamp(upgradeBarScale, 0f, 97f);
		detailsPanel.Find("HPBar").Find("Upgrade").Find("FrameImage")
			.Find("FillImage")
			.localScale = new Vector3(upgradeBarScale, 1f, 1f);
	}

	public void hideCarDetailsPanel()
	{
		GarageManager.ins.getCanvas().Find("CarDetailsPanel").gameObject.SetActive(value: false);
	}

	public void showCarDetailsPanel()
	{
		GarageManager.ins.getCanvas().Find("CarDetailsPanel").gameObject.SetActive(value: true);
	}

	public void hideBuyButton()
	{
		GarageManager.ins.getCanvas().Find("CarDetailsPanel").Find("BuyButton")
			.gameObject.SetActive(value: false);
	}

	public void showBuyButton()
	{
		GarageManager.ins.getCanvas().Find("CarDetailsPanel").Find("BuyButton")
			.gameObject.SetActive(value: true);
	}

	public void hideTuningPanel()
	{
		GarageManager.ins.getCanvas().Find("TuningPanel").gameObject.SetActive(value: false);
	}

	public void showTuningPanel()
	{
		GarageManager.ins.getCanvas().Find("TuningPanel").gameObject.SetActive(value: true);
	}

	public Transform getScrollViewContent()
	{
		return GarageManager.ins.getCanvas().Find("ScrollView").Find("Viewport")
			.Find("Content");
	}

	/// <summary>
	/// The camera returns to the default position only for body paint; other paint options keep the
	/// current camera position.
	/// </summary>
	public void showScrollView()
	{
		hideTuningPanel();
		GarageManager.ins.getCanvas().Find("ScrollView").gameObject.SetActive(value: true);
		if (CarSetupManager.ins.currentPaintOption == CarSetupManager.PAINTOPTION_CAR_BODY)
		{
			GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("DefaultPosition"));
		}
	}

	/// <summary>
	/// Reverts the unsaved preview colour of whichever paint option was open, then clears the
	/// option. The reset checks must run before the option is set to PAINTOPTION_NONE because they
	/// dispatch on it.
	/// </summary>
	public void closeScrollView()
	{
		GarageManager.ins.getCanvas().Find("ScrollView").gameObject.SetActive(value: false);
		if (CarSetupManager.ins.currentPaintOption != CarSetupManager.PAINTOPTION_NONE)
		{
			CustomizePanel.ins.showCustomizePanel();
			CustomizePanel.ins.showPaintOptions();
		}
		GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("DefaultPosition"));
		if (CarSetupManager.ins.currentPaintOption == CarSetupManager.PAINTOPTION_CAR_BODY)
		{
			CarSetupManager.ins.resetBodyColor();
		}
		else if (CarSetupManager.ins.currentPaintOption == CarSetupManager.PAINTOPTION_RIM)
		{
			CarSetupManager.ins.resetRimColor();
		}
		CarSetupManager.ins.currentPaintOption = CarSetupManager.PAINTOPTION_NONE;
	}

	public void OnPurchaseCarButtonClicked()
	{
		currentItemToPurchase = PURCHASE_ITEM_CAR_BODY;
		showPurchaseWindow();
	}

	/// <summary>
	/// Uses carIndex directly rather than getCarIndex, so it refers to the car last chosen in
	/// all-cars mode; an already purchased car opens no dialog.
	/// </summary>
	private void showCarPurchaseWindow()
	{
		SetupCar car = CarSetupManager.ins.getCar(carIndex);
		if (!car.purchased)
		{
			string text = "Do you want to buy this car for " + car.defaultPrice + " coins?";
			GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
			GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
				.GetComponent<Text>()
				.text = text;
			AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
		}
	}

	/// <summary>
	/// Coins are checked and spent before CarSetupManager records the purchase. With too few coins,
	/// the dialog stays open and the IAP window appears on top. showOwnedCars then switches the
	/// view to owned mode unless that mode is already set.
	/// </summary>
	private void purchaseCar()
	{
		SetupCar car = CarSetupManager.ins.getCar(carIndex);
		if (car.purchased)
		{
			return;
		}
		int price = car.defaultPrice;
		if (GarageManager.ins.getCoins() < price)
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(price);
		closePurchaseWindow();
		CarSetupManager.ins.purchaseCar(carIndex);
		showOwnedCars();
	}

	private void showBodyPaintUnlockWindow()
	{
		CarSetupManager.ins.getCar(getCarIndex());
		// The quoted price comes from getBodyPaintCost, the same call unlockBodyPaint uses to
		// charge.
		string text = "Do you want to unlock Body Paint for " + CarSetupManager.ins.getBodyPaintCost() + " coins?";
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
			.GetComponent<Text>()
			.text = text;
		AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
	}

	/// <summary>
	/// After charging, this saves the current body colour, marks body paint unlocked and opens the
	/// colour menu with the body option set, the same state OnBodyPaintButtonClicked enters when
	/// body paint is already unlocked.
	/// </summary>
	private void unlockBodyPaint()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		if (GarageManager.ins.getCoins() < CarSetupManager.ins.getBodyPaintCost())
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(CarSetupManager.ins.getBodyPaintCost());
		CarSetupManager.ins.saveBodyColor(car);
		CarSetupManager.ins.unlockBodyPaint();
		closePurchaseWindow();
		CustomizePanel.ins.closeCustomizePanel();
		CarSetupManager.ins.currentPaintOption = CarSetupManager.PAINTOPTION_CAR_BODY;
		CarSetupManager.ins.showColorMenu();
	}

	private void showRimPaintUnlockWindow()
	{
		CarSetupManager.ins.getCar(getCarIndex());
		string text = "Do you want to unlock Rim Paint for " + CarSetupManager.ins.getRimPaintCost() + " coins?";
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
			.GetComponent<Text>()
			.text = text;
		AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
	}

	/// <summary>
	/// Same flow as unlockBodyPaint for rims; it also moves the camera to the rim view and hides
	/// the tuning panel.
	/// </summary>
	private void unlockRimPaint()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		if (GarageManager.ins.getCoins() < CarSetupManager.ins.getRimPaintCost())
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(CarSetupManager.ins.getRimPaintCost());
		CarSetupManager.ins.saveRimColor(car);
		CarSetupManager.ins.unlockRimPaint();
		closePurchaseWindow();
		CustomizePanel.ins.closeCustomizePanel();
		CarSetupManager.ins.currentPaintOption = CarSetupManager.PAINTOPTION_RIM;
		CarSetupManager.ins.showColorMenu();
		GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("RimPosition"));
		hideTuningPanel();
	}

	private void showRimCustomizationUnlockWindow()
	{
		CarSetupManager.ins.getCar(getCarIndex());
		string text = "Do you want to unlock Rim customization for " + CarSetupManager.ins.getRimCustomizationCost() + " coins?";
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
			.GetComponent<Text>()
			.text = text;
		AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
	}

	/// <summary>
	/// After charging, this saves the rims, unlocks the feature and opens the rim menu with the
	/// item arrows, moving the camera to the rim view.
	/// </summary>
	private void unlockRimCustomization()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		if (GarageManager.ins.getCoins() < CarSetupManager.ins.getRimCustomizationCost())
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(CarSetupManager.ins.getRimCustomizationCost());
		CarSetupManager.ins.saveRims(car);
		CarSetupManager.ins.unlockRimCustomization();
		closePurchaseWindow();
		CustomizePanel.ins.closeCustomizePanel();
		CarSetupManager.ins.currentCustomizationOption = CarSetupManager.CUSTOMIZATIONOPTION_RIM;
		CarSetupManager.ins.showRimCustomizationMenu();
		showCustomizationNavigationButtons();
		GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("RimPosition"));
		hideTuningPanel();
	}

	/// <summary>
	/// The upgrade panel is refreshed after CarSetupManager applies the upgrade, so it shows the
	/// new level; the acceleration and brake upgrades follow the same order.
	/// </summary>
	private void upgradeEngine()
	{
		int engineUpgradeCost = CarSetupManager.ins.getEngineUpgradeCost();
		if (GarageManager.ins.getCoins() < engineUpgradeCost)
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(engineUpgradeCost);
		CarSetupManager.ins.upgradeEngine();
		UpgradePanel.ins.updateUpgradeValues();
		closePurchaseWindow();
	}

	private void showUpgradeEngineWindow()
	{
		string text = "Do you want to upgrade Engine for " + CarSetupManager.ins.getEngineUpgradeCost() + " coins?";
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
			.GetComponent<Text>()
			.text = text;
		AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
	}

	private void upgradeAcceleration()
	{
		int accelerationUpgradeCost = CarSetupManager.ins.getAccelerationUpgradeCost();
		if (GarageManager.ins.getCoins() < accelerationUpgradeCost)
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(accelerationUpgradeCost);
		CarSetupManager.ins.upgradeAcceleration();
		UpgradePanel.ins.updateUpgradeValues();
		closePurchaseWindow();
	}

	private void showUpgradeAccelerationWindow()
	{
		string text = "Do you want to upgrade Acceleration for " + CarSetupManager.ins.getAccelerationUpgradeCost() + " coins?";
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
			.GetComponent<Text>()
			.text = text;
		AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
	}

	private void upgradeBrakes()
	{
		int brakeUpgradeCost = CarSetupManager.ins.getBrakeUpgradeCost();
		if (GarageManager.ins.getCoins() < brakeUpgradeCost)
		{
			IAPManager.ins.showIAPWindow(true);
			return;
		}
		GarageManager.ins.spendCoins(brakeUpgradeCost);
		CarSetupManager.ins.upgradeBrakes();
		UpgradePanel.ins.updateUpgradeValues();
		closePurchaseWindow();
	}

	private void showUpgradeBrakesWindow()
	{
		string text = "Do you want to upgrade Brakes for " + CarSetupManager.ins.getBrakeUpgradeCost() + " coins?";
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: true);
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").Find("Text")
			.GetComponent<Text>()
			.text = text;
		AnimationManager.ins.scaleUpAnimation(GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage"));
	}

	/// <summary>
	/// Compares currentItemToPurchase against the constants in turn; a value that matches none of
	/// the compared constants opens no dialog.
	/// </summary>
	public void showPurchaseWindow()
	{
		if (!(currentItemToPurchase == PURCHASE_ITEM_CAR_BODY))
		{
			if (!(currentItemToPurchase == PURCHASE_ITEM_UPGRADE_ENGINE))
			{
				if (!(currentItemToPurchase == PURCHASE_ITEM_UPGRADE_ACCELERATION))
				{
					if (!(currentItemToPurchase == PURCHASE_ITEM_UPGRADE_BRAKES))
					{
						if (!(currentItemToPurchase == UNLOCK_ITEM_BODY_PAINT))
						{
							if (!(currentItemToPurchase == UNLOCK_ITEM_RIM_PAINT))
							{
								if (currentItemToPurchase == UNLOCK_ITEM_RIM_CUSTOMIZATION)
								{
									showRimCustomizationUnlockWindow();
								}
							}
							else
							{
								showRimPaintUnlockWindow();
							}
						}
						else
						{
							showBodyPaintUnlockWindow();
						}
					}
					else
					{
						showUpgradeBrakesWindow();
					}
				}
				else
				{
					showUpgradeAccelerationWindow();
				}
			}
			else
			{
				showUpgradeEngineWindow();
			}
		}
		else
		{
			showCarPurchaseWindow();
		}
	}

	/// <summary>
	/// Also plays the click sound, so every successful purchase that closes the dialog plays it
	/// too.
	/// </summary>
	public void closePurchaseWindow()
	{
		SoundManager.ins.playButtonClickSound();
		GarageManager.ins.getCanvas().Find("PurchaseConfirmationImage").gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Uses the same comparison chain as showPurchaseWindow, so the confirm button acts on the item
	/// the dialog was opened for; a value that matches none does nothing.
	/// </summary>
	public void purchaseItem()
	{
		if (!(currentItemToPurchase == PURCHASE_ITEM_CAR_BODY))
		{
			if (!(currentItemToPurchase == PURCHASE_ITEM_UPGRADE_ENGINE))
			{
				if (!(currentItemToPurchase == PURCHASE_ITEM_UPGRADE_ACCELERATION))
				{
					if (!(currentItemToPurchase == PURCHASE_ITEM_UPGRADE_BRAKES))
					{
						if (!(currentItemToPurchase == UNLOCK_ITEM_BODY_PAINT))
						{
							if (!(currentItemToPurchase == UNLOCK_ITEM_RIM_PAINT))
							{
								if (currentItemToPurchase == UNLOCK_ITEM_RIM_CUSTOMIZATION)
								{
									unlockRimCustomization();
								}
							}
							else
							{
								unlockRimPaint();
							}
						}
						else
						{
							unlockBodyPaint();
						}
					}
					else
					{
						upgradeBrakes();
					}
				}
				else
				{
					upgradeAcceleration();
				}
			}
			else
			{
				upgradeEngine();
			}
		}
		else
		{
			purchaseCar();
		}
	}

	public void OnBodyPaintButtonClicked()
	{
		// Once unlocked, the colour menu opens directly; while locked, the click goes through the
		// purchase dialog instead.
		if (CarSetupManager.ins.bodyPaintUnlocked())
		{
			CarSetupManager.ins.currentPaintOption = CarSetupManager.PAINTOPTION_CAR_BODY;
			CarSetupManager.ins.showColorMenu();
			CustomizePanel.ins.closeCustomizePanel();
		}
		else
		{
			currentItemToPurchase = UNLOCK_ITEM_BODY_PAINT;
			showPurchaseWindow();
		}
	}

	public void OnRimPaintButtonClicked()
	{
		if (CarSetupManager.ins.rimPaintUnlocked())
		{
			CarSetupManager.ins.currentPaintOption = CarSetupManager.PAINTOPTION_RIM;
			CarSetupManager.ins.showColorMenu();
			CustomizePanel.ins.closeCustomizePanel();
			GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("RimPosition"));
		}
		else
		{
			currentItemToPurchase = UNLOCK_ITEM_RIM_PAINT;
			showPurchaseWindow();
		}
	}

	public void OnCustomizeRimButtonClicked()
	{
		// Once unlocked, this opens the rim menu with item arrows and the rim camera view; while
		// locked, it requests the unlock dialog.
		if (CarSetupManager.ins.rimCustomizationUnlocked())
		{
			CarSetupManager.ins.showRimCustomizationMenu();
			CustomizePanel.ins.closeCustomizePanel();
			showCustomizationNavigationButtons();
			GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("RimPosition"));
			hideTuningPanel();
		}
		else
		{
			currentItemToPurchase = UNLOCK_ITEM_RIM_CUSTOMIZATION;
			showPurchaseWindow();
		}
	}

	/// <summary>
	/// Commits the browsed rim: previewRimIndex becomes rimIndex and previewColor becomes rimColor.
	/// Each assignment comes before its save call on the same SetupCar. Other options only restore
	/// the panel and camera.
	/// </summary>
	public void saveCustomization()
	{
		SetupCar car = CarSetupManager.ins.getCar(getCarIndex());
		if (CarSetupManager.ins.currentCustomizationOption == CarSetupManager.CUSTOMIZATIONOPTION_RIM)
		{
			car.rimIndex = car.previewRimIndex;
			CarSetupManager.ins.saveRims(car);
			car.rimColor = car.previewColor;
			CarSetupManager.ins.saveRimColor(car);
		}
		CustomizePanel.ins.showCustomizePanel();
		hideCustomizationNavigationButtons();
		GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("DefaultPosition"));
	}

	/// <summary>
	/// Reverting relies on resetRimColor followed by setWheelsFromContainer, which sets
	/// previewRimIndex back to rimIndex and refits the saved wheels.
	/// </summary>
	public void cancelCustomization()
	{
		CarSetupManager.ins.getCar(getCarIndex());
		if (CarSetupManager.ins.currentCustomizationOption == CarSetupManager.CUSTOMIZATIONOPTION_RIM)
		{
			CarSetupManager.ins.resetRimColor();
			setWheelsFromContainer();
		}
		CustomizePanel.ins.showCustomizePanel();
		hideCustomizationNavigationButtons();
		GarageCamera.ins.setCameraPosition(GameObject.Find("CameraPositions").transform.Find("DefaultPosition"));
	}

	public void OnTorqueUpgradeButtonClicked()
	{
		// Each upgrade tops out at level 3.
		if (cars[getCarIndex()].setupCar.torqueUpgradeLevel >= 3)
		{
			GarageManager.ins.showMessageBox("Torque upgrade completed.");
		}
		else
		{
			currentItemToPurchase = PURCHASE_ITEM_UPGRADE_TORQUE;
			showPurchaseWindow();
		}
	}

	/// <summary>
	/// At level 3 or above, only a message is shown; below it, the confirmation dialog is
	/// requested. The top speed, acceleration and brake handlers follow the same rule.
	/// </summary>
	public void OnEngineUpgradeButtonClicked()
	{
		if (cars[getCarIndex()].setupCar.engineUpgradeLevel >= 3)
		{
			GarageManager.ins.showMessageBox("Engine upgrade completed.");
		}
		else
		{
			currentItemToPurchase = PURCHASE_ITEM_UPGRADE_ENGINE;
			showPurchaseWindow();
		}
	}

	public void OnTopSpeedUpgradeButtonClicked()
	{
		if (cars[getCarIndex()].setupCar.topSpeedUpgradeLevel >= 3)
		{
			GarageManager.ins.showMessageBox("Top Speed upgrade completed.");
		}
		else
		{
			currentItemToPurchase = PURCHASE_ITEM_UPGRADE_TOPSPEED;
			showPurchaseWindow();
		}
	}

	public void OnAccelerationUpgradeButtonClicked()
	{
		if (cars[getCarIndex()].setupCar.accelerationUpgradeLevel >= 3)
		{
			GarageManager.ins.showMessageBox("Acceleration upgrade completed.");
		}
		else
		{
			currentItemToPurchase = PURCHASE_ITEM_UPGRADE_ACCELERATION;
			showPurchaseWindow();
		}
	}

	public void OnBrakeUpgradeButtonClicked()
	{
		if (cars[getCarIndex()].setupCar.brakeUpgradeLevel >= 3)
		{
			GarageManager.ins.showMessageBox("Brake upgrade completed.");
		}
		else
		{
			currentItemToPurchase = PURCHASE_ITEM_UPGRADE_BRAKES;
			showPurchaseWindow();
		}
	}

	/// <summary>
	/// Clones the showroom car at carIndex and keeps the first WheelGroup child fitted with the
	/// template's wheels. It places the clone beside the spawn point and pairs it with a cloned
	/// SetupCar registered with CarSetupManager, then initialises it as an AI car.
	/// </summary>
	public void createAICar(int carIndex)
	{
		Transform aiCar = Object.Instantiate(cars[carIndex].physicalCar);
		aiCar.tag = "AICar";
		// Activated before its wheels are read, since a hidden template gives a hidden copy.
		aiCar.gameObject.SetActive(value: true);
		Transform child = aiCar.GetComponent<WheelDrive_HN>().transform.Find("WheelGroup").GetChild(0);
		aiCar.GetComponent<WheelDrive_HN>().setWheels(CarSetupManager.ins.getCar(carIndex), child);
		// Unity defers Destroy to the end of the frame, so the second wheel child still exists for
		// the rest of this call.
		Object.Destroy(aiCar.GetComponent<WheelDrive_HN>().transform.Find("WheelGroup").GetChild(1).gameObject);
		// The copy sits 5 units along -x from the spawn point with a random z offset between -1
		// and 1, so several AI cars don't overlap exactly.
		aiCar.position = GameObject.Find("SpawnPoint").transform.position + new Vector3(-5f, 0f, Random.Range(-1f, 1f));
		aiCar.rotation = GameObject.Find("SpawnPoint").transform.rotation;
		Car car = new Car();
		car.physicalCar = aiCar;
		// The SetupCar copy is parented under CarSetupManager's "Cars" child and handed to
		// addAICar, separate from the template's SetupCar.
		Transform aiSetupCar = Object.Instantiate(CarSetupManager.ins.getCar(carIndex)).transform;
		aiSetupCar.SetParent(CarSetupManager.ins.transform.Find("Cars"));
		car.setupCar = aiSetupCar.GetComponent<SetupCar>();
		CarSetupManager.ins.addAICar(car.setupCar);
		car.isAI = true;
		// This must come before setWheelsFromContainerAI, which reads the last aiCars entry.
		aiCars.Add(car);
		aiCar.SetParent(transform.Find("Cars"));
		// The copy's cameras are turned off so the AI car does not render through its own cameras.
		aiCar.GetComponent<WheelDrive_HN>().transform.Find("Cameras").gameObject.SetActive(value: false);
		aiCar.GetComponent<WheelDrive_HN>().init();
		aiCar.GetComponent<WheelDrive_HN>().isAI = true;
		// carIndex picks the template's SetupCar; the copy fitted is aiCars' last entry.
		setWheelsFromContainerAI(carIndex);
		if (aiCar.GetComponent<WheelDrive_HN>().runEngineAtAwake)
		{
			aiCar.GetComponent<WheelDrive_HN>().startEngine();
		}
		aiCar.GetComponent<WheelDrive_HN>().initSounds();
		aiCar.GetComponent<WheelDrive_HN>().hideExhaustFlame();
	}
}
