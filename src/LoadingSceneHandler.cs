/*
 * Drives one shared loading overlay, found by the name "loadingObj". It shows or hides a dimmed
 * spinner while connecting, and animates a percentage bar while a scene loads asynchronously. The
 * scene loaders are coroutines that start SceneManager.LoadSceneAsync with activation held back.
 * They step the shown value towards the real progress two points per frame, fill to 100, and then
 * either activate the scene or pass the operation to a callback. Both multiTaskLoadingScene
 * overloads advance the static displayProgress, so repeated calls continue the bar from where it
 * stopped until Start or initData resets it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class LoadingSceneHandler : MonoBehaviour
{

    /// <summary>
    /// Set in Start to the scene's component; the static methods start and stop coroutines through
    /// it, so a component must be running for those calls to work.
    /// </summary>
    public static LoadingSceneHandler instance = null;
    /// <summary>
    /// Shared progress of the multiTaskLoadingScene coroutines, from 0 to 100. Because it is
    /// static, it survives between calls and between instances.
    /// </summary>
    private static int displayProgress;
    /// <summary>
    /// Handle of the GIF coroutine started by startLoadingAnimation, kept so stopLoadingAnimation
    /// can end it.
    /// </summary>
    Coroutine loadingAnimation;

    public LoadingSceneHandler()
    {
    }

    //singleton
    public static LoadingSceneHandler getInstance()
    {
        // Returns the instance registered by Start. Only when none has been registered yet does it
        // build one with new.
        if (instance == null)
        {
            instance = new LoadingSceneHandler();
        }
        return instance;
    }

    // Use this for initialization
    void Start()
    {
        // Registers this component as the shared instance and starts the shared bar from zero.
        instance = this;
        displayProgress = 0;
    }

    /// <summary>
    /// Lets callers restart the multiTaskLoadingScene bar at 0 before a new series of loading
    /// steps.
    /// </summary>
    public static void initData()
    {
        displayProgress = 0;
    }

    #region   global loading
    public void startLoadingAnimation()
    {
        // Each call replaces the stored handle, so only the coroutine from the latest call can be
        // stopped later.
        loadingAnimation = StartCoroutine(GameObject.Find("loadingObj").transform.Find("loadingImage").GetComponent<GIFHandler>().playLoadingImage());
    }
    public void stopLoadingAnimation()
    {
        // Guards the case where stop is called before any start.
        if (loadingAnimation != null)
        {
            StopCoroutine(loadingAnimation);
        }
    }

    /// <summary>
    /// Coroutine form of ShowConnectingToServer. It makes the same changes at once and then yields
    /// a single frame.
    /// </summary>
    public static IEnumerator showConnectingToServer(bool isLoading)
    {
        GameObject loadingObj = GameObject.Find("loadingObj");
        // Sorting order 5 puts the connecting overlay on top; StartLoadingScene uses 10 instead.
        loadingObj.transform.parent.gameObject.GetComponent<Canvas>().sortingOrder = 5;
        if (isLoading) //set loading
        {
            getInstance().startLoadingAnimation();
            loadingObj.transform.Find("loadingImageBG").gameObject.SetActive(true);
            // Dims the background to black at 70% opacity behind the spinner.
            loadingObj.transform.Find("loadingImageBG").GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.7f);
            loadingObj.transform.Find("loadingImage").gameObject.SetActive(true);
            loadingObj.transform.Find("loadingStatusText").gameObject.SetActive(true);

        }
        else //unload loading
        {
            // Hides the spinner, status text and background. The progress bar elements are not
            // touched here.
            getInstance().stopLoadingAnimation();

            loadingObj.transform.Find("loadingImage").gameObject.SetActive(false);
            loadingObj.transform.Find("loadingStatusText").gameObject.SetActive(false);
            loadingObj.transform.Find("loadingImageBG").gameObject.SetActive(false);
        }
        yield return null;



    }

    public static void ShowConnectingToServer(bool isLoading)
    {
        GameObject loadingObj = GameObject.Find("loadingObj");
        loadingObj.transform.parent.gameObject.GetComponent<Canvas>().sortingOrder = 5;
        if (isLoading) //set loading
        {
            getInstance().startLoadingAnimation();
            loadingObj.transform.Find("loadingImageBG").gameObject.SetActive(true);
            loadingObj.transform.Find("loadingImageBG").GetComponent<Image>().color = new Color(0.0f, 0.0f, 0.0f, 0.7f);
            loadingObj.transform.Find("loadingImage").gameObject.SetActive(true);
            loadingObj.transform.Find("loadingStatusText").gameObject.SetActive(true);

        }
        else //unload loading
        {
            getInstance().stopLoadingAnimation();

            loadingObj.transform.Find("loadingImage").gameObject.SetActive(false);
            loadingObj.transform.Find("loadingStatusText").gameObject.SetActive(false);
            loadingObj.transform.Find("loadingImageBG").gameObject.SetActive(false);
        }



    }

    #endregion

    #region Load Scene
    /// <summary>
    /// Loads scene with its own local counter, so the shared displayProgress used by
    /// multiTaskLoadingScene is left unchanged.
    /// </summary>
    public static IEnumerator StartLoadingScene(string scene)
    {
        // Stops every running DOTween tween before the scene changes.
        DOTween.KillAll();
        GameObject loadingObj = GameObject.Find("loadingObj");
        loadingObj.transform.parent.gameObject.GetComponent<Canvas>().sortingOrder = 10;
        int displayProgress = 0;
        int toProgress = 0;
        AsyncOperation op = SceneManager.LoadSceneAsync(scene);
        // While activation is held back, Unity stops op.progress at 0.9, which is why the loop
        // below waits for 0.9 instead of isDone.
        op.allowSceneActivation = false;

        // This GIF coroutine runs on the shared instance and is not stored in loadingAnimation, so
        // stopLoadingAnimation does not end it.
        getInstance().StartCoroutine(GameObject.Find("loadingObj").transform.Find("loadingImage").GetComponent<GIFHandler>().playLoadingImage());
        loadingObj.transform.Find("loadingStatusText").gameObject.GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("main_loading_connectServer");
        loadingObj.transform.Find("progressText").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingImageBG").gameObject.SetActive(true);
        // Only GamePlayScene gets a book cover background, loaded from Resources by the current
        // book_id. When no sprite exists, the background keeps its current look.
        if (scene.Equals("GamePlayScene"))
        {
            Sprite bookCover = Resources.Load<Sprite>("Images/BookCover/bookCover_" + GameData.bookMasterData.book_id);
            if (bookCover != null)
            {
                loadingObj.transform.Find("loadingImageBG").GetComponent<Image>().DOColor(new Color(255f, 255f, 255f, 255f), 0.5f);
                loadingObj.transform.Find("loadingImageBG").GetComponent<Image>().sprite = bookCover;
            }
        }
        loadingObj.transform.Find("loadingImage").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingStatusText").gameObject.SetActive(true);
        loadingObj.transform.Find("progressbarBG").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingBarMask").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingBarMask/progressbar").gameObject.SetActive(true);

        // Example: at progress 0.45 the target becomes 45, and the inner loop shows 2, 4 … 46, one
        // step per frame, so the shown value can pass the target by one.
        while (!op.isDone && op.progress < 0.9f)
        {
            toProgress = (int)(op.progress * 100);
            while (displayProgress < toProgress)
            {
                displayProgress += 2;
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();
            }
            yield return null;
        }
        // Once loading stops at 0.9, the bar is filled the rest of the way to 100, clamped, before
        // the scene may activate.
        toProgress = 100;
        while (displayProgress < toProgress)
        {
            displayProgress += 2;
            if (displayProgress > 100)
            {
                displayProgress = 100;
            }
            SetLoadingPercentage(loadingObj, displayProgress);
            yield return new WaitForEndOfFrame();
        }
        // Allowing activation lets the operation finish. The coroutine then waits for it and makes
        // the loaded scene the active one.
        op.allowSceneActivation = true;

        loadingObj.transform.Find("progressText").gameObject.SetActive(false);
        loadingObj.transform.Find("loadingBarMask/progressbar").gameObject.SetActive(false);
        yield return op;
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));

    }
    /// <summary>
    /// Takes a fraction from 0 to 1 and looks up the overlay itself.
    /// </summary>
    public static void SetLoadingPercentage(float percentage)
    {
        // Example: 0.374 becomes 37.4; the text shows "37%" through the "0" format, and the bar's
        // x scale becomes 0.374.
        percentage *= 100;
        GameObject loadingObj = GameObject.Find("loadingObj");
        loadingObj.transform.Find("progressText").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_loading_progress") + " " + percentage.ToString("0") + "%";
        loadingObj.transform.Find("loadingBarMask/progressbar").GetComponent<Image>().transform.localScale = new Vector2(percentage / 100, 1);
    }
    #endregion

    /// <summary>
    /// This overload takes a value from 0 to 100. percent is a float, so percent / 100 is not integer
    /// division: 46 gives a bar scale of 0.46.
    /// </summary>
    public static void SetLoadingPercentage(GameObject obj, float percent)
    {
        // percent is joined into the text as it is, so a whole number like 46 reads "46%".
        obj.transform.Find("progressText").GetComponent<TMP_Text>().text = LocalizationManager.instance.GetLocalizedValue("splash_loading_progress") + " " + percent + "%";
        obj.transform.Find("loadingBarMask/progressbar").GetComponent<Image>().transform.localScale = new Vector2(percent / 100, 1);
    }

    #region  multithread
    /// <summary>
    /// progress at or below 80 only animates the shared bar up to that value. Above 80 it fills to
    /// 80, loads the scene, and shows load progress in the last 20 points.
    /// </summary>
    public static IEnumerator multiTaskLoadingScene(string scene, int progress)
    {
        GameObject loadingObj = GameObject.Find("loadingObj");
        int toProgress = 0;
        loadingObj.transform.Find("progressText").gameObject.SetActive(true);
        loadingObj.transform.Find("progressbarBG").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingBarMask").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingBarMask/progressbar").gameObject.SetActive(true);
        if (progress <= 80)
        {
            // Steps by 2 from the shared value, so an odd target is passed by one; a target below
            // the current value draws nothing.
            while (displayProgress < progress)
            {
                displayProgress += 2;
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();

            }
        }
        else
        {
            while (displayProgress < 80)
            {
                displayProgress += 2;
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();
            }
            // The scene load starts only after the bar reaches 80, so the earlier steps cover the
            // caller's own work.
            AsyncOperation op = SceneManager.LoadSceneAsync(scene);
            op.allowSceneActivation = false;

            loadingObj.transform.Find("progressText").gameObject.SetActive(true);
            loadingObj.transform.Find("loadingBarMask/progressbar").gameObject.SetActive(true);

            while (!op.isDone && op.progress < 0.9f)
            {
                // Maps load progress 0 to 0.9 onto 0 to 18 extra points. Example: 0.5 gives 50 / 5
                // = 10, so the bar shows 90. The most before the loop ends is 0.89, which shows
                // 97.
                toProgress = (int)(op.progress * 100) / 5;
                // The value is set directly, not stepped, so this loop runs once for each change
                // in the mapped progress.
                while (displayProgress < 80 + toProgress)
                {
                    displayProgress = 80 + toProgress;
                    SetLoadingPercentage(loadingObj, displayProgress);
                    yield return new WaitForEndOfFrame();
                }
                yield return null;
            }
            toProgress = 100;
            while (displayProgress < toProgress)
            {
                displayProgress += 2;
                if (displayProgress > 100)
                {
                    displayProgress = 100;
                }
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();
            }
            // Same finish as StartLoadingScene: activate, wait for the operation, then set the
            // scene active.
            op.allowSceneActivation = true;
            yield return op;
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene));
        }
    }

    /// <summary>
    /// Same steps as the two-argument overload, but the scene is left waiting to activate. The
    /// caller gets the operation and decides when to set allowSceneActivation.
    /// </summary>
    public static IEnumerator multiTaskLoadingScene(string scene, int progress, Action<AsyncOperation> Callback)
    {
        GameObject loadingObj = GameObject.Find("loadingObj");
        int toProgress = 0;
        loadingObj.transform.Find("progressText").gameObject.SetActive(true);
        loadingObj.transform.Find("progressbarBG").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingBarMask").gameObject.SetActive(true);
        loadingObj.transform.Find("loadingBarMask/progressbar").gameObject.SetActive(true);
        if (progress <= 80)
        {
            while (displayProgress < progress)
            {
                displayProgress += 2;
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();

            }
        }
        else
        {
            while (displayProgress < 80)
            {
                displayProgress += 2;
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();
            }
            AsyncOperation op = SceneManager.LoadSceneAsync(scene);
            op.allowSceneActivation = false;

            loadingObj.transform.Find("progressText").gameObject.SetActive(true);
            loadingObj.transform.Find("loadingBarMask/progressbar").gameObject.SetActive(true);

            while (!op.isDone && op.progress < 0.9f)
            {
                toProgress = (int)(op.progress * 100) / 5;
                while (displayProgress < 80 + toProgress)
                {
                    displayProgress = 80 + toProgress;
                    SetLoadingPercentage(loadingObj, displayProgress);
                    yield return new WaitForEndOfFrame();
                }
                yield return null;
            }
            toProgress = 100;
            while (displayProgress < toProgress)
            {
                displayProgress += 2;
                if (displayProgress > 100)
                {
                    displayProgress = 100;
                }
                SetLoadingPercentage(loadingObj, displayProgress);
                yield return new WaitForEndOfFrame();
            }
            // With no callback, the loaded scene stays pending, because nothing here sets
            // allowSceneActivation to true.
            if (Callback != null)
            {
                Callback(op);
            }
        }
    }


    #endregion
}
