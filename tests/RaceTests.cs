/*
 * Drives Level1, the race, through the host's commands. speed sets the car's speed, press, release
 * and axis give input, enter and hit fire trigger and collision events, and frames advances time.
 * Spawns are random, so tests seed Random and use driveUntil to wait for a named clone. They then
 * read wheel colliders, dial texts, tile positions, saved coins and the game state; crash ends a
 * run by hitting the first obstacle that appears.
 */
using System.Linq;
using Battlehub.HorizonBending;
using UnityEngine;
using UnityEngine.Monetization;
using Xunit;

/// <summary>The race, driven in "Level1" with the host's commands.</summary>
public class RaceTests
{
    const string Car = "CarHolderManager/Cars/";
    const string Wheels = Car + "Hatchback/WheelGroup/Rim_Classic/Wheel";

    /// <summary>
    /// Counts only active objects with exactly that name, so an object that is switched off is not
    /// counted.
    /// </summary>
    static int count(string name)
    {
        return Engine.Objects.Count(go => go.name == name && go.activeInHierarchy);
    }

    /// <summary>
    /// Red, green and blue of the front-left rim's first shared material under the given wheel
    /// group path.
    /// </summary>
    static Color rimColor(Play play, string wheels)
    {
        return play.Get<Renderer>(wheels + "/WheelFL/Rim").sharedMaterials[0].GetColor("_Color");
    }

    /// <summary>Runs frames until an object of that name is there (the spawns are random).</summary>
    static void driveUntil(Play play, string name)
    {
        // Waits at most 300 × 10 = 3000 frames and stops early once one such object is active.
        for (int i = 0; i < 300 && count(name) == 0; i++) play.Run("frames 10");
        Assert.True(count(name) > 0, "no " + name);
    }

    static void crash(Play play)
    {
        // 100 km/h is well above the 10 km/h at which hits do nothing, so the hit below counts as
        // a crash.
        play.Run("speed 100");
        driveUntil(play, "Obstacle(Clone)");
        play.Run("hit Obstacle", "frames 1");
    }

    [Fact]
    public void TestTrackStartsTheRaceWithTheSelectedCar()
    {
        using (var play = new Play("Garage", "SelectedCarIndex=1", "Coupe_Purchased=1"))
        {
            // Test Track from the garage with the Coupe selected loads Level1 and hides the garage
            // controls. The Coupe replaces the Hatchback at the spawn point.
            Assert.Contains("loaded Level1", play.Run("click TestTrackButton", "frames 3"));
            Assert.False(play.Active("Canvas/TuningPanel"));
            Assert.False(play.Active("TopPanelImage/MyCarsButton"));
            Assert.False(play.Active("TopPanelImage/AllCarsButton"));
            Assert.False(play.Active("Canvas/NextCarButton"));
            Assert.Equal(CarGameManager.GameState.Running, CarGameManager.ins.gameState);
            Assert.False(play.Active(Car + "Hatchback"));
            var coupe = play.Find(Car + "Coupe");
            Assert.Equal(play.Find("SpawnPoint").position, coupe.position);
            var drive = coupe.GetComponent<WheelDrive_HN>();
            play.Run("frames 50");
            // The engine starts between 50 and 65 frames in, then loops the EngineOn clip.
            Assert.False(drive.engineRunning);
            play.Run("frames 15");
            Assert.True(drive.engineRunning);
            var engineSound = play.Get<AudioSource>(Car + "Coupe/Engine Sound On AudioSource");
            Assert.Equal("EngineOn", engineSound.clip.name);
            Assert.True(engineSound.loop);
        }
    }

    [Fact]
    public void ControlsGiveTorqueSteeringGearsDialsBrakesAndReverse()
    {
        using (var play = new Play("Level1", "ControlType=1", "Hatchback_EngineUpgradeLevel=2"))
        {
            // ControlType 1 gives button input, and engine level 2 raises the Hatchback's top
            // speed.
            var drive = play.Get<WheelDrive_HN>(Car + "Hatchback");
            play.Run("speed 100", "press GasButton", "press LeftButton", "frames 25");
            Assert.True(play.Active(Car + "Hatchback/ExhaustSmoke/RightFlame"));
            play.Run("frames 60");
            WheelCollider front = play.Get<WheelCollider>(Wheels + "FL"), rear = play.Get<WheelCollider>(Wheels + "RL");
            Assert.True(front.motorTorque > 0);
            // The rear wheels get a tenth of the front torque.
            Assert.Equal(front.motorTorque * 0.1f, rear.motorTorque, 3);
            // -30 is full left lock on the front wheels; the rear wheels don't steer.
            Assert.Equal(-30f, front.steerAngle);
            Assert.Equal(0f, rear.steerAngle);
            Assert.Equal(3, drive.currentGear);
            Assert.Equal("100", play.Text("SpeedDialImage/Text"));
            // Engine level 2 raises the top speed to 216: 100 km/h is 100/216 of the way from 120 to -120 degrees.
            Assert.Equal(120f - 240f * 100f / 216f, play.Find(Car + "Hatchback/DashBoard/SpeedNeedle").localEulerAngles.z, 1);
            Assert.NotEqual(120f, play.Find(Car + "Hatchback/DashBoard/RpmNeedle").localEulerAngles.z, 1);
            // In top gear only the top speed cuts the torque.
            play.Run("speed 210", "frames 90");
            Assert.Equal(6, drive.currentGear);
            Assert.True(front.motorTorque > 0);
            // 220 is over the 216 top speed, so the torque drops to 0.
            play.Run("speed 220", "frames 1");
            Assert.Equal(0f, front.motorTorque);
            play.Run("release GasButton", "release LeftButton", "speed 100", "press BrakeButton", "frames 10");
            Assert.True(front.brakeTorque > 0);
            // Braking lights the brake lights at half emission, compared after linear-to-gamma
            // conversion.
            Assert.Equal(Mathf.LinearToGammaSpace(0.5f), play.Get<Renderer>(Car + "Hatchback/BrakeLights").sharedMaterials[0].GetColor("_EmissionColor").r, 3);
            // Moving at -10 with the stick held back selects gear -1 and turns on the reverse
            // lights.
            play.Run("release BrakeButton", "speed -10", "axis Vertical -1", "frames 30");
            Assert.Equal(-1, drive.currentGear);
            Assert.True(play.Active(Car + "Hatchback/ReverseLights"));
        }
    }

    [Fact]
    public void TractionControlEasesSteeringTowardTheWayTheCarMovesWhileAWheelSlips()
    {
        using (var play = new Play("Level1", "ControlType=1"))
        {
            WheelCollider front = play.Get<WheelCollider>(Wheels + "FL");
            play.Run("speed 100", "press LeftButton", "frames 2");
            Assert.Equal(-30f, front.steerAngle);
            // Full left lock comes first. A slipping ground hit on that wheel then pulls the angle
            // off -30, but not all the way to 0.
            front.SetGroundHit(true, 0.2f, 0.1f);
            play.Run("frames 2");
            Assert.InRange(front.steerAngle, -29f, -1f);
        }
    }

    [Fact]
    public void ThirdAcceptedTileZoneEntryMovesTheFirstTileAhead()
    {
        using (var play = new Play("Level1"))
        {
            // Entries 70 frames apart are each accepted, and two accepted entries leave Tile1 in
            // place.
            play.Run("frames 70", "enter TileZone", "frames 70", "enter TileZone");
            Assert.Equal(0f, play.Find("Tile1").position.z);
            play.Run("frames 70", "enter TileZone");
            // The third accepted entry moves Tile1 from 0 to 1920, four times Tile2's 480, while
            // Tile2 stays put.
            Assert.Equal(1920f, play.Find("Tile1").position.z);
            Assert.Equal(480f, play.Find("Tile2").position.z);
        }
    }

    [Fact]
    public void CoinsPayAndBoostAndZombiesPayOnceThenGo()
    {
        using (var play = new Play("Level1"))
        {
            // A fixed seed makes the spawn sequence repeatable.
            Random.InitState(1);
            play.Run("speed 100");
            driveUntil(play, "Coin(Clone)");
            Transform car = play.Find(Car + "Hatchback"), coin = play.Find("Coin(Clone)");
            // Coins appear 145 to 150 units ahead of the car, and a few more follow within 12
            // frames.
            Assert.InRange(coin.position.z - car.position.z, 145f, 150f);
            play.Run("frames 12");
            Assert.InRange(count("Coin(Clone)"), 2, 4);
            play.Run("enter Coin", "frames 1");
            // Collecting a coin pays 10, raises the speed from 100 to 110 and shows one star
            // burst.
            Assert.Equal("10", play.Text("CoinInfo/CoinText"));
            Assert.Equal("110", play.Text("SpeedDialImage/Text"));
            Assert.Equal(1, count("StarBurst(Clone)"));
        }
        using (var play = new Play("Level1"))
        {
            Random.InitState(5);
            play.Run("speed 100");
            driveUntil(play, "Zombie(Clone)");
            play.Run("speed 50");
            var zombie = play.Find("Zombie(Clone)");
            // Two hits in a row pay 50 only once and kill the zombie.
            play.Run("hit Zombie", "frames 1", "hit Zombie", "frames 1");
            Assert.Equal("50", play.Text("CoinInfo/CoinText"));
            Assert.True(zombie.GetComponent<ZombieController>().bDead);
            // The dead zombie is destroyed between 880 and 900 frames later, and the null
            // comparison turns true once it is gone.
            play.Run("frames 880");
            Assert.True(zombie != null);
            play.Run("frames 20");
            Assert.True(zombie == null);
        }
    }

    [Fact]
    public void ObstacleCrashFailsTheLevelAndSavesTheCoins()
    {
        using (var play = new Play("Level1", "Coins=600"))
        {
            Random.InitState(1);
            play.Run("speed 100");
            driveUntil(play, "Coin(Clone)");
            play.Run("enter Coin", "speed 100");
            driveUntil(play, "Obstacle(Clone)");
            Transform car = play.Find(Car + "Hatchback"), obstacle = play.Find("Obstacle(Clone)");
            Assert.InRange(obstacle.position.z - car.position.z, 145f, 150f);
            play.Run("hit Obstacle", "frames 1");
            Assert.Equal(CarGameManager.GameState.LevelFailed, CarGameManager.ins.gameState);
            Assert.Equal("Crashed", play.Text("LevelEndWindow/Image/Text"));
            // The 600 saved coins plus 10 from the coin give 610. The total is saved at once, and
            // the Rate button shows because it is above 500.
            Assert.Equal("Coins Earned: 10", play.Text("LevelEndWindow/Image/CoinsEarnedText"));
            Assert.Equal("Total Coins: 610", play.Text("LevelEndWindow/Image/TotalCoinsText"));
            Assert.True(play.Active("LevelEndWindow/Image/RateButton"));
            Assert.Equal(610, PlayerPrefs.GetInt("Coins"));
            // Driving on at 1500 leaves the obstacle behind, and it is destroyed within 90 frames.
            play.Run("speed 1500", "frames 90");
            Assert.True(obstacle == null);
        }
    }

    [Fact]
    public void EndWindowRestartsGoesBackAndRatesOnStorePlatforms()
    {
        using (var play = new Play("Level1", "Coins=600"))
        {
            crash(play);
            // Of the three clicks, only those under Android and iPhone log an OpenURL; the first
            // click, made before any platform is set, logs none. The last command only sets a
            // platform for the rest of the test.
            play.Run("click RateButton", "platform Android", "click RateButton", "platform IPhonePlayer", "click RateButton", "platform LinuxPlayer");
            Assert.Equal(new[] { "OpenURL: market://details?id=com.example.carracing", "OpenURL: itms-apps://itunes.apple.com/app/idxxxxxx" },
                play.Log.Where(l => l.StartsWith("OpenURL")));
            // Restart reloads Level1 with the end window gone and the race running again.
            Assert.Contains("loaded Level1", play.Run("click RestartButton", "frames 2"));
            Assert.False(play.Active("Canvas/LevelEndWindow"));
            Assert.Equal(CarGameManager.GameState.Running, CarGameManager.ins.gameState);
            crash(play);
            // Back shows the loading image, then the garage loads and shows the 600 saved coins.
            play.Run("click BackButton");
            Assert.True(play.Active("Canvas/LoadingImage"));
            Assert.Contains("loaded Garage", play.Run("frames 2"));
            Assert.Equal("600", play.Text("CoinInfo/CoinText"));
        }
    }

    [Fact]
    public void AICarIsACopyBesideTheSpawnPointDrivenByAICar()
    {
        using (var play = new Play("Level1"))
        {
            // createAICar 1 clones the Coupe as an AI car, and 70 frames give its engine time to
            // start.
            play.Run("send CarHolderManager createAICar 1", "frames 70");
            var ai = play.Find(Car + "Coupe(Clone)");
            Assert.Equal("AICar", ai.tag);
            // The copy sits 5 units left of the spawn point.
            Assert.Equal(-5f, ai.position.x - play.Find("SpawnPoint").position.x);
            Assert.InRange(ai.position.z, -1f, 1f);
            Assert.NotNull(play.Get<SetupCar>("CarSetupManager/Cars/Coupe(Clone)"));
            var drive = ai.GetComponent<WheelDrive_HN>();
            Assert.True(drive.isAI && drive.engineRunning);
            Assert.Equal(new[] { "Rim_Sport" }, ai.Find("WheelGroup").Cast<Transform>().Select(t => t.name));
            string wheels = Car + "Coupe(Clone)/WheelGroup/Rim_Sport/Wheel";
            Assert.True(play.Get<WheelCollider>(wheels + "RL").motorTorque > 0);
            // Only the AI copy gets torque; the player's Hatchback gets none.
            Assert.Equal(0f, play.Get<WheelCollider>(Wheels + "RL").motorTorque);
            Assert.Equal(0f, play.Get<WheelCollider>(wheels + "RL").brakeTorque);
            // No physics engine moves it: pushed 2 m right of its lane, it steers left toward it.
            ai.position += new Vector3(2f, 0f, 0f);
            play.Run("frames 1");
            // Expected angle: 30 × -2 / √104 ≈ -5.88°.
            Assert.Equal(30f * -2f / Mathf.Sqrt(104f), play.Get<WheelCollider>(wheels + "FL").steerAngle, 2);
        }
    }

    /// <summary>Each AI copy is fitted and painted itself, whatever the order of spawns.</summary>
    [Fact]
    public void AICarsSpawnedInAnyOrderGetTheirOwnWheelsAndRimColour()
    {
        using (var play = new Play("Level1", "Hatchback_RimIndex=0", "Hatchback_RimColorR_0=0.3", "Coupe_RimIndex=1", "Coupe_RimColorR_1=0.25"))
        {
            // The Coupe's rim 1 is Rim_Sport with red 0.25, and the Hatchback's rim 0 is
            // Rim_Classic with red 0.3. The player's own Hatchback keeps SpareWheels beside its
            // rim.
            play.Run("send CarHolderManager createAICar 1", "send CarHolderManager createAICar 0", "frames 1");
            Assert.Equal(new[] { "Rim_Sport" }, play.Find(Car + "Coupe(Clone)/WheelGroup").Cast<Transform>().Select(t => t.name));
            Assert.Equal(new[] { "Rim_Classic" }, play.Find(Car + "Hatchback(Clone)/WheelGroup").Cast<Transform>().Select(t => t.name));
            Assert.Equal(0.25f, rimColor(play, Car + "Coupe(Clone)/WheelGroup/Rim_Sport").r, 3);
            Assert.Equal(0.3f, rimColor(play, Car + "Hatchback(Clone)/WheelGroup/Rim_Classic").r, 3);
            Assert.Equal(new[] { "SpareWheels", "Rim_Classic" }, play.Find(Car + "Hatchback/WheelGroup").Cast<Transform>().Select(t => t.name));
            Assert.Equal(0.3f, rimColor(play, Car + "Hatchback/WheelGroup/Rim_Classic").r, 3);
        }
    }

    /// <summary>The curvature eases step by step until it reaches the new value.</summary>
    [Fact]
    public void HorizonCurvatureEasesToItsNewValue()
    {
        using (var play = new Play("Level1"))
        {
            Random.InitState(1);
            play.Run("speed 100", "frames 10");
            // Every 0.05 s a step goes 1/60 (a frame's time) of the way left, so two steps tell the new value.
            Vector3 step1 = HB.curvature;
            play.Run("frames 3");
            // From step 1 to step 2 the curvature covers 1/60 of what remained at step 1. That
            // difference times 60, added to step 1, gives the target.
            Vector3 step2 = HB.curvature, target = step1 + (step2 - step1) * 60f;
            Assert.NotEqual(step1, step2);
            Assert.True((target - step2).magnitude > 0.05f);
            play.Run("speed 90", "frames 300");
            // After 300 frames the curvature is within half of step 2's distance but not yet
            // there; 900 more frames bring it within 0.001.
            Assert.InRange((HB.curvature - target).magnitude, 0.01f, (step2 - target).magnitude / 2f);
            play.Run("frames 900");
            Assert.True((HB.curvature - target).magnitude <= 0.001f);
        }
    }

    [Fact]
    public void FpsShadowAndEffectsStopping()
    {
        using (var play = new Play("Level1"))
        {
            Random.InitState(5);
            play.Run("speed 100");
            driveUntil(play, "Zombie(Clone)");
            // The FPS text reads 60 fps, and the shadow stays 0.1 below the car.
            Assert.Equal("60 fps", play.Text("Canvas/FPSText"));
            Transform car = play.Find(Car + "Hatchback");
            Assert.Equal(car.position + new Vector3(0f, -0.1f, 0f), play.Find(Car + "Hatchback/Shadow").position);
            // A zombie hit leaves two blood effects 110 frames on, and they are gone 15 frames
            // later.
            play.Run("hit Zombie", "frames 110");
            Assert.Equal(2, count("Blood(Clone)"));
            play.Run("frames 15");
            Assert.Equal(0, count("Blood(Clone)"));
        }
    }

    [Fact]
    public void NothingSpawnsBeforeItsTimeOrBelowItsSpeed()
    {
        using (var play = new Play("Level1"))
        {
            Vector3 curvature = HB.curvature;
            // At 99 km/h nothing spawns in the first 290 frames.
            play.Run("speed 99", "frames 290");
            Assert.Equal(0, count("Coin(Clone)") + count("Zombie(Clone)"));
            // At 79 km/h nothing spawns even over 900 more frames, and the curvature doesn't
            // change.
            play.Run("speed 79", "frames 900");
            Assert.Equal(0, count("Coin(Clone)") + count("Zombie(Clone)") + count("Obstacle(Clone)"));
            Assert.Equal(curvature, HB.curvature);
            // At 80 km/h coins or zombies and obstacles appear within 3 frames, while the
            // curvature still holds.
            play.Run("speed 80", "frames 3");
            Assert.True(count("Coin(Clone)") + count("Zombie(Clone)") > 0);
            Assert.True(count("Obstacle(Clone)") > 0);
            Assert.Equal(curvature, HB.curvature);
        }
    }

    [Fact]
    public void TileEntriesWithinASecondOrAfterACrashAreIgnored()
    {
        using (var play = new Play("Level1"))
        {
            // Accepted: the second and fourth entries only.
            play.Run("frames 30", "enter TileZone", "frames 40", "enter TileZone", "enter TileZone", "frames 70", "enter TileZone");
            Assert.Equal(0f, play.Find("Tile1").position.z);
            crash(play);
            // After the crash an entry that would be the third accepted is ignored, so Tile1 stays
            // at 0.
            play.Run("enter TileZone");
            Assert.Equal(0f, play.Find("Tile1").position.z);
        }
    }

    [Fact]
    public void HitsAtTenKmhOrLessNeitherPayNorCrash()
    {
        using (var play = new Play("Level1"))
        {
            Random.InitState(5);
            play.Run("speed 100");
            driveUntil(play, "Zombie(Clone)");
            driveUntil(play, "Obstacle(Clone)");
            // At 10 km/h, hits on the zombie and the obstacle do nothing: no coins, no kill and no
            // crash.
            play.Run("speed 10", "frames 1", "hit Zombie", "hit Obstacle", "frames 1");
            Assert.Equal("0", play.Text("CoinInfo/CoinText"));
            Assert.False(play.Get<ZombieController>("Zombie(Clone)").bDead);
            Assert.Equal(CarGameManager.GameState.Running, CarGameManager.ins.gameState);
        }
    }

    [Fact]
    public void RateButtonOnlyAbove500CoinsAndCrashesCountTowardAnAd()
    {
        // The ad is marked ready before three runs, each ending in a crash, with 500, 501 and 0
        // coins.
        Monetization.SetReady("video", true);
        foreach (var coins in new[] { 500, 501, 0 })
        {
            using (var play = new Play("Level1", "Coins=" + coins))
            {
                crash(play);
                // Only 501, the value above 500, shows the Rate button.
                Assert.Equal(coins > 500, play.Active("LevelEndWindow/Image/RateButton"));
            }
        }
        // An interstitial shows once three crashes are counted.
        Assert.False(Monetization.IsReady("video"));
    }
}
