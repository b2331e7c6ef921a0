namespace GoogleMobileAds.Api {
  public enum NativeAdType {
    /// <summary>
    /// CustomTemplate is the only native ad kind, fixed at zero.
    /// </summary>
    CustomTemplate = 0
  } ;
}
