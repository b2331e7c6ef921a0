/*
 * Destroys only this component in Awake when not running on the iPhone player.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class IphoneXAdjust : MonoBehaviour {
	private RectTransform rect;
	public float Amount = 60;

	void Awake() {
		if (Application.platform != RuntimePlatform.IPhonePlayer) {
			Destroy(this);
			return;
		}
	}
}
