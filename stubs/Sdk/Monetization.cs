// Stand-in for the Unity Ads monetization API (not its code). After Initialize every placement is
// ready, and showing its content answers ShowResult.Finished on the next frame.
using SdkStandIn;

namespace UnityEngine.Monetization
{
    public delegate void ShowAdFinishCallback(ShowResult finishState);

    public enum ShowResult { Finished }

    public class PlacementContent
    {
        internal PlacementContent(string placementId) { this.placementId = placementId; }

        public string placementId { get; }
    }

    public class ShowAdPlacementContent : PlacementContent
    {
        internal ShowAdPlacementContent(string placementId) : base(placementId) { }

        public void Show(ShowAdFinishCallback cb)
        {
            Debug.Log("[Monetization] Show " + placementId);
            NextFrame.Run(() => cb?.Invoke(ShowResult.Finished));
        }
    }

    public static class Monetization
    {
        private static bool initialized;

        public static void Initialize(string gameId, bool testMode)
        {
            Debug.Log("[Monetization] Initialize " + gameId + (testMode ? " (test mode)" : ""));
            initialized = true;
        }

        public static bool IsReady(string placementId) => initialized;

        /// <summary>The placement's content, or null before Initialize.</summary>
        public static PlacementContent GetPlacementContent(string placementId) =>
            initialized ? new ShowAdPlacementContent(placementId) : null;
    }
}
