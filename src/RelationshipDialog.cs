/*
 * Shows a short notice that slides down from y 400 to 0, stays for showDuration seconds, then
 * slides back up and hides. The notice does not hold the story. DoDialogAction hands the active
 * slot back to the previous dialog and advances to the next action right away. A new notice
 * arriving while one is shown slides the old one out first, then brings the box back with the new
 * text and restarts the hide timer. GetRequiredResource lists each action's background once.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class RelationshipDialog : Dialog {
    public RectTransform MessageBoxRect; //聊天對話框
    public TMP_Text MessageText;         //說話內容
    public float animationDuration;      //進場動畫時間
    public float showDuration = 6;       //提示訊息顯示時間

    /// <summary>
    /// The pending auto-hide. Only the most recent notice's timer is kept running.
    /// </summary>
    private Coroutine hideCoroutine;

    void Start()
    {
        MessageBoxRect.gameObject.SetActive(false);
    }

    /// <summary>
    /// 關閉提示框動畫
    /// </summary>
    public override void HideDialog()
    {
        if (IsActive == false)
        {
            return;
        }

        MessageBoxRect.transform.DOLocalMoveY(400, animationDuration, true).SetEase(Ease.OutCubic).OnComplete(()=> {
            MessageBoxRect.gameObject.SetActive(false);
        });
        IsActive = false;
    }

    /// <summary>
    /// 播放提示消息跑馬燈
    /// </summary>
    public override void DoDialogAction(DialogActionType dialogAction)
    {
        if(DialogController.Instance != null)
        {
            // The notice does not become the active dialog, so the dialog shown before it remains
            // the one in charge.
            DialogController.Instance.ActiveDialog = DialogController.Instance.PreviousDialog;
        }

        // A slide still running (the last notice hiding, or sliding out for another) is stopped, so
        // its completion cannot hide this notice or show an older one over it.
        MessageBoxRect.transform.DOKill();
        if (IsActive == false)
        {
            showDialog(dialogAction.content);
            IsActive = true;
        }
        else
        {
            MessageBoxRect.transform.DOLocalMoveY(400, animationDuration, true).SetEase(Ease.OutCubic).OnComplete(() => {
                showDialog(dialogAction.content);
            });
        }
        

        if (DialogController.Instance != null)
        {
            DialogController.Instance.NextAction();
        }

        // Stopping the old timer keeps an earlier notice from hiding the new one early. With
        // showDuration 6, notices at 0 s and 4 s hide at 10 s.
        if (hideCoroutine != null)
        {
            StopCoroutine(hideCoroutine);
        }

        hideCoroutine = StartCoroutine( hideDelay(showDuration));
    }

    private IEnumerator hideDelay(float time)
    {
        yield return new WaitForSeconds(time);
        // HideDialog returns early if the notice was already hidden.
        HideDialog();
    }

    private void showDialog(string content)
    {
        MessageText.text = content;
        MessageBoxRect.gameObject.SetActive(true);
        // Every entry starts from y 400, even when the box was not fully slid out.
        MessageBoxRect.transform.localPosition = new Vector3(0,400,0);
        
        // 執行進場動畫
        MessageBoxRect.transform.DOLocalMoveY(0, animationDuration, true).SetEase(Ease.OutCubic);
    }

    public override List<ChapterResource> GetRequiredResource (List<ActionList> dialogs)
    {
        List<ChapterResource> requiredResourceList = new List<ChapterResource>();
        
        List<string> bgImageList = new List<string>();

        // Each action's background name is added once, in first-seen order.
        for (int i = 0; i < dialogs.Count; i++)
        {
            string bgImageName = dialogs[i].action.background.bg_image;
            if (bgImageList.Contains(bgImageName))
            {
                continue;
            }
            bgImageList.Add(bgImageName);
        }


        for (int i = 0; i < bgImageList.Count; i++)
        {
            requiredResourceList.Add(new ChapterResource(ChapterResourceType.BackgroundImage, bgImageList[i]));
        }

        return requiredResourceList;
    }
}
