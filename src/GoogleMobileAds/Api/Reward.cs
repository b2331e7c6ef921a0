namespace GoogleMobileAds.Api
{
    using System;

    /// <summary> Represents a reward a user earns on watching an Ad. </summary>
    public class Reward : EventArgs
    {
        /// <summary> Reward Type is used after showing an Ad to user.</summary>
        public string Type { get; set; }

        /// <summary>Reward amount is used after showing an Ad to user.</summary>
        public double Amount { get; set; }
    }
}
