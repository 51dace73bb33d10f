/*
 * Drives the garage scene through the host's commands and checks both what the canvas shows and
 * what ends up in PlayerPrefs. Each test opens a fresh Play seeded with the prefs it needs, clicks
 * buttons by name, then reads texts, active flags, transforms and saved keys. Paths start from a
 * root object's name, so C and Cars prefix the canvas and the car holder. Prices and costs are
 * linked across tests: the Coupe sells for 1500 and the Supercar for 20000, and upgrade costs grow
 * with the car's price and with the next level.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The garage, driven from the "Garage" scene with the host's commands. The coin shop has its own
/// tests (ShopTests.cs), and the customization panels are in GarageCustomizeTests.cs.
/// </summary>
public partial class GarageTests
{
    /// <summary>
    /// Prefix for the garage canvas. Play.Find matches the first segment against object names and
    /// looks up the rest beneath that object.
    /// </summary>
    const string C = "CanvasGroup/Canvas/";
    /// <summary>
    /// Prefix for the displayed cars, one child per car by name. Selecting a car switches these
    /// children on or off, so the active child tells which car is shown.
    /// </summary>
    const string Cars = "CarHolderManager/Cars/";

    /// <summary>
    /// Returns the material at the given index on the renderer at the path. Path lookup follows
    /// Play.Find, so a missing object fails the test there.
    /// </summary>
    static Material Mat(Play play, string path, int index = 0) { return play.Get<Renderer>(path).materials[index]; }

    /// <summary>
    /// Two positions match when they lie within 1e-3 units of each other, and the failure message
    /// names both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual); }

    [Fact]
    public void OpenGarage_ShowsSavedCoinsSelectedCarDetailsAndArrows()
    {
        // Saved state is 750 coins, the Coupe bought and index 1 selected, so the garage opens on
        // the Coupe rather than on car 0.
        using (var play = new Play("Garage", "Coins=750", "Coupe_Purchased=1", "SelectedCarIndex=1"))
        {
            Assert.Equal("750", play.Text(C + "TopPanelImage/CoinInfo/CoinText"));
            Assert.True(play.Active(Cars + "Coupe"));
            Assert.False(play.Active(Cars + "Hatchback"));
            Near(play.Find("SpawnPoint").position, play.Find(Cars + "Coupe").position);
            Assert.Equal("240 km/h", play.Text(C + "CarDetailsPanel/TopSpeedValueText"));
            Assert.Equal("5.6 s", play.Text(C + "CarDetailsPanel/AccelerationValueText"));
            Assert.Equal("320", play.Text(C + "CarDetailsPanel/HPValueText"));
            // Bar fills are checked by their local x scale, not by width, for the Coupe's 240
            // km/h, 5.6 s and 320 hp.
            Assert.Equal(120f, play.Find(C + "CarDetailsPanel/TopSpeedBar/FrameImage/FillImage").localScale.x, 3);
            Assert.Equal(88f, play.Find(C + "CarDetailsPanel/AccelerationBar/FrameImage/FillImage").localScale.x, 3);
            Assert.Equal(80f, play.Find(C + "CarDetailsPanel/HPBar/FrameImage/FillImage").localScale.x, 3);
            // An owned car shows no price button.
            Assert.False(play.Active(C + "CarDetailsPanel/BuyButton"));
            // Coupe is the last owned car: only the way back is offered.
            Assert.True(play.Active(C + "PreviousCarButton"));
            Assert.False(play.Active(C + "NextCarButton"));
        }
    }

    [Fact]
    public void BrowseOwnedCars_StepsOverUnownedCarsAndSavesTheIndex()
    {
        // The Hatchback is owned from the first run and the Supercar is bought, but the Coupe at
        // index 1 is not, so one Next click skips straight to index 2.
        using (var play = new Play("Garage", "Supercar_Purchased=1"))
        {
            play.Run("click NextCarButton");
            Assert.True(play.Active(Cars + "Supercar"));
            Assert.False(play.Active(Cars + "Coupe"));
            Assert.Equal("320 km/h", play.Text(C + "CarDetailsPanel/TopSpeedValueText"));
            // Reaching an owned car saves its index at once: 2 here, then 0 after the Previous
            // click below.
            Assert.Equal(2, PlayerPrefs.GetInt("SelectedCarIndex", -1));

            play.Run("click PreviousCarButton");
            Assert.True(play.Active(Cars + "Hatchback"));
            Assert.Equal(0, PlayerPrefs.GetInt("SelectedCarIndex", -1));
        }
    }

    [Fact]
    public void BrowseCarsForSale_ShowsPriceOrNothingToBuyMessage()
    {
        using (var play = new Play("Garage"))
        {
            // All Cars lists only cars not yet owned, so it opens on the Coupe with its 1500 price
            // and hides the tuning panel.
            play.Run("click AllCarsButton");
            Assert.True(play.Active(Cars + "Coupe"));
            Assert.True(play.Active(C + "CarDetailsPanel/BuyButton"));
            Assert.Equal("1500", play.Text(C + "CarDetailsPanel/BuyButton/Text"));
            Assert.False(play.Active(C + "TuningPanel"));
            play.Run("click NextCarButton");
            // The next car for sale is the Supercar at 20000.
            Assert.Equal("20000", play.Text(C + "CarDetailsPanel/BuyButton/Text"));
            // A car not owned is never remembered as the selected one.
            Assert.Equal(0, PlayerPrefs.GetInt("SelectedCarIndex", -1));

            // My Cars goes back to the owned Hatchback, hiding the price and showing the tuning
            // panel again.
            play.Run("click MyCarsButton");
            Assert.True(play.Active(Cars + "Hatchback"));
            Assert.False(play.Active(C + "CarDetailsPanel/BuyButton"));
            Assert.True(play.Active(C + "TuningPanel"));
        }
        // With every other car owned, All Cars has nothing to list. A message appears and the
        // display stays on the Hatchback.
        using (var play = new Play("Garage", "Coupe_Purchased=1", "Supercar_Purchased=1"))
        {
            play.Run("click AllCarsButton");
            Assert.Equal("There is no car to purchase. New cars will be added with the next updates.", play.Text(C + "MessageBoxImage/Text"));
            Assert.True(play.Active(Cars + "Hatchback"));
        }
    }

    [Fact]
    public void BuyCar_SpendsCoinsSavesPurchaseAndShowsItOwned()
    {
        using (var play = new Play("Garage", "Coins=2000"))
        {
            // 2000 coins cover the Coupe's 1500. The Buy click only asks; nothing is spent until
            // Yes.
            play.Run("click AllCarsButton", "click BuyButton");
            Assert.Equal("Do you want to buy this car for 1500 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            play.Run("click YesButton");
            // After Yes, 2000 - 1500 = 500 coins are left, the purchase flag is set and the bought
            // car is selected as index 1. It is then shown as owned, with tuning back.
            Assert.Equal(500, PlayerPrefs.GetInt("Coins"));
            Assert.Equal("500", play.Text(C + "TopPanelImage/CoinInfo/CoinText"));
            Assert.Equal(1, PlayerPrefs.GetInt("Coupe_Purchased"));
            Assert.Equal(1, PlayerPrefs.GetInt("SelectedCarIndex"));
            Assert.False(play.Active(C + "PurchaseConfirmationImage"));
            Assert.True(play.Active(Cars + "Coupe"));
            Assert.False(play.Active(C + "CarDetailsPanel/BuyButton"));
            Assert.True(play.Active(C + "TuningPanel"));
        }
    }

    [Fact]
    public void Upgrades_ConfirmSpendRaiseLevelAndRefreshPanel()
    {
        using (var play = new Play("Garage", "Coins=5000"))
        {
            // The Hatchback's engine at level 0 costs 500, so Yes leaves 5000 - 500 = 4500, and
            // level 1 shows the next cost as 1000.
            play.Run("click UpgradeButton", "click EngineUpgradeButton");
            Assert.Equal("Do you want to upgrade Engine for 500 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            play.Run("click YesButton");
            Assert.Equal(1, PlayerPrefs.GetInt("Hatchback_EngineUpgradeLevel"));
            Assert.Equal(4500, PlayerPrefs.GetInt("Coins"));
            Assert.Equal("Level 1", play.Text(C + "UpgradePanel/BgImage/EngineLevelText"));
            Assert.Equal("1000", play.Text(C + "UpgradePanel/BgImage/EngineCostText"));
            Assert.False(play.Active(C + "PurchaseConfirmationImage"));

            play.Run("click BrakeUpgradeButton");
            Assert.Equal("Do you want to upgrade Brakes for 250 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            // No closes the dialog without spending. After the Torque and Top Speed clicks, no
            // confirmation is left open and the coins are still 4500.
            play.Run("click NoButton", "click TorqueUpgradeButton", "click TopSpeedUpgradeButton");
            Assert.False(play.Active(C + "PurchaseConfirmationImage"));
            Assert.Equal(4500, PlayerPrefs.GetInt("Coins"));
        }
    }

    // The engine button checks the engine's own level, and a saved top speed level is kept.
    [Fact]
    public void EngineUpgrade_StopsAtLevel3WithCompletedMessage()
    {
        using (var play = new Play("Garage", "Coins=5000", "Hatchback_EngineUpgradeLevel=2", "Hatchback_TopSpeedUpgradeLevel=3"))
        {
            // Engine level 2 goes to 3 for 5000 - 3500 = 1500 coins. The next click meets the cap
            // of 3 and shows the completed message instead of a dialog.
            play.Run("click UpgradeButton", "click EngineUpgradeButton", "click YesButton");
            Assert.Equal("Level 3", play.Text(C + "UpgradePanel/BgImage/EngineLevelText"));
            play.Run("click EngineUpgradeButton");
            Assert.True(play.Active(C + "MessageBoxImage"));
            Assert.Equal("Engine upgrade completed.", play.Text(C + "MessageBoxImage/Text"));
            Assert.False(play.Active(C + "PurchaseConfirmationImage"));
            Assert.Equal(3, PlayerPrefs.GetInt("Hatchback_EngineUpgradeLevel"));
            Assert.Equal(3500, PlayerPrefs.GetInt("Coins"));

            // Top speed was saved at level 3, so its button goes straight to its own completed
            // message.
            play.Run("click OkButton", "click TopSpeedUpgradeButton");
            Assert.Equal("Top Speed upgrade completed.", play.Text(C + "MessageBoxImage/Text"));
        }
    }

    // The default tire positions are saved under the car's carName.
    [Fact]
    public void DefaultTirePositions_AreSavedUnderCarNameAndReadBackOnNextLoad()
    {
        // The scene is loaded by a bare command rather than by Play's constructor. Play.Load would
        // run a frame before the renaming below, and that frame is the one that stores the
        // defaults.
        using (var play = new Play())
        {
            play.Run("load Garage");
            // The host names a car's objects as its carName; a scene may name them otherwise.
            play.Find(Cars + "Hatchback").name = "CityHatch";
            play.Find("CarSetupManager/Cars/Hatchback").name = "CityHatch";
            play.Run("frames 1");
            // -0.8 is stored for both axles under the Hatchback key. The default of -99 makes a
            // missing key fail the check.
            Assert.Equal(-0.8f, PlayerPrefs.GetFloat("Hatchback_FrontTirePos", -99f), 3);
            Assert.Equal(-0.8f, PlayerPrefs.GetFloat("Hatchback_RearTirePos", -99f), 3);
            Assert.False(PlayerPrefs.HasKey("CityHatch_FrontTirePos"));

            // A fresh load reads the saved value back into the front tire position slider.
            play.Load("Garage");
            play.Run("click CustomizeButton", "click TireWidthButton");
            Assert.Equal(-0.8f, play.Get<Slider>(C + "CustomizePanel/TireWidthPanel/BgImage/FrontTirePositionSlider").value, 3);
        }
    }

    [Fact]
    public void Settings_OpenWithSavedValuesSaveHandsThemOnCloseDropsEdits()
    {
        const string Bg = C + "SettingsPanel/MainMenu/BgImage/";
        // ControlType 1 turns on the button toggle, and DriveMode 6.0 shows on the scrollbar as 6
        // / 10 = 0.6.
        using (var play = new Play("Garage", "ControlType=1", "ControlSensitivity=1.5", "DriveMode=6.0"))
        {
            play.Run("click SettingsButton");
            Assert.True(play.Get<Toggle>(Bg + "ButtonControlToggle").isOn);
            Assert.Equal("1.50", play.Text(Bg + "ControlSensitivitySlider/ValueText"));
            Assert.Equal(0.6f, play.Get<Scrollbar>(Bg + "DriveModeScrollbar").value, 3);

            // Three Race clicks drive the scrollbar to its top value of 1, which Save stores as
            // DriveMode 10. Choosing tilt saves ControlType 0.
            play.Run("click RaceButton", "click RaceButton", "click RaceButton");
            Assert.Equal(1f, play.Get<Scrollbar>(Bg + "DriveModeScrollbar").value, 3);
            play.Run("set TiltControlToggle true", "set ControlSensitivitySlider 0.5", "click SaveSettingsButton");
            Assert.Equal(0, PlayerPrefs.GetInt("ControlType", -1));
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("ControlSensitivity"), 3);
            Assert.Equal(10f, PlayerPrefs.GetFloat("DriveMode"), 3);
            Assert.False(play.Active(C + "SettingsPanel"));
            // Tilt steering at the new sensitivity.
            Input.acceleration = new Vector3(0.8f, 0f, 0f);
            play.Run("frames 1");
            // Steering is the tilt's x times the sensitivity: 0.8 × 0.5 = 0.4.
            Assert.Equal(0.4f, MobileInput.ins.steeringInputMobile, 3);

            // Drift followed by Close drops the edit. DriveMode stays 10, and reopening the panel
            // shows 1 again.
            play.Run("click SettingsButton", "click DriftButton", "click CloseSettingsButton", "click SettingsButton");
            Assert.Equal(10f, PlayerPrefs.GetFloat("DriveMode"), 3);
            Assert.Equal(1f, play.Get<Scrollbar>(Bg + "DriveModeScrollbar").value, 3);
        }
    }

    [Fact]
    public void MessageBoxAndConfirmationDialog_ShowTextAndClose()
    {
        // Brakes are saved at level 3, so the Brake button goes straight to the completed message
        // box.
        using (var play = new Play("Garage", "Hatchback_BrakeUpgradeLevel=3"))
        {
            play.Run("click UpgradeButton", "click BrakeUpgradeButton");
            Assert.Equal("Brake upgrade completed.", play.Text(C + "MessageBoxImage/Text"));
            play.Run("click OkButton");
            Assert.False(play.Active(C + "MessageBoxImage"));

            // Opens the dialog with its text and the names of the yes and no actions. The log
            // check below finds those names when the actions run.
            play.Run("send GarageManager showConfirmationDialog \"Sure?\" yes no");
            Assert.Equal("Sure?", play.Text(C + "ConfirmationDialog/Text"));
            play.Run("click ConfirmationDialog/YesButton", "send GarageManager closeConfirmationDialog");
            Assert.False(play.Active(C + "ConfirmationDialog"));
            // Closing drops the answered dialog's actions: only the new ones run.
            play.Run("send GarageManager showConfirmationDialog \"Again?\" yes2 no2", "click ConfirmationDialog/NoButton");
            // Of the four actions, only yes from the first dialog and no2 from the second appear
            // in the log.
            Assert.Equal(new[] { "yes", "no2" }, play.Log.FindAll(l => l.StartsWith("yes") || l.StartsWith("no")));
        }
    }

    [Fact]
    public void SoundEffects_OnOffSavedAndOnlyPlayedWhenOn()
    {
        using (var play = new Play("Garage"))
        {
            // Sound Off saves 0, and the reload that follows shows the choice is read back from
            // prefs.
            play.Run("click SoundOffButton");
            Assert.Equal(0, PlayerPrefs.GetInt("SoundEffects", -1));
            play.Load("Garage");
            // The sound source's one-shot list, which keeps filling as clips play.
            var shots = play.Get<AudioSource>("SoundManager").oneShots;
            play.Run("click UpgradeButton", "click EngineUpgradeButton", "click NoButton", "send GarageManager addCoins 100 true");
            // Nothing plays while sound is off, not even the prize sound that addCoins is asked
            // for by its true flag.
            Assert.Empty(shots);

            play.Run("click SoundOnButton");
            Assert.Equal(1, PlayerPrefs.GetInt("SoundEffects", -1));
            play.Run("click EngineUpgradeButton", "click NoButton", "send GarageManager addCoins 100 true");
            // With sound on, the one-shot list holds exactly one ButtonClick followed by the
            // CountPrize from addCoins.
            Assert.Equal(new[] { "ButtonClick", "CountPrize" }, shots.ConvertAll(s => s.name));
        }
    }

    [Fact]
    public void GarageCamera_RotateButtonTogglesTurningAndRimViewReturnsToDefault()
    {
        using (var play = new Play("Garage", "Hatchback_RimCustomizationUnlocked=1"))
        {
            Transform pivot = play.Find("GarageCameraPivot");
            Transform camera = play.Find("GarageCameraPivot/GarageCamera");
            // The first click stops the pivot turning: its y angle holds over 10 frames.
            play.Run("click CameraRotateButton");
            float y = pivot.eulerAngles.y;
            play.Run("frames 10");
            Assert.Equal(y, pivot.eulerAngles.y, 3);
            // A second click starts it again, turning 3° over 10 frames.
            play.Run("click CameraRotateButton", "frames 10");
            Assert.Equal(y + 3f, pivot.eulerAngles.y, 2);

            // With rims unlocked, Rim moves the camera to the rim view, and Cancel brings it back
            // to the default spot.
            play.Run("click CustomizeButton", "click RimButton");
            Near(play.Find("CameraPositions/RimPosition").position, camera.position);
            play.Run("click CancelRimButton");
            Near(play.Find("CameraPositions/DefaultPosition").position, camera.position);
        }
    }

    [Fact]
    public void LeaveGarage_TestTrackTrackMenuAndUnknownGameScreen()
    {
        using (var play = new Play("Garage"))
        {
            // GameScreen cannot be loaded, which shows only as a log line. Track Menu then loads
            // normally.
            play.Run("click GameScreenButton", "frames 1");
            Assert.Contains(play.Log, l => l.Contains("Scene 'GameScreen' couldn't be loaded"));
            Assert.Contains("loaded TrackMenu", play.Run("click TrackMenuButton", "frames 1"));

            play.Load("Garage");
            // Test Track shows the loading image first and loads Level1 on the next frame.
            play.Run("click TestTrackButton");
            Assert.True(play.Active(C + "LoadingImage"));
            Assert.Contains("loaded Level1", play.Run("frames 1"));
        }
    }

    [Fact]
    public void ShortOfCoins_CarUpgradeAndUnlockOpenTheCoinShopAndSpendNothing()
    {
        using (var play = new Play("Garage", "Coins=100"))
        {
            // 100 coins buy nothing here. Yes opens the coin shop over a confirmation that stays
            // open, and no pref changes.
            play.Run("click AllCarsButton", "click BuyButton", "click YesButton");
            Assert.True(play.Active("CanvasGroup/Canvas_IAP"));
            Assert.True(play.Active(C + "PurchaseConfirmationImage"));
            Assert.Equal(0, PlayerPrefs.GetInt("Coupe_Purchased"));

            play.Run("click CloseShopButton", "click NoButton", "click MyCarsButton", "click UpgradeButton", "click BrakeUpgradeButton", "click YesButton");
            Assert.True(play.Active("CanvasGroup/Canvas_IAP"));
            Assert.Equal(0, PlayerPrefs.GetInt("Hatchback_BrakeUpgradeLevel"));

            // A paint unlock behaves the same way: the shop opens and the paint flag stays 0.
            play.Run("click CloseShopButton", "click NoButton", "click UpgradePanel/CloseButton", "click CustomizeButton", "click PaintButton", "click BodyPaintButton", "click YesButton");
            Assert.True(play.Active("CanvasGroup/Canvas_IAP"));
            Assert.Equal(0, PlayerPrefs.GetInt("Hatchback_BodyPaintUnlocked"));

            // Asking spendCoins for 101 of 100 coins leaves both the saved and the shown coins
            // unchanged.
            play.Run("send GarageManager spendCoins 101");
            Assert.Equal(100, PlayerPrefs.GetInt("Coins"));
            Assert.Equal("100", play.Text(C + "TopPanelImage/CoinInfo/CoinText"));
        }
    }

    [Fact]
    public void UpgradeCost_IsBasePlusTenthOfPriceTimesNextLevel_AndEachUpgradeStopsAt3()
    {
        // The Coupe's costs fit (base + 1500/10) × next level. Engine from level 1 is (500 + 150)
        // × 2 = 1300, acceleration from level 2 is (250 + 150) × 3 = 1200, and brakes from level 0
        // are (250 + 150) × 1 = 400.
        using (var play = new Play("Garage", "Coins=5000", "Coupe_Purchased=1", "SelectedCarIndex=1", "Coupe_EngineUpgradeLevel=1", "Coupe_AccelerationUpgradeLevel=2"))
        {
            play.Run("click UpgradeButton");
            Assert.Equal("1300", play.Text(C + "UpgradePanel/BgImage/EngineCostText"));
            Assert.Equal("1200", play.Text(C + "UpgradePanel/BgImage/AccelerationCostText"));
            Assert.Equal("400", play.Text(C + "UpgradePanel/BgImage/BrakeCostText"));

            play.Run("click AccelerationUpgradeButton");
            Assert.Equal("Do you want to upgrade Acceleration for 1200 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            // Paying 1200 takes the coins from 5000 to 3800 and acceleration to level 3. The next
            // click meets the cap and shows only the message.
            play.Run("click YesButton", "click AccelerationUpgradeButton");
            Assert.Equal(3800, PlayerPrefs.GetInt("Coins"));
            Assert.Equal(3, PlayerPrefs.GetInt("Coupe_AccelerationUpgradeLevel"));
            Assert.Equal("Acceleration upgrade completed.", play.Text(C + "MessageBoxImage/Text"));
            Assert.False(play.Active(C + "PurchaseConfirmationImage"));
        }
    }

    [Fact]
    public void CarArrows_HideAtEitherEndOfOwnedAndPurchasableCars()
    {
        using (var play = new Play("Garage"))
        {
            // First run: car 0 is owned and alone, so no arrow.
            Assert.Equal(1, PlayerPrefs.GetInt("Hatchback_Purchased"));
            Assert.False(play.Active(C + "NextCarButton"));
            Assert.False(play.Active(C + "PreviousCarButton"));

            // The cars for sale are the Coupe, then the Supercar. Only Next shows on the Coupe,
            // and only Previous on the Supercar.
            play.Run("click AllCarsButton");
            Assert.True(play.Active(C + "NextCarButton"));
            Assert.False(play.Active(C + "PreviousCarButton"));
            play.Run("click NextCarButton");
            Assert.False(play.Active(C + "NextCarButton"));
            Assert.True(play.Active(C + "PreviousCarButton"));
            play.Run("click PreviousCarButton");
            Assert.True(play.Active(Cars + "Coupe"));
            Assert.True(play.Active(C + "NextCarButton"));
        }
        // All three cars are owned and index 0 is selected, so Next moves to the Coupe in the
        // middle.
        using (var play = new Play("Garage", "Coupe_Purchased=1", "Supercar_Purchased=1"))
        {
            // Three owned cars: both arrows in the middle.
            play.Run("click NextCarButton");
            Assert.True(play.Active(C + "NextCarButton"));
            Assert.True(play.Active(C + "PreviousCarButton"));
        }
    }
}
