/*
 * Persists across scene loads and saves a screenshot named 1.png, 2.png and so on for each S key
 * press.
 */
using UnityEngine;

public class ScreenCapturer: MonoBehaviour {

	int number = 1;

	private void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
	}

	void Update () {
		if (Input.GetKeyDown (KeyCode.S)) {
			Application.CaptureScreenshot (number + ".png");
			number++;
		}
	}
}
