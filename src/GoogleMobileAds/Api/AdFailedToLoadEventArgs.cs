namespace GoogleMobileAds.Api
{
    using System;

    /// <summary> Event args passed when an ad fails to load. </summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        /// <summary> Gets the a message describing the load error.</summary>
        public string Message { get; set; }
    }
}
