/*
 * Rebuilds a version label every frame from the app version, the language code and, when a game
 * config exists, its patch version. When the game server matches one fixed value, it adds a
 * staging note and names the bundle server if it matches one of three known values.
 */
using UnityEngine;
using TMPro;

public class VersionInfoText : MonoBehaviour {

  private TMP_Text label;
  // Use this for initialization
  void Awake () {
    label = GetComponent<TMP_Text>();
  }
	
	// Update is called once per frame
	void Update () {
    string text = Application.version + " " + GameData.GameLanguageCode;
    if (GameData.gameConfig != null) {
      text += "\n" + GameData.gameConfig.GetPatchVersion();
    }

    if (GameData.GAME_SERVER_URL == "staging.game-server.example")
    {
      text += "\nStaging Server";
      // Any other bundle server value adds no line.
      if (GameData.ASSETBUNDLE_SERVER_URL == "https://staging-bundles.example/assetbundle/")
      {
        text += "\nStaging Bundles";
      }
      else if (GameData.ASSETBUNDLE_SERVER_URL == "http://production-bundles.example/assetbundle/")
      {
        text += "\nProduction Bundles";
      }
      else if (GameData.ASSETBUNDLE_SERVER_URL == "http://192.168.1.38/AssetBundles/")
      {
        text += "\nInHouse Bundles";
      }
    }
    
    label.text = text;
  }
}
