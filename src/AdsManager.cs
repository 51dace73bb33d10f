using UnityEngine;
using UnityEngine.Monetization;

/// <summary>
/// Shows interstitial and rewarded ads through Unity Monetization.
/// </summary>
public class AdsManager : MonoBehaviour
{
    public string gameId = "1234567";
    public bool testMode = true;
    // An interstitial is shown once the counter reaches this.
    public int adsInterval = 3;

    private const string interstitialPlacementId = "video";
    private const string rewardedPlacementId = "rewardedVideo";
    // The coins IAPManager's watch-video row promises.
    private const int rewardedAdReward = 100;

    // Static, so the count carries over the scene loads between races.
    private static int adsCounter;

    public static AdsManager ins;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        Monetization.Initialize(gameId, testMode);
    }

    public void increaseAdsCounter()
    {
        adsCounter++;
    }

    /// <summary>
    /// Shows an interstitial when the counter has reached adsInterval and one is ready, then
    /// counts from 0 again; otherwise the count is kept for a later call.
    /// </summary>
    public void showInterstitial()
    {
        if (adsCounter < adsInterval || !Monetization.IsReady(interstitialPlacementId))
        {
            return;
        }
        adsCounter = 0;
        ShowAdPlacementContent ad = Monetization.GetPlacementContent(interstitialPlacementId) as ShowAdPlacementContent;
        ad.Show(result => { });
    }

    public bool isRewardedReady()
    {
        return Monetization.IsReady(rewardedPlacementId);
    }

    public void showRewardedAd()
    {
        if (!isRewardedReady())
        {
            return;
        }
        ShowAdPlacementContent ad = Monetization.GetPlacementContent(rewardedPlacementId) as ShowAdPlacementContent;
        ad.Show(OnRewardedAdFinished);
    }

    /// <summary>
    /// Only an ad watched to the end pays; a skipped or failed one pays nothing.
    /// </summary>
    void OnRewardedAdFinished(ShowResult result)
    {
        if (result == ShowResult.Finished)
        {
            GarageManager.ins.OnRewardedAdReward(rewardedAdReward);
        }
    }
}
