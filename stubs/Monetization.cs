// Stand-in for Unity Ads' Monetization API (namespace UnityEngine.Monetization), holding only what
// AdsManager calls. There is no ad network here: no placement is ever ready unless a test's own
// code calls Monetization.SetReady; showing a ready ad calls back Finished at once and uses it up.
using System.Collections.Generic;

namespace UnityEngine.Monetization
{
    public enum ShowResult
    {
        Finished,
        Skipped,
        Failed
    }

    public delegate void ShowAdFinishCallback(ShowResult result);

    public class PlacementContent
    {
        internal readonly string placementId;

        internal PlacementContent(string placementId)
        {
            this.placementId = placementId;
        }

        public bool ready
        {
            get { return Monetization.IsReady(placementId); }
        }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        internal ShowAdPlacementContent(string placementId) : base(placementId)
        {
        }

        // A ready ad ends at once as Finished and is no longer ready; an ad not ready Fails.
        public void Show(ShowAdFinishCallback cb)
        {
            ShowResult result = ShowResult.Failed;
            if (ready)
            {
                Monetization.SetReady(placementId, false);
                result = ShowResult.Finished;
            }
            if (cb != null)
            {
                cb(result);
            }
        }
    }

    public static class Monetization
    {
        static readonly HashSet<string> readyPlacements = new HashSet<string>();

        // Nothing to connect to: no ad becomes ready by initializing.
        public static void Initialize(string gameId, bool testMode)
        {
        }

        public static bool IsReady(string placementId)
        {
            return readyPlacements.Contains(placementId);
        }

        public static PlacementContent GetPlacementContent(string placementId)
        {
            return new ShowAdPlacementContent(placementId);
        }

        // Test hook, called only by a test's own code.
        public static void SetReady(string placementId, bool ready)
        {
            if (ready)
            {
                readyPlacements.Add(placementId);
            }
            else
            {
                readyPlacements.Remove(placementId);
            }
        }
    }
}
