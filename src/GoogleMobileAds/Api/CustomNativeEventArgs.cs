namespace GoogleMobileAds.Api
{
    using System;

    /// <summary> Event args passed when a custom native template ad loads.
    /// </summary>

    public class CustomNativeEventArgs : EventArgs
    {
        /// <summary> Returns the native ad associated with this load.
        /// </summary>
        public CustomNativeTemplateAd nativeAd { get; set; }
    }
}
