/*
 * Opens the garage's customize panel with scripted clicks, slider and toggle settings, then checks
 * the car's materials, wheels, colliders, suspension and camera, and the values saved to
 * PlayerPrefs. Body paint, rim paint and rim customization must first be unlocked through a
 * confirmation dialog, paid from the coin balance the game is started with. The tuning panels open
 * with no unlock step. Most tests preview a change, cancel, and check that the car and PlayerPrefs
 * are as before; then they change again, save, and check the stored key and the car. Two tests
 * also reload the garage with a second car marked purchased, to check that closing a paint menu
 * keeps that car's loaded colours.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The garage's paint, rim and tuning panels, from TuningPanel/CustomizeButton.</summary>
public partial class GarageTests
{
    /// <summary>
    /// Path of the customize panel. The tuning tests add a sub-panel and its BgImage to this to
    /// reach sliders and their value labels.
    /// </summary>
    const string Panel = "CanvasGroup/Canvas/CustomizePanel/";
    /// <summary>
    /// The hatchback's rim set at load, the one whose wheels the tuning tests change. WheelFL,
    /// WheelFR, WheelRL or WheelRR is added to reach a single wheel.
    /// </summary>
    const string Wheels = "CarHolderManager/Cars/Hatchback/WheelGroup/Rim_Classic/";

    [Fact]
    public void BodyPaint_UnlockSwatchesGlossSaveAndCloseRestores()
    {
        // Path of the hatchback's body, whose material the paint checks read.
        const string Body = Cars + "Hatchback/Body";
        // Starting with 600 coins, the 500-coin unlock leaves 100, which the Coins assertion
        // checks.
        using (var play = new Play("Garage", "Coins=600"))
        {
            play.Run("click CustomizeButton", "click PaintButton", "click BodyPaintButton");
            Assert.Equal("Do you want to unlock Body Paint for 500 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            play.Run("click YesButton");
            Assert.Equal(100, PlayerPrefs.GetInt("Coins"));
            Assert.Equal(1, PlayerPrefs.GetInt("Hatchback_BodyPaintUnlocked"));
            Transform swatches = play.Find(C + "ScrollView/Viewport/Content");
            // Eight swatches are built and numbered from 1, so the eighth child's label reads 8.
            Assert.Equal(8, swatches.childCount);
            Assert.Equal("8", swatches.GetChild(7).Find("NumberImage/Text").GetComponent<Text>().text);

            // Swatch 3 and a gloss of 0.5 are previewed on the body before anything is saved. The
            // gloss label shows two decimals.
            play.Run("click ColorButton 3", "set GlossSlider 0.5");
            // Comparing the printed colour checks each channel to the three decimals shown.
            Assert.Equal("RGBA(1.000, 0.500, 0.000, 1.000)", Mat(play, Body).GetColor("_Color").ToString());
            Assert.Equal(0.5f, Mat(play, Body).GetFloat("_Glossiness"), 3);
            Assert.Equal("0.50", play.Text(C + "ScrollView/BgImage/GlossSlider/ValueText"));
            // Saving stores each channel and the gloss under keys prefixed with the car's name,
            // here G = 0.5 from the swatch, and hides the swatch list.
            play.Run("click SaveColorButton");
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("Hatchback_BodyColorG"), 3);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("Hatchback_BodyColorGloss"), 3);
            Assert.False(play.Active(C + "ScrollView"));

            // Picking swatch 5 and closing without saving must leave the colour that was saved,
            // not the preview.
            play.Run("click BodyPaintButton", "click ColorButton 5", "click CloseColorMenuButton");
            Assert.Equal("RGBA(1.000, 0.500, 0.000, 1.000)", Mat(play, Body).GetColor("_Color").ToString());

            // Closing the menu on an owned car loaded with its saved colour keeps that colour.
            PlayerPrefs.SetInt("Coupe_Purchased", 1);
            // The purchase flag is set before the reload so that the reloaded garage treats the
            // coupe as owned and NextCarButton can select it.
            play.Load("Garage");
            play.Run("click CustomizeButton", "click PaintButton", "click BodyPaintButton", "click NextCarButton", "click CloseColorMenuButton");
            Assert.Equal("RGBA(0.100, 0.200, 0.800, 1.000)", Mat(play, Cars + "Coupe/Body").GetColor("_Color").ToString());
            // The coupe's 0.92 gloss must also survive the close, along with its colour.
            Assert.Equal(0.92f, Mat(play, Cars + "Coupe/Body").GetFloat("_Glossiness"), 3);
        }
    }

    [Fact]
    public void RimPaint_UnlockPaintsEveryRimFromRimViewAndSaves()
    {
        // Starting with 300 coins, the 250-coin rim paint unlock leaves 50.
        using (var play = new Play("Garage", "Coins=300"))
        {
            play.Run("click CustomizeButton", "click PaintButton", "click RimPaintButton");
            Assert.Equal("Do you want to unlock Rim Paint for 250 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            play.Run("click YesButton");
            Assert.Equal(50, PlayerPrefs.GetInt("Coins"));
            // After the unlock, the garage camera is at the RimPosition marker.
            Near(play.Find("CameraPositions/RimPosition").position, play.Find("GarageCameraPivot/GarageCamera").position);

            play.Run("click ColorButton 5");
            // On every wheel of the rim set, only material 0 takes the swatch colour; material 1
            // stays white.
            foreach (string wheel in new[] { "WheelFL", "WheelFR", "WheelRL", "WheelRR" })
            {
                Assert.Equal("RGBA(0.100, 0.600, 0.200, 1.000)", Mat(play, Wheels + wheel + "/Rim", 0).GetColor("_Color").ToString());
                Assert.Equal(Color.white.ToString(), Mat(play, Wheels + wheel + "/Rim", 1).GetColor("_Color").ToString());
            }
            play.Run("click SaveColorButton");
            // Rim colours are saved under keys ending in _0, for the material that was painted.
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("Hatchback_RimColorR_0"), 3);
            Assert.Equal(0.6f, PlayerPrefs.GetFloat("Hatchback_RimColorG_0"), 3);

            // The same for the rims of an owned car loaded with its saved rim.
            PlayerPrefs.SetInt("Coupe_Purchased", 1);
            play.Load("Garage");
            string coupeRim = Cars + "Coupe/WheelGroup/Rim_Sport/WheelFL/Rim";
            // The coupe's rim colour is read just after the reload. It must be the same after the
            // menu is opened on that car and closed.
            string saved = Mat(play, coupeRim).GetColor("_Color").ToString();
            play.Run("click CustomizeButton", "click PaintButton", "click RimPaintButton", "click NextCarButton", "click CloseColorMenuButton");
            Assert.Equal(saved, Mat(play, coupeRim).GetColor("_Color").ToString());
            // The alpha check fails if the colour put back is fully transparent.
            Assert.NotEqual(0f, Mat(play, coupeRim).GetColor("_Color").a);
        }
    }

    [Fact]
    public void RimCustomization_UnlockStepsRimSetsWithArrowsSaveAndCancel()
    {
        const string Nav = C + "CustomizationNavigation/";
        using (var play = new Play("Garage", "Coins=600"))
        {
            // The name of the drive's wheels parent tells which rim set is currently on the car.
            var drive = play.Get<WheelDrive_HN>(Cars + "Hatchback");
            play.Run("click CustomizeButton", "click RimButton");
            Assert.Equal("Do you want to unlock Rim customization for 500 coins?", play.Text(C + "PurchaseConfirmationImage/Text"));
            play.Run("click YesButton");
            Assert.Equal(100, PlayerPrefs.GetInt("Coins"));
            // At the first rim set only the Next arrow is shown.
            Assert.False(play.Active(Nav + "PreviousItemButton"));
            Assert.True(play.Active(Nav + "NextItemButton"));

            // One Next step from the first set gives Rim_Sport. The test lets a frame pass after
            // each arrow click before reading the set.
            play.Run("click NextItemButton", "frames 1");
            Assert.Equal("Rim_Sport", drive.getWheelsParent().name);
            Assert.True(play.Active(Nav + "PreviousItemButton"));
            play.Run("click NextItemButton", "frames 1", "click NextItemButton", "frames 1");
            Assert.Equal("Rim_Racing", drive.getWheelsParent().name);
            // Two more steps reach Rim_Racing, where Next is hidden, so it is the last set.
            Assert.False(play.Active(Nav + "NextItemButton"));
            play.Run("click SaveRimButton");
            // Three steps from the first set give index 3, which is what SaveRimButton stores.
            Assert.Equal(3, PlayerPrefs.GetInt("Hatchback_RimIndex"));
            Assert.False(play.Active(C + "CustomizationNavigation"));

            // Stepping back and then cancelling restores the saved Rim_Racing and leaves the
            // stored index at 3.
            play.Run("click RimButton", "click PreviousItemButton", "frames 1", "click CancelRimButton", "frames 1");
            Assert.Equal("Rim_Racing", drive.getWheelsParent().name);
            Assert.Equal(3, PlayerPrefs.GetInt("Hatchback_RimIndex"));
        }
    }

    [Fact]
    public void RideHeightAndStiffness_OpenSavedChangeCarCancelAndSave()
    {
        const string Bg = Panel + "RideHeightPanel/BgImage/";
        using (var play = new Play("Garage"))
        {
            var suspension = play.Get<EasySuspension_HN>(Cars + "Hatchback");
            play.Run("click CustomizeButton", "click RideHeightButton");
            // The sliders open at the car's current values, 0.06 ride height and 0.7 stiffness,
            // which the cancel step must restore.
            Assert.Equal(0.06f, play.Get<Slider>(Bg + "FrontRideHeightSlider").value, 3);
            Assert.Equal(0.7f, play.Get<Slider>(Bg + "RideStiffnessSlider").value, 3);

            play.Run("set FrontRideHeightSlider 0.1", "set RideStiffnessSlider 1.2");
            // Front ride height moves the front wheel collider's centre, checked here on WheelFR.
            // Stiffness sets the suspension's dampingRatio.
            Assert.Equal(0.1f, play.Get<WheelCollider>(Wheels + "WheelFR").center.y, 3);
            // The label reads 0.90 for a slider value of 0.1, so it does not show the slider's own
            // value.
            Assert.Equal("0.90", play.Text(Bg + "FrontRideHeightSlider/ValueText"));
            Assert.Equal(1.2f, suspension.dampingRatio, 3);
            play.Run("click CancelButton");
            Assert.Equal(0.06f, play.Get<WheelCollider>(Wheels + "WheelFR").center.y, 3);
            Assert.Equal(0.7f, suspension.dampingRatio, 3);
            // The missing key shows that cancelling wrote nothing for ride height.
            Assert.False(PlayerPrefs.HasKey("Hatchback_FrontRideHeight"));

            play.Run("click RideHeightButton", "set FrontRideHeightSlider 0.1", "set RideStiffnessSlider 1.2", "click SaveButton");
            Assert.Equal(0.1f, PlayerPrefs.GetFloat("Hatchback_FrontRideHeight"), 3);
            Assert.Equal(1.2f, PlayerPrefs.GetFloat("Hatchback_DampingRatio"), 3);
            // Saving returns to the list of customize options.
            Assert.True(play.Active(Panel + "CustomizeOptions"));
        }
    }

    [Fact]
    public void TireWidthAndPosition_ZoomCameraChangeWheelsCancelAndSave()
    {
        using (var play = new Play("Garage"))
        {
            var camera = play.Get<Camera>("GarageCameraPivot/GarageCamera");
            play.Run("click CustomizeButton", "click TireWidthButton", "set FrontTireWidthSlider 1.2", "set FrontTirePositionSlider -0.9");
            // While the tire panel is open the camera is zoomed to a 20 degree field of view. Both
            // cancel and save give back 60.
            Assert.Equal(20f, camera.fieldOfView, 3);
            Assert.Equal(1.2f, play.Find(Wheels + "WheelFL").localScale.x, 3);
            // A single front position value places the two front wheels mirrored: -0.9 for the
            // left, 0.9 for the right.
            Assert.Equal(-0.9f, play.Find(Wheels + "WheelFL").localPosition.x, 3);
            Assert.Equal(0.9f, play.Find(Wheels + "WheelFR").localPosition.x, 3);
            play.Run("click CancelButton");
            Assert.Equal(60f, camera.fieldOfView, 3);
            Assert.Equal(1f, play.Find(Wheels + "WheelFL").localScale.x, 3);
            // Cancel restores a width of 1 and the left front wheel's x of -0.8.
            Assert.Equal(-0.8f, play.Find(Wheels + "WheelFL").localPosition.x, 3);

            play.Run("click TireWidthButton", "set RearTirePositionSlider -0.7", "click SaveButton");
            Assert.Equal(-0.7f, PlayerPrefs.GetFloat("Hatchback_RearTirePos"), 3);
            // Only the rear position is changed before saving. The saved -0.7 is both the stored
            // key and the rear-left wheel's x.
            Assert.Equal(-0.7f, play.Find(Wheels + "WheelRL").localPosition.x, 3);
            Assert.Equal(60f, camera.fieldOfView, 3);
        }
    }

    [Fact]
    public void WheelSize_ChangesWheelsCancelAndSave()
    {
        using (var play = new Play("Garage"))
        {
            play.Run("click CustomizeButton", "click WheelSizeButton", "set FrontWheelSizeSlider 1.2");
            // A front size of 1.2 shows in WheelFR's y scale. The rear size is checked later in
            // WheelRR's z scale.
            Assert.Equal(1.2f, play.Find(Wheels + "WheelFR").localScale.y, 3);
            play.Run("click CancelButton");
            Assert.Equal(1f, play.Find(Wheels + "WheelFR").localScale.y, 3);

            play.Run("click WheelSizeButton", "set RearWheelSizeSlider 1.1", "click SaveButton");
            Assert.Equal(1.1f, PlayerPrefs.GetFloat("Hatchback_RearWheelSize"), 3);
            Assert.Equal(1.1f, play.Find(Wheels + "WheelRR").localScale.z, 3);
        }
    }

    [Fact]
    public void DriveTypeAndSteering_OpenSavedAndApplyOnSave()
    {
        const string Bg = Panel + "DriveTypePanel/BgImage/";
        using (var play = new Play("Garage"))
        {
            var drive = play.Get<WheelDrive_HN>(Cars + "Hatchback");
            play.Run("click CustomizeButton", "click DriveTypeButton");
            // The panel opens showing front-wheel drive and a 30 degree steering limit.
            Assert.True(play.Get<Toggle>(Bg + "FWDToggle").isOn);
            Assert.False(play.Get<Toggle>(Bg + "AWDToggle").isOn);
            Assert.Equal(30f, play.Get<Slider>(Bg + "MaxSteeringAngleSlider").value, 3);

            play.Run("set AWDToggle true", "set MaxSteeringAngleSlider 40");
            // The steering label shows whole degrees, 40 with no decimals.
            Assert.Equal("40", play.Text(Bg + "MaxSteeringAngleSlider/ValueText"));
            play.Run("click CancelButton");
            // After cancel, the drive keeps front-wheel drive and 30 degrees even though AWD and
            // 40 were previewed.
            Assert.Equal(DriveType_HN.FrontWheelDrive, drive.driveType);
            Assert.Equal(30f, drive.maxAngle, 3);

            play.Run("click DriveTypeButton", "set RWDToggle true", "set MaxSteeringAngleSlider 40", "click SaveButton");
            Assert.Equal(DriveType_HN.RearWheelDrive, drive.driveType);
            Assert.Equal(40f, drive.maxAngle, 3);
            // Rear-wheel drive is stored as 0. The -1 default makes the check fail if no key was
            // written.
            Assert.Equal(0, PlayerPrefs.GetInt("Hatchback_DriveType", -1));
            Assert.Equal(40f, PlayerPrefs.GetFloat("Hatchback_MaxSteeringAngle"), 3);
        }
    }

    [Fact]
    public void GlassOpacity_PreviewCancelAndSave()
    {
        using (var play = new Play("Garage"))
        {
            play.Run("click CustomizeButton", "click GlassOpacityButton");
            // The glass opacity slider opens at 0.25, the current alpha of the glass material.
            Assert.Equal(0.25f, play.Get<Slider>(Panel + "GlassOpacityPanel/BgImage/GlassOpacitySlider").value, 3);
            play.Run("set GlassOpacitySlider 0.6");
            // Moving the slider changes the glass material's alpha at once, before any save.
            Assert.Equal(0.6f, Mat(play, Cars + "Hatchback/Glass").GetColor("_Color").a, 3);
            play.Run("click CancelButton");
            Assert.Equal(0.25f, Mat(play, Cars + "Hatchback/Glass").GetColor("_Color").a, 3);

            play.Run("click GlassOpacityButton", "set GlassOpacitySlider 0.8", "click SaveButton");
            Assert.Equal(0.8f, PlayerPrefs.GetFloat("Hatchback_GlassOpacity"), 3);
            // Saving keeps 0.8 in both the stored key and the glass material's alpha.
            Assert.Equal(0.8f, Mat(play, Cars + "Hatchback/Glass").GetColor("_Color").a, 3);
        }
    }
}
