// Stand-in for the Google Mobile Ads SDK (not its code): an interstitial. LoadAd raises OnAdLoaded
// on the next frame and IsLoaded is true from then; Show of a loaded ad raises OnAdOpening and
// then OnAdClosed on the following frames, after which it is no longer loaded. After Destroy no
// event is raised.
#pragma warning disable CS0067 // events the stand-in never raises (failed load, leaving the app)

namespace GoogleMobileAds.Api
{
    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loading;
        private bool loaded;
        private bool destroyed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public event System.EventHandler<System.EventArgs> OnAdLoaded;
        public event System.EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event System.EventHandler<System.EventArgs> OnAdOpening;
        public event System.EventHandler<System.EventArgs> OnAdClosed;
        public event System.EventHandler<System.EventArgs> OnAdLeavingApplication;

        public void LoadAd(AdRequest request)
        {
            if (destroyed || loading || loaded) return;
            loading = true;
            UnityEngine.Debug.Log("[GoogleMobileAds] interstitial LoadAd " + adUnitId);
            StandInAdRunner.Steps(() => !destroyed, () =>
            {
                loading = false;
                loaded = true;
                OnAdLoaded?.Invoke(this, System.EventArgs.Empty);
            });
        }

        public bool IsLoaded() => loaded;

        public void Show()
        {
            if (destroyed || !loaded)
            {
                UnityEngine.Debug.Log("[GoogleMobileAds] interstitial Show ignored: not loaded");
                return;
            }
            loaded = false;
            UnityEngine.Debug.Log("[GoogleMobileAds] interstitial Show " + adUnitId);
            StandInAdRunner.Steps(() => !destroyed,
                () => OnAdOpening?.Invoke(this, System.EventArgs.Empty),
                () => OnAdClosed?.Invoke(this, System.EventArgs.Empty));
        }

        public void Destroy()
        {
            destroyed = true;
            loading = false;
            loaded = false;
        }
    }
}
