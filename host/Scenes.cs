/*
 * Registers one builder per scene name with Engine and builds each scene in code when it loads.
 * The garage and every level share BuildCarScene, with a flag that adds the race objects and the
 * cars' ShadowControllers. The track menu has its own builder. Small helpers (Obj, Child, Label,
 * Img, Btn, Sldr, Tgl, Mesh, Mat, Clip) make each piece. Components that buttons call are created
 * before the buttons, because each listener is bound to an existing instance. Objects meant for
 * copying are built as ordinary hierarchies, then passed to Engine.MakePrefab and referenced by
 * the managers.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes as Unity would load them: only the objects and components the scripts
/// find by name or reference, blank art, and the UI wired to the scripts' handlers as persistent
/// listeners. Build order: Garage (0), TrackMenu (1), Level1..Level30 (2..31).
/// </summary>
public static class Scenes
{
    /// <summary>
    /// The track menu's level groups hold levels 1-15 (free) and 16-30 (paid with coins); every
    /// level is a race on the same track.
    /// </summary>
    public const int LevelCount = 30;

    /// <summary>
    /// One car's values. BuildCar copies them onto the car's WheelDrive_HN, Rigidbody and body
    /// material, and onto its SetupCar.
    /// </summary>
    class CarSpec
    {
        public string name, displayName;
        public int price, topSpeed, stockRim;
        public float hp, accelerationSeconds, maxTorque, mass;
        public float[] gearSpeed;
        public Color bodyColor;
        public DriveType_HN driveType;
        public bool turbo;
    }

    /// <summary>
    /// Three cars. The first costs 0, and each gearSpeed list has six entries ending at that car's
    /// topSpeed.
    /// </summary>
    static readonly CarSpec[] carSpecs =
    {
        new CarSpec { name = "Hatchback", displayName = "City Hatch", price = 0, topSpeed = 180, hp = 150, accelerationSeconds = 8.5f,
            maxTorque = 300, mass = 1100, gearSpeed = new float[] { 40, 70, 100, 130, 160, 180 }, bodyColor = new Color(0.8f, 0.1f, 0.1f),
            driveType = DriveType_HN.FrontWheelDrive, stockRim = 0 },
        new CarSpec { name = "Coupe", displayName = "Sport Coupe", price = 1500, topSpeed = 240, hp = 320, accelerationSeconds = 5.6f,
            maxTorque = 450, mass = 1350, gearSpeed = new float[] { 50, 90, 130, 170, 210, 240 }, bodyColor = new Color(0.1f, 0.2f, 0.8f),
            driveType = DriveType_HN.RearWheelDrive, stockRim = 1 },
        new CarSpec { name = "Supercar", displayName = "Super GT", price = 20000, topSpeed = 320, hp = 650, accelerationSeconds = 3.1f,
            maxTorque = 700, mass = 1450, gearSpeed = new float[] { 60, 110, 160, 210, 260, 320 }, bodyColor = new Color(1f, 0.8f, 0.1f),
            driveType = DriveType_HN.AllWheelDrive, stockRim = 2, turbo = true },
    };

    /// <summary>
    /// Each name becomes an inactive wheel set under WheelContainer, in this order.
    /// </summary>
    static readonly string[] rimSets = { "Rim_Classic", "Rim_Sport", "Rim_Star", "Rim_Racing" };

    /// <summary>The colour chart's bands, 30 pixels wide each; ColorSelector samples one per band.</summary>
    static readonly Color[] chartColors =
    {
        Color.white, new Color(0.8f, 0.1f, 0.1f), new Color(1f, 0.5f, 0f), new Color(1f, 0.85f, 0.1f),
        new Color(0.1f, 0.6f, 0.2f), new Color(0.1f, 0.7f, 0.8f), new Color(0.1f, 0.2f, 0.8f), Color.black
    };

    public static void RegisterAll()
    {
        // Every build runs a fresh builder call, so each load gets new objects.
        Engine.RegisterScene("Garage", () => BuildCarScene(true));
        Engine.RegisterScene("TrackMenu", BuildTrackMenu);
        for (int i = 1; i <= LevelCount; i++)
        {
            // The level scenes differ only in name; all thirty build the same race scene.
            Engine.RegisterScene("Level" + i, () => BuildCarScene(false));
        }
    }

    // ---------------------------------------------------------------- garage and race

    static void BuildCarScene(bool isGarage)
    {
        GarageManager garageManager = Obj("GarageManager").AddComponent<GarageManager>();
        // isGarage is set right after the component is added, and the rest of the scene is built
        // after it.
        garageManager.isGarage = isGarage;
        Obj("SpawnPoint");
        Transform cameraPositions = Child(null, "CameraPositions");
        Transform defaultPosition = Child(cameraPositions, "DefaultPosition", new Vector3(0f, 1.5f, -6f));
        Transform rimPosition = Child(cameraPositions, "RimPosition", new Vector3(-2.5f, 0.5f, 1.3f));
        // Turned 90° about y, so a camera placed there looks sideways at the rims.
        rimPosition.eulerAngles = new Vector3(0f, 90f, 0f);
        GameObject pivot = Obj("GarageCameraPivot");
        pivot.AddComponent<GRCamRotate>();
        // CameraPositions and the pivot sit at the origin, so the camera starts at
        // DefaultPosition's world position, (0, 1.5, -6).
        GameObject garageCamera = Obj("GarageCamera", pivot.transform, defaultPosition.position);
        // The MainCamera tag is what Unity's Camera.main looks for.
        garageCamera.tag = "MainCamera";
        garageCamera.AddComponent<Camera>();
        garageCamera.AddComponent<GarageCamera>();

        SoundManager soundManager = BuildSoundManager();
        Obj("AnimationManager").AddComponent<AnimationManager>();
        Obj("AdsManager").AddComponent<AdsManager>();
        MobileInput mobileInput = Obj("MobileInput").AddComponent<MobileInput>();
        IAPManager iapManager = Obj("IAPManager").AddComponent<IAPManager>();

        Transform wheelContainer = Obj("WheelContainer").AddComponent<WheelContainer>().transform;
        for (int i = 0; i < rimSets.Length; i++)
        {
            // All four rim sets start inactive.
            WheelSet(wheelContainer, rimSets[i]).gameObject.SetActive(false);
        }

        CarHolderManager holder = Obj("CarHolderManager").AddComponent<CarHolderManager>();
        CarSetupManager setupManager = Obj("CarSetupManager").AddComponent<CarSetupManager>();
        Transform physicalCars = Child(holder.transform, "Cars");
        // Each manager gets its own "Cars" child, and BuildCar puts a same-named object under
        // each.
        Transform setupCars = Child(setupManager.transform, "Cars");
        foreach (CarSpec spec in carSpecs)
        {
            BuildCar(physicalCars, setupCars, spec, isGarage);
        }

        BuildColorSelector();

        // The canvas: panels with a script are made first, so buttons elsewhere can be wired to them.
        Transform canvasGroup = Child(null, "CanvasGroup");
        Transform canvas = Child(canvasGroup, "Canvas");
        CustomizePanel customizePanel = Obj("CustomizePanel", canvas).AddComponent<CustomizePanel>();
        UpgradePanel upgradePanel = Obj("UpgradePanel", canvas).AddComponent<UpgradePanel>();
        CarGameSettingsPanel settingsPanel = Obj("SettingsPanel", canvas).AddComponent<CarGameSettingsPanel>();

        Transform top = Img(canvas, "TopPanelImage").transform;
        Transform coinInfo = Child(top, "CoinInfo");
        // The coin counter starts as "0".
        Label(coinInfo, "CoinText", "0");
        Img(coinInfo, "CoinImage");
        Btn(top, "MyCarsButton", "My Cars", holder.showOwnedCars);
        Btn(top, "AllCarsButton", "All Cars", holder.showAllCars);
        // A null label makes no Text child, so show prints this one as a bare "[button]".
        Btn(top, "CameraRotateButton", null, garageManager.toggleAutoRotate);
        // The lambda supplies the argument that a UnityAction cannot carry.
        Btn(top, "CoinShopButton", "Shop", () => iapManager.showIAPWindow(true));
        Btn(canvas, "NextCarButton", ">", holder.showNextCar);
        Btn(canvas, "PreviousCarButton", "<", holder.showPreviousCar);

        Transform details = Child(canvas, "CarDetailsPanel");
        Label(details, "TopSpeedValueText");
        Label(details, "AccelerationValueText");
        Label(details, "HPValueText");
        // An empty label still makes a "Text" child, printed as "".
        Btn(details, "BuyButton", "", holder.OnPurchaseCarButtonClicked);
        foreach (string bar in new[] { "TopSpeedBar", "AccelerationBar", "HPBar" })
        {
            Transform barTransform = Child(details, bar);
            Img(Child(barTransform, "FrameImage"), "FillImage");
            // Each bar has two FillImage objects, so telling them apart takes a path such as
            // "HPBar/Upgrade/FrameImage/FillImage".
            Img(Child(Child(barTransform, "Upgrade"), "FrameImage"), "FillImage");
        }

        Transform tuning = Child(canvas, "TuningPanel");
        // Two listeners, run in order: the tuning panel is hidden, then the customize panel is
        // shown.
        Btn(tuning, "CustomizeButton", "Customize", holder.hideTuningPanel, customizePanel.showCustomizePanel);
        Btn(tuning, "UpgradeButton", "Upgrade", upgradePanel.showUpgradePanel);
        Btn(tuning, "SettingsButton", "Settings", settingsPanel.showSettingsPanel);
        Btn(tuning, "SoundOnButton", "Sound On", soundManager.playSoundEffects);
        Btn(tuning, "SoundOffButton", "Sound Off", soundManager.stopSoundEffects);
        Btn(tuning, "TestTrackButton", "Test Track", garageManager.loadTestTrack);
        Btn(tuning, "TrackMenuButton", "Tracks", garageManager.loadTrackMenu);
        Btn(tuning, "GameScreenButton", "Home", garageManager.loadGameScreen);

        Transform scrollView = Child(canvas, "ScrollView");
        Child(Child(scrollView, "Viewport"), "Content");
        Transform paintBg = Img(scrollView, "BgImage").transform;
        // Paint sliders run from 0 to 1 and start at 0, with a label of "0.00".
        Sldr(paintBg, "GlossSlider", 0f, 1f, 0f, "0.00", setupManager.OnGlossinessChanged);
        Sldr(paintBg, "MetallicSlider", 0f, 1f, 0f, "0.00", setupManager.OnMetallicChanged);
        Btn(paintBg, "SaveColorButton", "Save", setupManager.saveColor);
        Btn(paintBg, "CloseColorMenuButton", "Close", holder.closeScrollView);

        Transform navigation = Child(canvas, "CustomizationNavigation");
        Btn(navigation, "PreviousItemButton", "<", holder.previousCustomizationItem);
        Btn(navigation, "NextItemButton", ">", holder.nextCustomizationItem);
        Btn(navigation, "SaveRimButton", "Save", holder.saveCustomization);
        Btn(navigation, "CancelRimButton", "Cancel", holder.cancelCustomization);

        BuildCustomizePanel(customizePanel.transform, holder, setupManager);
        BuildUpgradePanel(upgradePanel.transform, holder);
        BuildSettingsPanel(settingsPanel.transform);

        Transform messageBox = Img(canvas, "MessageBoxImage").transform;
        Label(messageBox, "Text");
        Btn(messageBox, "OkButton", "OK", garageManager.closeMessageBox);
        // The dialog's buttons get their actions from showConfirmationDialog.
        Transform dialog = Img(canvas, "ConfirmationDialog").transform;
        Label(dialog, "Text");
        // Both dialogs below hold a YesButton and a NoButton, so click picks the first active one
        // unless given a path or a number.
        Btn(dialog, "YesButton", "Yes");
        Btn(dialog, "NoButton", "No");
        Transform purchase = Img(canvas, "PurchaseConfirmationImage").transform;
        Label(purchase, "Text");
        Btn(purchase, "YesButton", "Yes", holder.purchaseItem);
        Btn(purchase, "NoButton", "No", holder.closePurchaseWindow);

        if (!isGarage)
        {
            // Only the levels get the race objects, the end window and the driving controls.
            BuildRace(canvas, mobileInput);
        }
        // The loading image is added after every other panel, so it is the canvas's last child.
        Img(canvas, "LoadingImage");

        // The shop is a second canvas under CanvasGroup, beside "Canvas".
        BuildShop(Child(canvasGroup, "Canvas_IAP"), iapManager);
    }

    /// <summary>The colour chart ColorSelector samples and its swatch prefab.</summary>
    static void BuildColorSelector()
    {
        ColorSelector colorSelector = Obj("ColorSelector").AddComponent<ColorSelector>();
        // One 30-pixel band per colour: eight colours make the chart 240 pixels wide and 4 high.
        colorSelector.colorChart = new Texture2D(30 * chartColors.Length, 4);
        for (int x = 0; x < colorSelector.colorChart.width; x++)
        {
            for (int y = 0; y < colorSelector.colorChart.height; y++)
            {
                // Integer division picks the band: x = 45 gives 45 / 30 = 1, the red.
                colorSelector.colorChart.SetPixel(x, y, chartColors[x / 30]);
            }
        }
        // Apply writes the pixels set above into the texture.
        colorSelector.colorChart.Apply();
        GameObject swatch = Obj("ColorButton");
        swatch.AddComponent<Image>();
        swatch.AddComponent<Button>();
        Label(Child(swatch.transform, "NumberImage"), "Text");
        // The swatch is made a prefab only after its Image, Button and NumberImage/Text are in
        // place.
        Engine.MakePrefab(swatch);
        colorSelector.colorButtonPrefab = swatch.transform;
    }

    static void BuildUpgradePanel(Transform panel, CarHolderManager holder)
    {
        // The panel already carries the UpgradePanel that BuildCarScene added; its buttons are
        // wired to it and to the car holder.
        UpgradePanel upgradePanel = panel.GetComponent<UpgradePanel>();
        Transform upgradeBg = Img(upgradePanel.transform, "BgImage").transform;
        foreach (string text in new[] { "EngineLevelText", "EngineCostText", "AccelerationLevelText", "AccelerationCostText", "BrakeLevelText", "BrakeCostText" })
        {
            Label(upgradeBg, text);
        }
        Btn(upgradeBg, "EngineUpgradeButton", "Engine", holder.OnEngineUpgradeButtonClicked);
        Btn(upgradeBg, "AccelerationUpgradeButton", "Acceleration", holder.OnAccelerationUpgradeButtonClicked);
        Btn(upgradeBg, "BrakeUpgradeButton", "Brakes", holder.OnBrakeUpgradeButtonClicked);
        Btn(upgradeBg, "TorqueUpgradeButton", "Torque", holder.OnTorqueUpgradeButtonClicked);
        Btn(upgradeBg, "TopSpeedUpgradeButton", "Top Speed", holder.OnTopSpeedUpgradeButtonClicked);
        // The close button sits on the panel itself, outside BgImage.
        Btn(upgradePanel.transform, "CloseButton", "Close", upgradePanel.closeUpgradePanel);
    }

    static void BuildSettingsPanel(Transform panel)
    {
        CarGameSettingsPanel settingsPanel = panel.GetComponent<CarGameSettingsPanel>();
        Transform settingsBg = Img(Child(settingsPanel.transform, "MainMenu"), "BgImage").transform;
        // One ToggleGroup holds the three control modes, and tilt starts on.
        ToggleGroup controls = settingsBg.gameObject.AddComponent<ToggleGroup>();
        Tgl(settingsBg, "TiltControlToggle", controls, true);
        Tgl(settingsBg, "ButtonControlToggle", controls, false);
        Tgl(settingsBg, "WheelControlToggle", controls, false);
        // Sensitivity runs from 0.2 to 2 and starts at 1, labelled "1.00".
        Sldr(settingsBg, "ControlSensitivitySlider", 0.2f, 2f, 1f, "1.00", settingsPanel.OnControlSensitivityChanged);
        Scrollbar driveMode = Obj("DriveModeScrollbar", settingsBg).AddComponent<Scrollbar>();
        // The drive-mode scrollbar starts at 0.8, and no listener is added to it here.
        driveMode.value = 0.8f;
        Btn(settingsBg, "RaceButton", "Race", settingsPanel.OnRaceButtonClicked);
        Btn(settingsBg, "DriftButton", "Drift", settingsPanel.OnDriftButtonClicked);
        Btn(settingsBg, "SaveSettingsButton", "Save", settingsPanel.saveSettings);
        Btn(settingsBg, "CloseSettingsButton", "Close", settingsPanel.closeSettingsPanel);
    }

    /// <summary>The coin shop; IAPManager wires its purchase and watch-video buttons itself.</summary>
    static void BuildShop(Transform shopCanvas, IAPManager iapManager)
    {
        Transform shopBg = Img(Child(shopCanvas, "Panel"), "BgImage").transform;
        Transform content = Child(Child(Child(shopBg, "Scroll View"), "Viewport"), "Content");
        // Five items, named by their coin amount, e.g. "IAPItem_Coin_5500".
        foreach (int coins in new[] { 1000, 5500, 12000, 25000, 55000 })
        {
            Transform item = Child(content, "IAPItem_Coin_" + coins);
            Label(item, "CoinsText", coins + " coins");
            // The five PurchaseButtons share a name: "IAPItem_Coin_5500/PurchaseButton" picks one.
            Btn(item, "PurchaseButton", "");
        }
        Transform watchVideo = Child(shopBg, "WatchVideo");
        Label(watchVideo, "WatchVideoText");
        Btn(watchVideo, "WatchVideoButton", "Watch");
        Btn(shopBg, "RestorePurchasesButton", "Restore Purchases", iapManager.RestorePurchases);
        Btn(shopBg, "CloseShopButton", "Close", () => iapManager.showIAPWindow(false));
        Transform warning = Img(shopBg, "WarningPanel").transform;
        Label(warning, "MessageText");
        Label(warning, "SubMessageText");
        Btn(warning, "WarningOkButton", "OK", iapManager.closeWarningPanel);
    }

    static void BuildCustomizePanel(Transform panel, CarHolderManager holder, CarSetupManager setupManager)
    {
        CustomizePanel customizePanel = panel.GetComponent<CustomizePanel>();
        Transform options = Child(panel, "CustomizeOptions");
        Btn(options, "PaintButton", "Paint", customizePanel.showPaintOptions);
        Btn(options, "RimButton", "Rims", holder.OnCustomizeRimButtonClicked);
        Btn(options, "RideHeightButton", "Ride Height", customizePanel.showRideHeightPanel);
        Btn(options, "TireWidthButton", "Tire Width", customizePanel.showTireWidthPanel);
        Btn(options, "WheelSizeButton", "Wheel Size", customizePanel.showWheelSizePanel);
        Btn(options, "DriveTypeButton", "Drive Type", customizePanel.showDriveTypePanel);
        Btn(options, "GlassOpacityButton", "Glass", customizePanel.showGlassOpacityPanel);
        // Closing runs two listeners in order: the customize panel is closed, then the tuning
        // panel is shown.
        Btn(options, "CloseButton", "Close", customizePanel.closeCustomizePanel, holder.showTuningPanel);

        Transform paint = Child(panel, "PaintOptions");
        Btn(paint, "BodyPaintButton", "Body Paint", holder.OnBodyPaintButtonClicked);
        Btn(paint, "RimPaintButton", "Rim Paint", holder.OnRimPaintButtonClicked);
        Btn(paint, "BackButton", "Back", customizePanel.showCustomizePanel);

        // Slider ranges hold the cars' values; the labels match the initial values as the
        // handlers would write them.
        Transform bg = Img(Child(panel, "RideHeightPanel"), "BgImage").transform;
        Sldr(bg, "FrontRideHeightSlider", 0f, 0.2f, 0f, "1.00", setupManager.OnFrontRideHeightChanged);
        Sldr(bg, "RearRideHeightSlider", 0f, 0.2f, 0f, "1.00", setupManager.OnRearRideHeightChanged);
        Sldr(bg, "RideStiffnessSlider", 0.1f, 1.5f, 0.1f, "0.10", setupManager.OnRideStiffnessChanged);
        SaveCancel(bg, setupManager.saveRideHeight, setupManager.cancelRideHeight);

        bg = Img(Child(panel, "TireWidthPanel"), "BgImage").transform;
        Sldr(bg, "FrontTireWidthSlider", 0.5f, 1.5f, 0.5f, "0.50", setupManager.OnFrontTireWidthChanged);
        // Tire position ranges are negative, from -1.1 to -0.6, and start at the low end.
        Sldr(bg, "FrontTirePositionSlider", -1.1f, -0.6f, -1.1f, "-1.10", setupManager.OnFrontTirePositionChanged);
        Sldr(bg, "RearTireWidthSlider", 0.5f, 1.5f, 0.5f, "0.50", setupManager.OnRearTireWidthChanged);
        Sldr(bg, "RearTirePositionSlider", -1.1f, -0.6f, -1.1f, "-1.10", setupManager.OnRearTirePositionChanged);
        SaveCancel(bg, setupManager.saveTireWidth, setupManager.cancelTireWidth);

        bg = Img(Child(panel, "WheelSizePanel"), "BgImage").transform;
        Sldr(bg, "FrontWheelSizeSlider", 0.8f, 1.3f, 0.8f, "0.80", setupManager.OnFrontWheelSizeChanged);
        Sldr(bg, "RearWheelSizeSlider", 0.8f, 1.3f, 0.8f, "0.80", setupManager.OnRearWheelSizeChanged);
        SaveCancel(bg, setupManager.saveWheelSize, setupManager.cancelWheelSize);

        bg = Img(Child(panel, "DriveTypePanel"), "BgImage").transform;
        ToggleGroup driveTypes = bg.gameObject.AddComponent<ToggleGroup>();
        Tgl(bg, "RWDToggle", driveTypes, false);
        // FWD starts on, matching the first car's front-wheel drive.
        Tgl(bg, "FWDToggle", driveTypes, true);
        Tgl(bg, "AWDToggle", driveTypes, false);
        Slider steering = Sldr(bg, "MaxSteeringAngleSlider", 15f, 45f, 15f, "15", setupManager.OnMaxSteeringAngleChanged);
        // Whole numbers only, so values set between 15 and 45 are rounded.
        steering.wholeNumbers = true;
        SaveCancel(bg, setupManager.saveDriveType, setupManager.cancelDriveType);

        bg = Img(Child(panel, "GlassOpacityPanel"), "BgImage").transform;
        Sldr(bg, "GlassOpacitySlider", 0f, 1f, 0f, "0.00", setupManager.OnGlassOpacityChanged);
        SaveCancel(bg, setupManager.saveGlassOpacity, setupManager.cancelGlassOpacity);
    }

    /// <summary>
    /// Each settings panel gets buttons named SaveButton and CancelButton. Because find prefers
    /// active objects, "click SaveButton" reaches the open panel's, while inactive ones need a path
    /// such as "WheelSizePanel/BgImage/SaveButton".
    /// </summary>
    static void SaveCancel(Transform bg, UnityAction save, UnityAction cancel)
    {
        Btn(bg, "SaveButton", "Save", save);
        Btn(bg, "CancelButton", "Cancel", cancel);
    }

    static void BuildRace(Transform canvas, MobileInput input)
    {
        Obj("CarGameManager").AddComponent<CarGameManager>();
        Obj("AudioSourceManager").AddComponent<AudioSourceManager>();

        // Four road tiles laid end to end, 480 long, each with a trigger zone across the road.
        RoadGenerator road = Obj("RoadGenerator").AddComponent<RoadGenerator>();
        // Tiles are added in road order, Tile1 to Tile4.
        road.tiles = new System.Collections.Generic.List<Transform>();
        for (int i = 0; i < 4; i++)
        {
            // Tiles start every 480 along z: at 0, 480, 960 and 1440.
            Transform tile = Child(null, "Tile" + (i + 1), new Vector3(0f, 0f, 480f * i));
            // Each zone sits at the middle of its tile (world z 240, 720, 1200, 1680) and spans
            // the road.
            BoxCollider zone = Obj("TileZone", tile, new Vector3(0f, 0f, 240f)).AddComponent<BoxCollider>();
            zone.isTrigger = true;
            // 20 wide, 5 high and 1 deep, a thin wall that the "enter TileZone" command or a car
            // crosses.
            zone.size = new Vector3(20f, 5f, 1f);
            road.tiles.Add(tile);
        }

        GameObject coin = Obj("Coin");
        // The coin's collider is a trigger, and the zombie's below is solid on a kinematic body,
        // so they answer to "enter" and "hit" respectively.
        coin.AddComponent<BoxCollider>().isTrigger = true;
        Collectible coinValue = coin.AddComponent<Collectible>();
        coinValue.coins = 10;
        coinValue.speedBoost = 0.1f;
        GameObject zombie = Obj("Zombie");
        zombie.AddComponent<BoxCollider>();
        zombie.AddComponent<Rigidbody>().isKinematic = true;
        Collectible zombieValue = zombie.AddComponent<Collectible>();
        zombieValue.coins = 50;
        zombieValue.isZombie = true;
        zombie.AddComponent<ZombieController>();
        GameObject obstacle = Obj("Obstacle");
        obstacle.AddComponent<BoxCollider>();
        obstacle.AddComponent<Obstacle>();
        Engine.MakePrefab(coin);
        Engine.MakePrefab(zombie);
        // All three prefabs are fully built first. The managers below hold their transforms, coin
        // then zombie for collectibles.
        Engine.MakePrefab(obstacle);
        Obj("CollectibleManager").AddComponent<CollectibleManager>().collectiblePrefabs = new[] { coin.transform, zombie.transform };
        Obj("ObstacleManager").AddComponent<ObstacleManager>().obstaclePrefabs = new[] { obstacle.transform };

        ParticleManager particles = Obj("ParticleManager").AddComponent<ParticleManager>();
        particles.sparksHitSphereParticlePrefab = Effect("SparksHitSphere", 1f);
        particles.starBurstParticlePrefab = Effect("StarBurst", 1.5f);
        // Each effect's duration is both the particle system's duration and its auto-stop time.
        particles.bloodParticle = Effect("Blood", 2f);

        // CarGameManager wires the end window's buttons itself.
        Transform endWindow = Img(Child(canvas, "LevelEndWindow"), "Image").transform;
        Label(endWindow, "Text");
        Label(endWindow, "CoinsEarnedText");
        Label(endWindow, "TotalCoinsText");
        Btn(endWindow, "RestartButton", "Restart");
        Btn(endWindow, "BackButton", "Back");
        Btn(endWindow, "RateButton", "Rate");

        Transform controls = Child(canvas, "CarControls");
        // The speed readout starts at "0".
        Label(Img(Child(controls, "SpeedDial"), "SpeedDialImage").transform, "Text", "0");
        Pedal(controls, "GasButton", input.onGasPressed, input.onGasReleased);
        Pedal(controls, "BrakeButton", input.onBrakePressed, input.onBrakeReleased);
        Pedal(controls, "LeftButton", input.onLeftPressed, input.onLeftReleased);
        Pedal(controls, "RightButton", input.onRightPressed, input.onRightReleased);

        // The FPS counter sits on its own Text object on the canvas.
        Label(canvas, "FPSText").gameObject.AddComponent<FPSCounter>();
    }

    /// <summary>A particle prefab that stops itself after effectDuration.</summary>
    static GameObject Effect(string name, float duration)
    {
        GameObject effect = Obj(name);
        ParticleSystem system = effect.AddComponent<ParticleSystem>();
        system.duration = duration;
        effect.AddComponent<CFX_AutoStopLoopedEffect>().effectDuration = duration;
        Engine.MakePrefab(effect);
        return effect;
    }

    /// <summary>An on-screen driving control: pressed and released through its EventTrigger.</summary>
    static void Pedal(Transform parent, string name, UnityAction pressed, UnityAction released)
    {
        GameObject control = Img(parent, name).gameObject;
        EventTrigger trigger = control.AddComponent<EventTrigger>();
        // PointerDown calls pressed and PointerUp calls released. Each lambda ignores the event
        // data and calls the action captured in its own iteration's call variable.
        foreach (EventTriggerType type in new[] { EventTriggerType.PointerDown, EventTriggerType.PointerUp })
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = type;
            UnityAction call = type == EventTriggerType.PointerDown ? pressed : released;
            entry.callback.AddListener(data => call());
            trigger.triggers.Add(entry);
        }
    }

    /// <summary>
    /// A car under CarHolderManager/Cars and its SetupCar of the same name under
    /// CarSetupManager/Cars. The WheelGroup holds two wheel sets: the first is the SetupCar's wheel
    /// prefab, replaced by a WheelContainer copy when the car is set up; the second stays as the
    /// set an AI copy starts from (CarHolderManager.createAICar takes the group's first child).
    /// </summary>
    static void BuildCar(Transform physicalCars, Transform setupCars, CarSpec spec, bool isGarage)
    {
        GameObject car = Obj(spec.name, physicalCars);
        // The Rigidbody is added first; its mass comes from the spec, e.g. 1350 for the Coupe.
        car.AddComponent<Rigidbody>().mass = spec.mass;
        WheelDrive_HN drive = car.AddComponent<WheelDrive_HN>();
        drive.topSpeed = spec.topSpeed;
        drive.HP = spec.hp;
        drive.accelerationSeconds = spec.accelerationSeconds;
        drive.maxTorque = spec.maxTorque;
        drive.gearSpeed = spec.gearSpeed;
        drive.driveType = spec.driveType;
        drive.useTurbo = spec.turbo;
        drive.engineStartClip = Clip("EngineStart", 1.5f);
        drive.engineClipOn = Clip("EngineOn", 2f);
        drive.engineClipOff = Clip("EngineOff", 2f);
        drive.engineClipIdle = Clip("EngineIdle", 2f);
        drive.reversingClip = Clip("Reversing", 1f);
        drive.windClip = Clip("Wind", 3f);
        drive.brakeClip = Clip("Brake", 1f);
        drive.turboClip = Clip("Turbo", 2f);
        drive.NOSClip = Clip("NOS", 2f);
        drive.skidClip = Clip("Skid", 1f);
        // Clip lengths are in seconds, and the arrays hold one or two clips each.
        drive.gearShiftingClips = new[] { Clip("GearShift", 0.3f) };
        drive.crashClips = new[] { Clip("Crash", 1f) };
        drive.turboBlowClips = new[] { Clip("TurboBlow1", 0.8f), Clip("TurboBlow2", 0.8f) };
        car.AddComponent<EasySuspension_HN>();
        car.AddComponent<AICar>();

        // Two materials in order, body colour then matte black.
        Transform body = Mesh(car.transform, "Body", Mat("Body", spec.bodyColor), Mat("Matte", Color.black)).transform;
        // The glass has a single near-black material with alpha 0.25.
        Transform glass = Mesh(car.transform, "Glass", Mat("Glass", new Color(0.01f, 0.02f, 0.01f, 0.25f))).transform;
        Transform brakeLights = Mesh(car.transform, "BrakeLights", Mat("BrakeLights", Color.red)).transform;
        Transform wheelGroup = Child(car.transform, "WheelGroup");
        Transform wheels = WheelSet(wheelGroup, "Wheels");
        // The group's first child is Wheels, the SetupCar's wheel prefab; SpareWheels comes
        // second.
        WheelSet(wheelGroup, "SpareWheels");
        Child(car.transform, "ReverseLights");
        DashBoard dashboard = Obj("DashBoard", car.transform).AddComponent<DashBoard>();
        dashboard.speedNeedle = Child(dashboard.transform, "SpeedNeedle");
        dashboard.rpmNeedle = Child(dashboard.transform, "RpmNeedle");
        // Both needles sweep from 120° down to -120°.
        dashboard.speedNeedleStartAngle = dashboard.rpmNeedleStartAngle = 120f;
        dashboard.speedNeedleEndAngle = dashboard.rpmNeedleEndAngle = -120f;
        Transform exhaust = Child(car.transform, "ExhaustSmoke");
        foreach (string particle in new[] { "RightSmoke", "LeftSmoke", "RightFlame", "LeftFlame", "MiddleFlame" })
        {
            Obj(particle, exhaust).AddComponent<ParticleSystem>();
        }
        Obj("CarCamera", Child(car.transform, "Cameras"), new Vector3(0f, 2f, -6f)).AddComponent<Camera>();
        Transform backFlares = Child(Child(car.transform, "Flares"), "Back");
        Obj("LeftFlare", backFlares, new Vector3(-0.6f, 0.8f, -2.1f)).AddComponent<LensFlare>();
        // The two rear flares mirror each other at x = ±0.6.
        Obj("RightFlare", backFlares, new Vector3(0.6f, 0.8f, -2.1f)).AddComponent<LensFlare>();
        if (!isGarage)
        {
            // Only race scenes get a ShadowController, and its prefab is a bare "Shadow" child of
            // the car.
            car.AddComponent<ShadowController>().shadowPrefab = Child(car.transform, "Shadow");
        }

        // The SetupCar has the car's name, so each car pairs with its setup by name.
        SetupCar setup = Obj(spec.name, setupCars).AddComponent<SetupCar>();
        setup.carName = spec.name;
        setup.displayName = spec.displayName;
        setup.defaultPrice = spec.price;
        // The setup's prefab arrays point at this car's own Body, Glass, BrakeLights and Wheels
        // objects.
        setup.bodyPrefabs = new[] { body };
        setup.glassPrefabs = new[] { glass };
        setup.brakeLightsPrefabs = new[] { brakeLights };
        setup.wheelPrefabs = new[] { wheels };
        setup.interiorPrefabs = new Transform[0];
        setup.lightPrefabs = new Transform[0];
        setup.brakePrefabs = new Transform[0];
        // Index 0 is the only material on the glass and on the brake lights.
        setup.windowsMaterialIndex = 0;
        setup.brakeLightsMaterialIndex = 0;
        setup.flaresOnBrakeLights = true;
        setup.stockRimIndex = spec.stockRim;
        setup.stockRimColor = new Color(0.7f, 0.7f, 0.72f);
        setup.stockRimGloss = 0.9f;
        setup.stockRimMetallic = 0.5f;
    }

    /// <summary>
    /// A wheel set: a CarPart whose parts are the four rims, and four WheelColliders ordered FL, FR,
    /// RL, RR (local z above 0 front, below 0 rear), each with a WheelController and its rim as
    /// child 0.
    /// </summary>
    static Transform WheelSet(Transform parent, string name)
    {
        GameObject set = Obj(name, parent);
        CarPart part = set.AddComponent<CarPart>();
        part.name = name;
        part.rimMaterialIndex = 0;
        part.discMaterialIndex = 1;
        part.parts = new Transform[4];
        string[] wheelNames = { "WheelFL", "WheelFR", "WheelRL", "WheelRR" };
        for (int i = 0; i < 4; i++)
        {
            // Even i is left and i < 2 is front: i = 0 gives (-0.8, 0.35, 1.3) for WheelFL, and i
            // = 3 gives (0.8, 0.35, -1.3) for WheelRR.
            Vector3 position = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.35f, i < 2 ? 1.3f : -1.3f);
            GameObject wheel = Obj(wheelNames[i], set.transform, position);
            wheel.AddComponent<WheelCollider>();
            wheel.AddComponent<WheelController>();
            // The rim is the wheel's first child, created right after its components, which makes
            // it child 0.
            part.parts[i] = Mesh(wheel.transform, "Rim", Mat("Rim", new Color(0.7f, 0.7f, 0.72f)), Mat("Disc", Color.white)).transform;
        }
        return set.transform;
    }

    static SoundManager BuildSoundManager()
    {
        GameObject go = Obj("SoundManager");
        // The AudioSource is added before SoundManager, so it is already on the object when
        // SoundManager is added.
        go.AddComponent<AudioSource>();
        SoundManager sound = go.AddComponent<SoundManager>();
        sound.countPrizeSound = Clip("CountPrize", 1.5f);
        sound.singleCoinSound = Clip("SingleCoin", 0.3f);
        sound.buttonClickSound = Clip("ButtonClick", 0.1f);
        sound.bonusSound = Clip("Bonus", 1f);
        sound.zombieHitSound = Clip("ZombieHit", 0.5f);
        sound.crashSound = Clip("Crash", 1.2f);
        return sound;
    }

    // ---------------------------------------------------------------- track menu

    static void BuildTrackMenu()
    {
        // The track menu gets its own SoundManager with the same clips.
        BuildSoundManager();
        Obj("TimeManager").AddComponent<TimeManager>();
        LevelManager levelManager = Obj("LevelManager").AddComponent<LevelManager>();
        TrackManager trackManager = Obj("TrackManager").AddComponent<TrackManager>();
        GameObject sprite = Obj("ScrollingSprite", null, new Vector3(0.4f, 0.2f, 0f));
        sprite.AddComponent<SpriteRenderer>();
        sprite.AddComponent<SpriteScroller>();
        GameObject carDisplay = Obj("CarDisplay");
        // The displayed car uses the first car's body colour.
        Mesh(carDisplay.transform, "Body", Mat("Body", carSpecs[0].bodyColor));
        carDisplay.AddComponent<CarRotate>();

        Transform canvas = Child(null, "Canvas");
        Transform groups = Child(canvas, "LevelGroupPanel");
        LevelGroup(groups, "LevelContainer_1", 1, 15, 0, levelManager);
        // Levels 1-15 cost nothing; 16-30 need 5000 coins.
        LevelGroup(groups, "LevelContainer_2", 16, 30, 5000, levelManager);

        Transform levelsPanel = Img(canvas, "LevelsPanel").transform;
        Transform levelButtons = Child(levelsPanel, "LevelButtons");
        // Both groups share these fifteen buttons. Each button has a Locked image, and each
        // listener captures its own button, declared inside the loop.
        for (int i = 1; i <= 15; i++)
        {
            Button level = Btn(levelButtons, "LevelButton_" + i, i.ToString());
            Img(level.transform, "Locked");
            // The button's transform is passed along, not its number.
            level.onClick.AddListener(() => levelManager.LoadLevel(level.transform));
        }
        Btn(levelsPanel, "CloseLevelsButton", "Close", levelManager.closeLevelsPanel);

        Transform payBg = Img(Child(canvas, "LevelCoinsPayPanel"), "BgImage").transform;
        Label(payBg, "TotalCoinsText");
        Label(payBg, "MessageText");
        Btn(payBg, "PayButton", "Pay", levelManager.payCoinsForLevel);
        Btn(payBg, "CancelPayButton", "Cancel", levelManager.hideCoinPayPanel);

        Btn(canvas, "BackButton", "Back", levelManager.loadGameScreen);
        // LevelManager and TrackManager share one loading image.
        levelManager.loadingImage = trackManager.loadingImage = Img(canvas, "LoadingImage").transform;
    }

    static void LevelGroup(Transform parent, string name, int startLevel, int endLevel, int neededCoins, LevelManager levelManager)
    {
        // A null label makes no "Text" child. ProgressText becomes this button's first Text, so
        // show prints it on the button's line.
        Button button = Btn(parent, name, null);
        LevelContainer container = button.gameObject.AddComponent<LevelContainer>();
        container.startLevel = startLevel;
        container.endLevel = endLevel;
        container.neededCoins = neededCoins;
        Label(button.transform, "ProgressText");
        if (neededCoins > 0)
        {
            // Only a group that costs coins gets a coin image with a Text.
            Label(Img(button.transform, "CoinImage").transform, "Text");
        }
        button.onClick.AddListener(() => levelManager.loadLevelGroup(container));
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Obj(string name, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            // The object is parented without keeping its world position, so the local position set
            // next is relative to the parent.
            go.transform.SetParent(parent, false);
        }
        // Set even without a parent, where it is the world position.
        go.transform.localPosition = localPosition;
        return go;
    }

    static Transform Child(Transform parent, string name, Vector3 localPosition = default(Vector3))
    {
        return Obj(name, parent, localPosition).transform;
    }

    static Text Label(Transform parent, string name, string text = "")
    {
        Text label = Obj(name, parent).AddComponent<Text>();
        // The default text is "", so every label starts empty unless given one.
        label.text = text;
        return label;
    }

    static Image Img(Transform parent, string name)
    {
        return Obj(name, parent).AddComponent<Image>();
    }

    /// <summary>A button with an Image, a "Text" child when label is not null, and its listeners.</summary>
    static Button Btn(Transform parent, string name, string label, params UnityAction[] calls)
    {
        GameObject go = Img(parent, name).gameObject;
        Button button = go.AddComponent<Button>();
        // null makes no Text child, while "" makes an empty one.
        if (label != null)
        {
            Label(go.transform, "Text", label);
        }
        // Listeners run in the order given.
        foreach (UnityAction call in calls)
        {
            button.onClick.AddListener(call);
        }
        return button;
    }

    /// <summary>A slider with its "ValueText" label; onChanged is called when the value changes.</summary>
    static Slider Sldr(Transform parent, string name, float min, float max, float value, string label, UnityAction onChanged)
    {
        Slider slider = Obj(name, parent).AddComponent<Slider>();
        slider.minValue = min;
        slider.maxValue = max;
        // The value is set before the listener is added, so building the slider calls no handler.
        slider.value = value;
        Label(slider.transform, "ValueText", label);
        // The new value is dropped; the handler takes no argument.
        slider.onValueChanged.AddListener(v => onChanged());
        return slider;
    }

    static Toggle Tgl(Transform parent, string name, ToggleGroup group, bool isOn)
    {
        Toggle toggle = Obj(name, parent).AddComponent<Toggle>();
        // isOn is set before the group is assigned.
        toggle.isOn = isOn;
        toggle.group = group;
        return toggle;
    }

    static Material Mat(string name, Color color)
    {
        // Every material uses the Standard shader; only its name and colour differ.
        Material material = new Material(Shader.Find("Standard"));
        material.name = name;
        material.color = color;
        return material;
    }

    static MeshRenderer Mesh(Transform parent, string name, params Material[] materials)
    {
        MeshRenderer renderer = Obj(name, parent).AddComponent<MeshRenderer>();
        // sharedMaterials keeps the order given, which sets each material's index.
        renderer.sharedMaterials = materials;
        return renderer;
    }

    static AudioClip Clip(string name, float seconds)
    {
        // A silent mono clip at 44100 Hz: 1.5 s gives 66150 samples, and the cast truncates any
        // fraction.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }
}
