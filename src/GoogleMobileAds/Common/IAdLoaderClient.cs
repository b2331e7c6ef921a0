using System;
using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common {
using UnityEngine;

  /// <summary>
  /// Platform-side access to a loaded custom native template ad. Each asset is looked up by its
  /// string key.
  /// </summary>
  public interface ICustomNativeTemplateClient {
    string GetTemplateId();

    // Returns the native template image specified by the given key.
    byte[] GetImageByteArray(string key);

    // Returns the names of all received assets.
    List<string> GetAvailableAssetNames();

    // Returns the text corresponding to a given key.
    string GetText(string key);

    // Performs a click for the asset corresponding to a given key.
    void PerformClick(string assetName);

    // Record a Custom Native ad impression.
    void RecordImpression();
  }

  /// <summary>
  /// Platform-side native ad loader. LoadAd returns nothing, and its outcome arrives through one of
  /// these two events.
  /// </summary>
  public interface IAdLoaderClient {
    // An event when an Ad is received for Custom native ad.
    event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

    // An event when an Ad failed to load.
    event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

    // Initiates a network request for a new native ad.
    void LoadAd(AdRequest request);
  }
}
