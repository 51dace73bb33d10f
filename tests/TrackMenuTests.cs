/*
 * Drives the TrackMenu scene through a Play harness seeded with PlayerPrefs to check level groups,
 * level locks, the coin-paid second group, the life timer and the menu's animations. Stamp writes
 * a timestamp as six integer prefs, and Saved reads such a timestamp back, so tests can seed and
 * inspect the times the TimeManager saves. Timer calls a TimeManager method through send and
 * parses the number it prints.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TrackMenuTests
{
    /// <summary>
    /// Escape tries to load GameScreen, which is not in the build, so this error is the only log
    /// line and the menu stays open.
    /// </summary>
    const string GameScreenError = "Error: Scene 'GameScreen' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.";

    [Fact]
    public void LevelGroupListsItsLevelsAndALevelButtonLoadsItsRace()
    {
        // Two played levels give group 1 a progress of 2 of its 15 levels, while group 2 stays
        // disabled without an unlock pref.
        using (var play = new Play("TrackMenu", "LevelPlayedBefore_Level1=1", "LevelPlayedBefore_Level2=1"))
        {
            Assert.Equal("2/15", play.Text("LevelContainer_1/ProgressText"));
            Assert.True(play.Get<Button>("LevelContainer_1").interactable);
            Assert.False(play.Get<Button>("LevelContainer_2").interactable);
            play.Run("key Escape", "frames 1");
            Assert.Equal(new[] { GameScreenError }, play.Log);
            Assert.Equal("TrackMenu", Engine.ActiveSceneName);

            play.Run("click LevelContainer_1");
            Assert.True(play.Active("LevelsPanel"));
            Assert.False(play.Active("LevelButton_1/Locked"));
            Assert.True(play.Active("LevelButton_2/Locked"));
            // Run returns the refusal text when the clicked button is not interactable.
            Assert.Equal("LevelButton_2 is not interactable\n", play.Run("click LevelButton_2"));
            play.Run("click CloseLevelsButton");
            Assert.False(play.Active("LevelsPanel"));

            // The loading image shows at once, and the scene switch takes effect after one frame.
            play.Run("click LevelContainer_1", "click LevelButton_1");
            Assert.True(play.Active("LoadingImage"));
            play.Run("frames 1");
            Assert.Equal("Level1", Engine.ActiveSceneName);
        }
    }

    [Fact]
    public void AllLevelsUnlockedOpensEveryGroupAndLevelButAPaidGroupStillAsksForCoins()
    {
        // The unlock-all pref opens every level of group 1 and enables group 2, yet clicking group
        // 2 still shows the pay panel instead of its levels.
        using (var play = new Play("TrackMenu", "AllLevelsUnlocked=1"))
        {
            Assert.True(play.Get<Button>("LevelContainer_2").interactable);
            play.Run("click LevelContainer_1");
            Assert.True(play.Get<Button>("LevelButton_15").interactable);
            Assert.False(play.Active("LevelButton_15/Locked"));

            play.Run("click CloseLevelsButton", "click LevelContainer_2");
            Assert.True(play.Active("LevelCoinsPayPanel"));
            Assert.False(play.Active("LevelsPanel"));
        }
    }

    [Fact]
    public void PaidGroupShortOfCoinsTellsHowManyMoreAndPayingSpendsNothing()
    {
        // Group 2 costs 5000, so 3000 coins fall 2000 short, and paying then closes both panels
        // and records no payment.
        using (var play = new Play("TrackMenu", "LevelUnlocked_16=1", "Coins=3000"))
        {
            Assert.Equal("5000", play.Text("LevelContainer_2/CoinImage/Text"));
            play.Run("click LevelContainer_2");
            Assert.Equal("Total Coins: 3000", play.Text("BgImage/TotalCoinsText"));
            Assert.Equal("You don't have enough coins to play this stage. You need 2000 more coins.", play.Text("BgImage/MessageText"));

            play.Run("click PayButton");
            Assert.False(play.Active("LevelCoinsPayPanel"));
            Assert.False(play.Active("LevelsPanel"));
            Assert.Equal(3000, PlayerPrefs.GetInt("Coins"));
            Assert.Equal(0, PlayerPrefs.GetInt("CoinsPaidForLevel_16"));
        }
    }

    [Fact]
    public void PaidGroupIsBoughtWithTheCoinsSavedUnderCoins()
    {
        // Paying 5000 of 6000 coins leaves 1000 and opens group 2, whose first button is level 16
        // while level 17 stays locked.
        using (var play = new Play("TrackMenu", "LevelUnlocked_16=1", "Coins=6000"))
        {
            play.Run("click LevelContainer_2");
            Assert.Equal("You need to spend 5000 coins to play this stage.", play.Text("BgImage/MessageText"));
            play.Run("click PayButton");
            Assert.Equal(1000, PlayerPrefs.GetInt("Coins"));
            Assert.False(play.Active("LevelCoinsPayPanel"));
            Assert.Equal("16", play.Text("LevelButton_1/Text"));
            Assert.True(play.Active("LevelButton_2/Locked"));

            // After a reload the paid group opens straight to its levels and loads level 16
            // without charging again.
            play.Load("TrackMenu");
            play.Run("click LevelContainer_2");
            Assert.False(play.Active("LevelCoinsPayPanel"));
            play.Run("click LevelButton_1", "frames 1");
            Assert.Equal("Level16", Engine.ActiveSceneName);
            Assert.Equal(1000, PlayerPrefs.GetInt("Coins"));
        }
    }

    [Fact]
    public void SavedStartLevelOpensItsGroupOnceAndTrackManagerLoadsALevel()
    {
        // ShowCoinPayPanel=16 makes the check open group 2's pay panel and reset the pref to 0, so
        // a second check opens nothing.
        using (var play = new Play("TrackMenu", "LevelUnlocked_16=1", "ShowCoinPayPanel=16"))
        {
            play.Run("send LevelManager checkForCoinPayPanelMesssage");
            Assert.True(play.Active("LevelCoinsPayPanel"));
            // With no coins saved, the whole 5000 price is missing.
            Assert.Equal("You don't have enough coins to play this stage. You need 5000 more coins.", play.Text("BgImage/MessageText"));
            Assert.Equal(0, PlayerPrefs.GetInt("ShowCoinPayPanel"));
            play.Run("click CancelPayButton", "send LevelManager checkForCoinPayPanelMesssage");
            Assert.False(play.Active("LevelCoinsPayPanel"));

            // loadLevel takes a scene name and, like a level button, shows the loading image
            // before switching a frame later.
            play.Run("send TrackManager loadLevel Level3");
            Assert.True(play.Active("LoadingImage"));
            play.Run("frames 1");
            Assert.Equal("Level3", Engine.ActiveSceneName);
        }
    }

    /// <summary>
    /// Produces prefs such as key+"Year=2020" in the "name=value" form the Play constructor takes
    /// for seeding.
    /// </summary>
    static string[] Stamp(string key, DateTime t)
    {
        return new[] { key + "Year=" + t.Year, key + "Month=" + t.Month, key + "Day=" + t.Day,
            key + "Hour=" + t.Hour, key + "Minute=" + t.Minute, key + "Second=" + t.Second };
    }

    /// <summary>
    /// A key that was never saved reads as 0 for year and month, and the DateTime constructor then
    /// throws.
    /// </summary>
    static DateTime Saved(string key)
    {
        return new DateTime(PlayerPrefs.GetInt(key + "Year"), PlayerPrefs.GetInt(key + "Month"), PlayerPrefs.GetInt(key + "Day"),
            PlayerPrefs.GetInt(key + "Hour"), PlayerPrefs.GetInt(key + "Minute"), PlayerPrefs.GetInt(key + "Second"));
    }

    static int Timer(Play play, string method)
    {
        // The reply is a number followed by a newline, so it is trimmed before parsing.
        return int.Parse(play.Run("send TimeManager " + method).Trim());
    }

    [Fact]
    public void FirstRunSchedulesTheNextLifeAndGrantsNoneAndLeavingSavesBothTimes()
    {
        using (var play = new Play("TrackMenu"))
        {
            // A first run grants no lives and schedules the next one a full 30 minutes ahead, less
            // the seconds already passed.
            Assert.Equal(0, Timer(play, "checkNewLife"));
            int seconds = Timer(play, "getTimeToNewLifeInSeconds");
            Assert.InRange(seconds, 1790, 1800);
            // The timer string is quoted and shows minutes and seconds padded to two digits, with
            // a trailing newline.
            Assert.Equal(string.Format("\"{0:00}:{1:00}\"\n", seconds / 60, seconds % 60), play.Run("send TimeManager getNewLifeTimerString"));

            play.Load("Garage");
            // Leaving the menu saves the next-life time about 30 minutes ahead and the leave time
            // as now.
            Assert.InRange((Saved("NewLifeTime") - DateTime.Now).TotalMinutes, 29, 30.1);
            Assert.InRange((DateTime.Now - Saved("LeaveTime")).TotalMinutes, -0.5, 0.5);
            play.Load("TrackMenu");
            // On return the countdown continues from the saved time instead of restarting or
            // granting a life.
            Assert.Equal(0, Timer(play, "checkNewLife"));
            Assert.InRange(Timer(play, "getTimeToNewLifeInSeconds"), 1780, 1800);
        }
    }

    // Only the first check of a first session is a first run.
    [Fact]
    public void FirstSessionGrantsTheLivesThatComeDueWhileItLasts()
    {
        using (var play = new Play("TrackMenu"))
        {
            // A one-minute interval lets a single life come due within the frames run below.
            play.Get<TimeManager>("TimeManager").newlifeTimeMinutes = 1;
            Assert.Equal(0, Timer(play, "checkNewLife"));
            // 3700 frames carry the session past the one-minute interval, so the next check grants
            // exactly one life and restarts the countdown.
            play.Run("frames 3700");
            Assert.Equal(1, Timer(play, "checkNewLife"));
            Assert.InRange(Timer(play, "getTimeToNewLifeInSeconds"), 57, 60);
        }
    }

    [Fact]
    public void AFirstVisitThatDoesNotCheckForLivesLeavesTheNextVisitAFirstRun()
    {
        using (var play = new Play("TrackMenu"))
        {
            // Without a check on the first visit no times are saved, so the return still grants
            // none and waits a full 30 minutes.
            play.Load("Garage");
            play.Load("TrackMenu");
            Assert.Equal(0, Timer(play, "checkNewLife"));
            Assert.InRange(Timer(play, "getTimeToNewLifeInSeconds"), 1790, 1800);
        }
    }

    [Fact]
    public void LaterRunGrantsTheLivesEarnedSinceAndCountsDownTheRestOfTheInterval()
    {
        DateTime now = DateTime.Now;
        // Lives fall due at 65, 35 and 5 minutes ago for 3 lives, and the next one comes 25
        // minutes ahead, about 1500 seconds.
        string[] prefs = Stamp("NewLifeTime", now.AddMinutes(-65)).Concat(Stamp("LeaveTime", now.AddHours(-2))).ToArray();
        using (var play = new Play("TrackMenu", prefs))
        {
            // Before the check the overdue time reads as 0 and "00:00" instead of a negative
            // count.
            Assert.Equal(0, Timer(play, "getTimeToNewLifeInSeconds"));
            Assert.Equal("\"00:00\"\n", play.Run("send TimeManager getNewLifeTimerString"));
            Assert.Equal(3, Timer(play, "checkNewLife"));
            Assert.InRange(Timer(play, "getTimeToNewLifeInSeconds"), 1490, 1500);
            Assert.InRange((Saved("NewLifeTime") - DateTime.Now).TotalMinutes, 24, 25.1);
        }
    }

    [Fact]
    public void SpriteScrollerCarRotateAndGarageCameraMoveWhatTheyAreOn()
    {
        using (var play = new Play("TrackMenu"))
        {
            Transform car = play.Find("CarDisplay");
            float carYaw = car.eulerAngles.y;
            play.Run("frames 60");
            // The car turns about 30 degrees over 60 frames.
            Assert.InRange(car.eulerAngles.y - carYaw, 29.9f, 30.1f);

            SpriteRenderer sprite = play.Get<SpriteRenderer>("ScrollingSprite");
            // The sprite appears at some point, so this polls frame by frame for up to 1800
            // frames.
            for (int i = 0; i < 1800 && !sprite.enabled; i++) play.Run("frames 1");
            Assert.True(sprite.enabled);
            // While shown, the sprite has moved left of 0.4 and is fading.
            Assert.True(sprite.transform.localPosition.x < 0.4f);
            Assert.True(sprite.color.a < 1f);
            play.Run("frames 30");
            // Thirty frames later it is hidden and reset to x 0.4 and full opacity for the next
            // pass.
            Assert.False(sprite.enabled);
            Assert.Equal(0.4f, sprite.transform.localPosition.x);
            Assert.Equal(1f, sprite.color.a);

            play.Load("Garage");
            Transform pivot = play.Find("GarageCameraPivot");
            float pivotYaw = pivot.eulerAngles.y;
            play.Run("frames 100");
            // The garage camera pivot turns about 30 degrees over 100 frames.
            Assert.InRange(pivot.eulerAngles.y - pivotYaw, 29.9f, 30.1f);
        }
    }
}
