using UnityEngine;

public class TouchParticle : MonoBehaviour {

  private ParticleSystem particleSystem;
  public int EmitAmount = 3;


  private Touch touch;

  // Use this for initialization
  void Awake () {
    // Kept across scene loads, so one effect object serves every scene.
    DontDestroyOnLoad(gameObject);
    particleSystem = GetComponent<ParticleSystem>();
  }
	
	// Update is called once per frame
	void Update () {
    // Only the first touch is checked, and only on the frame it begins.
    if (Input.touchCount > 0) {
      touch = Input.GetTouch(0);
      if (touch.phase == TouchPhase.Began) {
        Vector3 tmpPos = Camera.main.ScreenToWorldPoint(touch.position);
        // Flatten to z 0 so the particles sit on the 2D plane instead of at the camera's depth.
        tmpPos.z = 0;
        transform.position = tmpPos;

        particleSystem.Emit(EmitAmount);
      }
    }
    // A touch device also reports each tap as a mouse press, so the mouse is read only when there
    // is no touch; otherwise one tap would emit twice.
    else if (Input.GetMouseButtonDown(0)) {
      Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
      pos.z = 0;
      transform.position = pos;

      particleSystem.Emit(EmitAmount);
    }
  }
}
