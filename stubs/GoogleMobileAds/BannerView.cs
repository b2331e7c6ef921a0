// Stand-in for the Google Mobile Ads SDK (not its code): a banner. LoadAd raises OnAdLoaded on
// the next frame; Show and Hide are only logged (nothing is drawn); after Destroy no event is
// raised. The banner is never tapped, so the other events stay silent.
#pragma warning disable CS0067 // events the stand-in never raises (failed load, leaving the app)

namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        private readonly string adUnitId;
        private bool destroyed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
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
            if (destroyed) return;
            UnityEngine.Debug.Log("[GoogleMobileAds] banner LoadAd " + adUnitId);
            StandInAdRunner.Steps(() => !destroyed, () => OnAdLoaded?.Invoke(this, System.EventArgs.Empty));
        }

        public void Show() => UnityEngine.Debug.Log("[GoogleMobileAds] banner Show " + adUnitId);

        public void Hide() => UnityEngine.Debug.Log("[GoogleMobileAds] banner Hide " + adUnitId);

        public void Destroy() => destroyed = true;
    }
}
