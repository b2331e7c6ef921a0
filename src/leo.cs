/*
 * Counts back-button presses on this screen and, at 10, 50, 100 and 150 presses, plays a scripted
 * sequence in which a character speaks through a message box and changes emotion between lines.
 * Presses are ignored while a popup is open, while paused, and once the fourth sequence has
 * started. The third sequence asks FacebookRewardVideo to load an interstitial, and the fourth
 * plays only if one is loaded, ending by showing it. Disabling the component stops the running
 * sequence and resets the box and pose.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class leo : MonoBehaviour {
  /// <summary>
  /// OnDisable does not reset this, so the tally carries over when the component is enabled again.
  /// </summary>
  public int count;
  private bool triggered;
  public CharacterHandler leoChar;
  public GenericMessageBox message;

  /// <summary>
  /// Thresholds are matched with ==, so each sequence starts once as the count passes it; the last
  /// one also sets triggered.
  /// </summary>
  private int[] countLimit = new int[] {10, 50, 100, 150};

  /// <summary>
  /// Only the most recently started sequence is kept here, so OnDisable stops that one.
  /// </summary>
  private Coroutine triggeredCoroutine;

 

  void OnEnable() {
    this.AddObserver(EventNames.BackButtonPressed, onBackButtonPressed);

  }

  void OnDisable() {
    if (triggeredCoroutine != null) {
      StopCoroutine(triggeredCoroutine);
    }

    this.RemoveObserver(EventNames.BackButtonPressed, onBackButtonPressed);
    // Hides the box at once and restores the pose each sequence ends on, because a stopped
    // sequence never reaches its own fade-out.
    message.GetComponent<CanvasGroup>().alpha = 0;
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
  }

  void onBackButtonPressed(object arg1, object arg2) {
    // A press during a popup or pause does not count toward any threshold.
    if (CurrencyBarHandler.instance.IsOpenedPopup) {
      return;
    }

    if (CurrencyBarHandler.instance.IsPaused) {
      return;
    }
    if (triggered) {
      return;
    }

    count++;

    if (count == countLimit[0]) {
      triggeredCoroutine = StartCoroutine(triggeredEvent());
    }

    if (count == countLimit[1]) {
      triggeredCoroutine = StartCoroutine(triggeredEvent2());
    }

    if (count == countLimit[2]) {
      triggeredCoroutine = StartCoroutine(triggeredEvent3());
    }

    if (count == countLimit[3]) {
      triggeredCoroutine = StartCoroutine(triggeredEvent4());
      // Set only at the fourth threshold, so every later press returns early above.
      triggered = true;
    }
  }


  IEnumerator triggeredEvent() {
    // The CanvasGroup alpha is separate from Show and Hide; OnDisable sets it to 0, so each
    // sequence fades it back to 1 first.
    message.GetComponent<CanvasGroup>().DOFade(1, 0.1f);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_3);
    message.Show("If you are curious,", "Leo");
    // Each wait keeps a line on screen for three seconds before the next one replaces it.
    yield return new WaitForSeconds(3);
    message.Show("Let me tell you this:", "Leo");
    yield return new WaitForSeconds(3);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_2);
    message.Show("That button on the upper left have no function at all.", "Leo");
    yield return new WaitForSeconds(3);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
    message.Show("So stop clicking it.", "Leo");
    yield return new WaitForSeconds(3);
    message.GetComponent<CanvasGroup>().DOFade(0, 0.1f);
    message.Hide();
  }

  IEnumerator triggeredEvent2() {
    message.GetComponent<CanvasGroup>().DOFade(1, 0.1f);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_3);
    message.Show("You need to stop clicking!", "Leo");
    yield return new WaitForSeconds(3);
    message.Show("Don't you have anything better to do?", "Leo");
    yield return new WaitForSeconds(3);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_2);
    message.Show("Maybe you can read another chapter?", "Leo");
    yield return new WaitForSeconds(3);
    message.GetComponent<CanvasGroup>().DOFade(0, 0.1f);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
    message.Hide();
  }

  IEnumerator triggeredEvent3() {
    FacebookRewardVideo fbRewardVideo = FacebookRewardVideo.instance;
    // Starts loading the interstitial here so it may be ready when the fourth sequence checks for
    // it.
    fbRewardVideo.loadFacebookInterstitialAds();
    message.GetComponent<CanvasGroup>().DOFade(1, 0.1f);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_5);
    message.Show("Seriously.", "Leo");
    yield return new WaitForSeconds(3);
    message.Show("STOP IT.<delay/>\nGET SOME HELP.", "Leo");
    yield return new WaitForSeconds(4);
    message.Show("You are just wasting your phone's battery.", "Leo");
    yield return new WaitForSeconds(3);
    message.GetComponent<CanvasGroup>().DOFade(0, 0.1f);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
    message.Hide();
  }

  IEnumerator triggeredEvent4() {
    FacebookRewardVideo fbRewardVideo = FacebookRewardVideo.instance;
    // With no loaded interstitial the fourth sequence is skipped, and as triggered is already set
    // it never runs again.
    if (fbRewardVideo.isLoadedInterstitial == false) {
      yield break;
    }

    message.GetComponent<CanvasGroup>().DOFade(1, 0.1f);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_3);
    message.Show("Well.", "Leo");
    yield return new WaitForSeconds(3);
    message.Show("If you are really bored,", "Leo");
    yield return new WaitForSeconds(3);
    leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_2);
    message.Show("Maybe you can support our game developers by watching this ads!", "Leo");
    yield return new WaitForSeconds(3);
    message.Show("There you go!", "Leo");
    yield return new WaitForSeconds(2);
    // The callback hides the box and restores the pose for every result; only the log line differs
    // between done, closed and any other result.
    fbRewardVideo.ShowInterstitial(Utils.VIDEO_REWARD_TYPE.chapter_start, (result) => {
      FacebookRewardVideo.instance.isLoaded = false;
      if (result.CompareTo("done") == 0) {
        message.GetComponent<CanvasGroup>().DOFade(0, 0.1f);
        leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
        message.Hide();
        
      }
      else if (result.CompareTo("closed") == 0) {
        Debug.Log("User Canceled.");
        message.GetComponent<CanvasGroup>().DOFade(0, 0.1f);
        leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
        message.Hide();
      }
      else {
        Debug.Log("No Ads at the moment");
        message.GetComponent<CanvasGroup>().DOFade(0, 0.1f);
        leoChar.ChangeEmotion(GameData.CharacterEmotions.AN_9_POSE_8);
        message.Hide();
      }
    });
  }
}
