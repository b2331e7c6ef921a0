// Stand-in for the Google Mobile Ads SDK (not its code): the rewarded video singleton. LoadAd
// raises OnAdLoaded on the next frame and IsLoaded is true from then; Show of a loaded video
// raises OnAdOpening, OnAdStarted, OnAdRewarded (a Reward of 1 "coins") and OnAdClosed, one frame
// apart, after which it is no longer loaded. The one test-only switch is StandInGrantsReward:
// when a test sets it false, Show raises the same events without OnAdRewarded. The singleton
// belongs to the current world: after a reset, Instance is a new, unloaded video.
#pragma warning disable CS0067 // events the stand-in never raises (failed load, leaving the app)

namespace GoogleMobileAds.Api
{
    public class RewardBasedVideoAd
    {
        /// <summary>For tests only (true by default): false makes Show skip OnAdRewarded.</summary>
        public static bool StandInGrantsReward = true;

        private static RewardBasedVideoAd instance;

        private readonly StandInAdRunner runner;
        private bool loading;
        private bool loaded;

        private RewardBasedVideoAd(StandInAdRunner runner)
        {
            this.runner = runner;
        }

        public static RewardBasedVideoAd Instance
        {
            get
            {
                StandInAdRunner current = StandInAdRunner.Current;
                if (instance == null || !ReferenceEquals(instance.runner, current)) instance = new RewardBasedVideoAd(current);
                return instance;
            }
        }

        public event System.EventHandler<System.EventArgs> OnAdLoaded;
        public event System.EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event System.EventHandler<System.EventArgs> OnAdOpening;
        public event System.EventHandler<System.EventArgs> OnAdStarted;
        public event System.EventHandler<Reward> OnAdRewarded;
        public event System.EventHandler<System.EventArgs> OnAdClosed;
        public event System.EventHandler<System.EventArgs> OnAdLeavingApplication;

        public bool IsLoaded() => loaded;

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (loading || loaded) return;
            loading = true;
            UnityEngine.Debug.Log("[GoogleMobileAds] rewarded video LoadAd " + adUnitId);
            StandInAdRunner.Steps(Alive, () =>
            {
                loading = false;
                loaded = true;
                OnAdLoaded?.Invoke(this, System.EventArgs.Empty);
            });
        }

        public void Show()
        {
            if (!loaded)
            {
                UnityEngine.Debug.Log("[GoogleMobileAds] rewarded video Show ignored: not loaded");
                return;
            }
            loaded = false;
            bool grant = StandInGrantsReward;
            UnityEngine.Debug.Log("[GoogleMobileAds] rewarded video Show" + (grant ? "" : " (no reward)"));
            StandInAdRunner.Steps(Alive,
                () => OnAdOpening?.Invoke(this, System.EventArgs.Empty),
                () => OnAdStarted?.Invoke(this, System.EventArgs.Empty),
                () => { if (grant) OnAdRewarded?.Invoke(this, new Reward { Type = "coins", Amount = 1 }); },
                () => OnAdClosed?.Invoke(this, System.EventArgs.Empty));
        }

        private bool Alive() => ReferenceEquals(instance, this);
    }
}
