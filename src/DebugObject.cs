/*
 * Keeps this object only when GAME_SERVER_URL equals the given host string.
 */
using UnityEngine;

public class DebugObject : MonoBehaviour {

	void Awake () {
        if (GameData.GAME_SERVER_URL != "game-server.example")
        {
            Destroy(gameObject);
        }
	}
}
