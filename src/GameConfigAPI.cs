/*
 * Holds game settings and per-bundle asset versions as serializable public fields, and looks up
 * the newest version of a named bundle for the current platform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameConfigAPI {
    public string patch_version = "0.0.0";
    public string server_time;
    public string daily_refresh_time;

    public int max_free_key_count;
    public int each_free_key_time;
    public int chapter_reward_diamons;
    public int chapter_reward_diamonds;
    public int extra_reward_diamonds;
    public int daily_reward_diamonds;
    public int daily_reward_hearts;
    public int daily_reward_hearts_max_count;

    public bool show_redirect_gp_icon;

    public List<AssetBundleInfo> asset_bundle_data;

    public string GetPatchVersion() {
        return patch_version;
    }

    public uint GetBundleLatestVersion(string bundleName) {
        if(asset_bundle_data != null) {
            // FindLast makes the later entry win when a name is listed twice, and language_code
            // plays no part in the match.
            AssetBundleInfo info = asset_bundle_data.FindLast((x) => { return x.asset_name == bundleName; });
            if(info != null) {
                // iPhone players read the separate iOS version, and every other platform uses
                // asset_bundle_version.
                if(Application.platform == RuntimePlatform.IPhonePlayer) {
                    return info.ios_asset_bundle_version;
                }
                else {
                    return info.asset_bundle_version;
                }
            }
        }

        // A result of 0 covers both missing bundle data and an unknown bundle name.
        return 0;
    }


    [Serializable]
    public class AssetBundleInfo {
        public int id;
        public string asset_name;
        public uint asset_bundle_version;
        public uint ios_asset_bundle_version;
        public string language_code;
        public string create_data;
    }
}
