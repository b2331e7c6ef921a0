/*
 * Runs a full-screen transition. While the component is enabled, OnRenderImage blits each frame
 * through TransitionMaterial. FadeIn and FadeOut start a coroutine that ramps the material's
 * _Cutoff from 0 to 1 or from 1 to 0 over the given duration, then disables the component and
 * calls OnComplete.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class CameraEffect : MonoBehaviour {

	public Material TransitionMaterial;

	void OnRenderImage(RenderTexture src, RenderTexture dst){

		if(TransitionMaterial != null){
			Graphics.Blit(src, dst, TransitionMaterial);
		}
	}

	public void FadeIn(float duration, System.Action OnComplete = null){

		StartCoroutine(doFade(true, duration, OnComplete));

	}

	public void FadeOut(float duration, System.Action OnComplete = null){

		StartCoroutine(doFade(false, duration, OnComplete));

	}

	private IEnumerator doFade(bool fadein, float duration, System.Action OnComplete = null){

		float t = fadein ? 0 : 1;

		TransitionMaterial.SetFloat("_Cutoff", t);
		enabled = true;
		yield return null;

		float timePassed = 0f;
		while (timePassed < duration) {

			timePassed += Time.deltaTime;

			// Clamping makes the last step land exactly on 1, or on 0 for a fade-out. A zero
			// duration skips the loop and sets the end value at once.
			if(timePassed > duration){
				timePassed = duration;
			}

			t = timePassed / duration;

			if(!fadein){
				t = 1f - t;
			}

			TransitionMaterial.SetFloat("_Cutoff", t);

			yield return null;
		}
		t = fadein ? 1 : 0;
		TransitionMaterial.SetFloat("_Cutoff", t);

		if(fadein){
			yield return new WaitForSeconds(1f);
		}


		enabled = false;

		if(OnComplete != null)
			OnComplete.Invoke();
	}
}
