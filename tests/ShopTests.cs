/*
 * Drives the Garage and Level1 scenes through a Play harness to check the coin shop, the
 * rewarded-video coin row and how often the interstitial ad shows on crashes. Garage clears static
 * store and ads state through reflection, then seeds the scene, and each test then clicks through
 * the UI. Tests assert on UI texts, the captured log, ad readiness and the coins saved in
 * PlayerPrefs.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Monetization;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>The garage with the store, the ads counter, the ready ads and the platform as on a first start.</summary>
    static Play Garage(params string[] prefs)
    {
        var play = new Play(null, prefs);
        // Static fields outlive a Play instance, so without clearing them one test's store
        // controller and crash count would carry into the next.
        typeof(IAPManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(AdsManager).GetField("adsCounter", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        // Both placements start unready so ad-dependent UI stays hidden until a test opts in with
        // SetReady.
        Monetization.SetReady("rewardedVideo", false);
        Monetization.SetReady("video", false);
        // The restore-purchases message in the first test names this platform as the current one.
        play.Run("platform LinuxPlayer");
        // Loading last lets the scene's startup see the prefs, the cleared statics and the
        // platform set above.
        play.Load("Garage");
        return play;
    }

    [Fact]
    public void CoinShopOpensWhenCoinsAreShortListsFiveProductsAndTheStoreDeclines()
    {
        using (var play = Garage("Coins=100"))
        {
            Assert.Contains("OnInitialized: PASS", play.Log);
            Assert.False(play.Active("Canvas_IAP"));
            // With 100 coins the car purchase falls short, so confirming it opens the coin shop
            // canvas.
            play.Run("click AllCarsButton", "click BuyButton", "click YesButton");
            Assert.True(play.Active("Canvas_IAP"));

            // With testStorePays unset, the store declines each of the five products, and each
            // decline's warning must be dismissed before the next click.
            for (int i = 1; i <= 5; i++)
            {
                play.Run("click PurchaseButton " + i);
                Assert.Equal("Purchase failed: Payment declined. Please try again later or use a different payment profile.", play.Text("WarningPanel/MessageText"));
                play.Run("click WarningOkButton");
            }
            // Buttons 1 to 5 map to these coin amounts in order, and the log keeps its own
            // spelling of the message.
            var asked = new[] { 1000, 5500, 12000, 25000, 55000 }.Select(c => "Purchasing product asychronously: 'com.lorravel.dawnz.coin_" + c + "'");
            Assert.Equal(asked, play.Log.Where(l => l.StartsWith("Purchasing")));
            Assert.True(play.Active("Canvas_IAP"));
            Assert.Equal(100, PlayerPrefs.GetInt("Coins"));

            play.Run("click RestorePurchasesButton");
            Assert.Equal("RestorePurchases FAIL. Not supported on this platform. Current = LinuxPlayer", play.Log.Last());
        }
    }

    [Fact]
    public void HostSendPaysNoCoinsForThePurchaseAndAdRewardMethods()
    {
        using (var play = Garage("Coins=100"))
        {
            // Each line targets a method that would pay coins, and send refuses all three.
            foreach (var line in new[] { "send GarageManager OnCoinsPurchased 5500", "send GarageManager OnRewardedAdReward 100", "send IAPManager ProcessPurchase x" })
            {
                // Commands.Run returns the refusal as text instead of throwing, so the test can
                // match its prefix.
                Assert.StartsWith("error: send does not call", Commands.Run(line));
            }
            Assert.Equal(100, PlayerPrefs.GetInt("Coins"));
            Assert.Equal("100", play.Text("CoinInfo/CoinText"));
        }
    }

    [Fact]
    public void PaidPurchaseAddsAndSavesTheCoinsAndOkClosesTheShop()
    {
        using (var play = Garage("Coins=100"))
        {
            // The flag makes the store approve, so product 2 (5500 coins) turns the 100 starting
            // coins into 5600.
            UnityPurchasing.testStorePays = true;
            play.Run("click CoinShopButton", "click PurchaseButton 2");
            Assert.Equal("Thank you for purchasing 5500 coins!", play.Text("WarningPanel/MessageText"));
            Assert.Equal("Total coins: 5600", play.Text("WarningPanel/SubMessageText"));
            Assert.Equal(5600, PlayerPrefs.GetInt("Coins"));
            Assert.Equal("5600", play.Text("CoinInfo/CoinText"));

            // After a paid purchase the OK button closes the shop, unlike after a decline, where
            // the canvas stays open.
            play.Run("click WarningOkButton");
            Assert.False(play.Active("Canvas_IAP"));
        }
    }

    [Fact]
    public void WatchVideoRowShowsOnlyForAReadyRewardedAdWhichPays100Coins()
    {
        using (var play = Garage("Coins=100"))
        {
            play.Run("click CoinShopButton");
            // The row stays hidden while the rewardedVideo placement is not ready.
            Assert.False(play.Active("WatchVideo"));
            play.Run("click CloseShopButton");

            Monetization.SetReady("rewardedVideo", true);
            play.Run("click CoinShopButton");
            Assert.Equal("Watch a video and get 100 coins", play.Text("WatchVideo/WatchVideoText"));
            // The reward adds 100 to the 100 starting coins, giving 200.
            play.Run("click WatchVideoButton");
            Assert.Equal(200, PlayerPrefs.GetInt("Coins"));
            Assert.Equal("200", play.Text("CoinInfo/CoinText"));
        }
    }

    static void Crash(Play play)
    {
        // Driving 960 frames at speed 100 before the hit, then one frame, lets the level end
        // window show its result.
        play.Run("speed 100", "frames 960", "hit Obstacle", "frames 1");
        Assert.Equal("Crashed", play.Text("LevelEndWindow/Image/Text"));
        // Two frames give the restarted level time to reload before the next crash.
        play.Run("click RestartButton", "frames 2");
    }

    [Fact]
    public void InterstitialShowsOncePerAdsIntervalCrashesAndWaitsForAReadyAd()
    {
        using (var play = Garage())
        {
            play.Load("Level1");
            Monetization.SetReady("video", true);
            Crash(play);
            Crash(play);
            // Still ready after two crashes means no interstitial used it yet.
            Assert.True(Monetization.IsReady("video"));
            Monetization.SetReady("video", false);
            Crash(play);

            // The third crash met an unready ad, so this ready ad is shown on the fourth crash and
            // is used up.
            Monetization.SetReady("video", true);
            Crash(play);
            Assert.False(Monetization.IsReady("video"));
            Monetization.SetReady("video", true);
            // Right after an ad, the fifth crash leaves the ready placement unused.
            Crash(play);
            Assert.True(Monetization.IsReady("video"));
            Monetization.SetReady("video", false);
        }
    }
}
