// Stand-in for the Google Mobile Ads SDK (not its code): SDK start-up, the ad request and its
// builder, banner size and position, and the custom native ad type named by the SDK part in src.
namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) => UnityEngine.Debug.Log("[GoogleMobileAds] Initialize " + appId);
    }

    public class AdRequest
    {
        private AdRequest() { }

        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class AdSize
    {
        private AdSize() { }

        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class CustomNativeTemplateAd
    {
    }
}
