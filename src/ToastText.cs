/*
 * Shows a short on-screen message that pops in and then hides itself. ShowText resets the label to
 * transparent and the background to zero width, then tweens both in with DOTween and starts a
 * coroutine that hides them after 2.5 seconds. A new call kills the running tweens and restarts
 * that timer, so rapid messages replace each other instead of overlapping. The first instance to
 * wake becomes the static Instance.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ToastText : MonoBehaviour {

  public static ToastText Instance;

  [SerializeField]
  private Transform bgTransform;
  [SerializeField]
  private TMP_Text label;

  private Coroutine hideTextCoroutine;

  // Use this for initialization
  void Awake () {
    // Later instances leave Instance pointing at the first one, but still start hidden.
    if (Instance == null) {
      Instance = this;
    }

    Color c = label.color;
    c.a = 0;
    label.color = c;

    Vector3 v = bgTransform.localScale;
    v.x = 0;
    bgTransform.localScale = v;
  }

  public void ShowText_Localizated(string key) {
    LocalizationManager localization = LocalizationManager.instance;
    // Nothing is shown when the manager is missing, not ready or lacks the key; only an error is
    // logged.
    if (localization != null && localization.GetIsReady()) {
      if (localization.GetLocalizedValueExist(key)) {
        string localizedText = LocalizationManager.instance.GetLocalizedValue(key);
        ShowText(localizedText);
      }
      else {
        Debug.LogError("Localization Failed! Key: " + key);
      }
    } else {
      Debug.LogError("LocalizationManager Not Ready!");
    }
  }

  public void ShowText(string text) {

    Color c = label.color;
    c.a = 0;
    label.color = c;

    Vector3 v = bgTransform.localScale;
    v.x = 0;
    bgTransform.localScale = v;

    label.text = text;
    // Killing tweens first stops an earlier fade-out from fighting the new fade-in.
    label.DOKill();
    bgTransform.DOKill();

    label.DOFade(1, 0.15f).SetDelay(0.05f);
    bgTransform.DOScaleX(1, 0.1f).SetEase(Ease.OutBack);

    if (hideTextCoroutine != null) {
      StopCoroutine(hideTextCoroutine);
    }

    hideTextCoroutine = StartCoroutine(AutoHideText());
  }

  IEnumerator AutoHideText() {
    yield return new WaitForSeconds(2.5f);
    HideText();
  }

  public void HideText() {
    label.DOFade(0, 0.15f);
    bgTransform.DOScaleX(0, 0.15f).SetEase(Ease.OutExpo);
  }
}
