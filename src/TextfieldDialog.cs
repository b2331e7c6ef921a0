/*
 * A dialog that asks the player to type a name, shown and hidden with a scale tween.
 * DoDialogAction hides a different previous dialog, loads candidate names from a Resources text
 * file, sets the title, and pops the box open with saveKey set to the player-name key. UpdateField
 * filters typed text, and FillWithRandomValue fills the field with one of the loaded names.
 * SubmitData capitalizes the first letter, saves the result with the current book and chapter,
 * clears the field and advances the controller. GetRequiredResource lists each distinct background
 * image used by the given actions.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TextfieldDialog : Dialog
{
    public RectTransform messageBoxRect;
    public InputField textField;
    public TMPro.TMP_Text MessageTitle;

    public string saveKey;

    public float animationDuration;

    public string[] randomTexts;
    // Start is called before the first frame update
    void Start()
    {
        // The box stays hidden until DoDialogAction opens it.
        messageBoxRect.gameObject.SetActive(false);
    }

    public override void HideDialog()
    {
        if (!IsActive) {
            return;
        }
        
        // IsActive is cleared right away, so UpdateField and SubmitData ignore input while the
        // shrink plays. The object is disabled only when the shrink finishes.
        messageBoxRect.DOScale(Vector3.zero, animationDuration).SetEase(Ease.OutCubic).OnComplete(() => {
            messageBoxRect.gameObject.SetActive(false);
        });

        IsActive = false;
    }

    public override void DoDialogAction(DialogActionType dialogAction)
    {

        if (DialogController.Instance != null)
        {
            Dialog previousDialog = DialogController.Instance.PreviousDialog;

            if (previousDialog != null && previousDialog != this)
                DialogController.Instance.PreviousDialog.HideDialog();

        }

        readRandomValue("Language/names_female_en") ;
        MessageTitle.text = dialogAction.content;
        
        // The opening runs only when the dialog is inactive or the box is disabled. If the box is
        // already showing, only the title and the name list refresh.
        if (!IsActive || !messageBoxRect.gameObject.activeSelf)
        {
            saveKey = GameData.GET_PLAYER_NAME_KEY;
            // A shrink still running from HideDialog is stopped, so it cannot close the box again.
            messageBoxRect.DOKill();
            messageBoxRect.gameObject.SetActive(true);
            messageBoxRect.transform.localScale = Vector3.zero;
            messageBoxRect.transform.DOScale(Vector3.one, animationDuration).SetEase(Ease.OutCubic);
            IsActive = true;
        }

    }

    
    void readRandomValue(string filePath="Language/names_female_en")
    {
        TextAsset textDB = Resources.Load<TextAsset>(filePath);

        if (textDB == null)
        {
            Debug.LogError("Cannot find file!");
            return;
        }
         // Trim removes the trailing newline so the list has no empty final entry.
         randomTexts = textDB.text.Trim().Split('\n');
    }

    public void FillWithRandomValue()
    {
        if (randomTexts == null || randomTexts.Length <= 0) {
            return;
        }

        System.Random random = new System.Random();
        // Next() is never negative, so the modulo gives an index from 0 to Length-1. With 10
        // names, 1234 gives index 4.
        int index = random.Next()% randomTexts.Length;

        string randomValue = randomTexts[index];

        // A blank entry leaves the field unchanged.
        if (String.IsNullOrEmpty(randomValue)) {
            return;
        }

        textField.text = randomValue;
    }

    public void UpdateField(string text)
    {
        if (!IsActive) {
            return;
        }

        // Keeps ASCII letters, digits, spaces and Latin characters U+00C0 to U+017E, and then the
        // spaces are removed. "Ana-Marie 2!" becomes "AnaMarie2".
        text = Regex.Replace(text, @"[^a-zA-Z0-9\u00C0-\u017E ]", string.Empty);
        text = text.Replace(" ", string.Empty);
        textField.text = text;
    }

    public void SubmitData()
    {
        SubmitData(textField.text);
    }

    /// <summary>
    /// Submita player data, and update the character database, do Dialog event action
    /// </summary>
    /// <param name="input">Input.</param>
    public void SubmitData(string input)
    {
        if (!IsActive) {
            return;
        }

        // Empty input is ignored and the dialog stays open.
        if (String.IsNullOrEmpty(input)) {
            return;
        }

        // "ana" is saved as "Ana"; the other characters are kept as they are.
        string inputAfter = UppercaseFirst(input);

        // The field is cleared even when no DialogController exists, and in that case nothing is
        // saved.
        textField.text = string.Empty;
        if (DialogController.Instance!=null)
        {
            int bookID = DialogController.Instance.BookID;
            int chapterID = DialogController.Instance.ChapterID;
            GamePlayerPrefs.savePlayerData(saveKey, inputAfter, bookID,chapterID);

            DialogController.Instance.NextAction();
        }
    }

    string UppercaseFirst(string s)
    {
        if (string.IsNullOrEmpty(s))
        {
            return string.Empty;
        }
        char[] a = s.ToCharArray();
        // char.ToUpper uses the current culture.
        a[0] = char.ToUpper(a[0]);
        return new string(a);
    }

    public override System.Collections.Generic.List<ChapterResource> GetRequiredResource(System.Collections.Generic.List<ActionList> dialogs)
    {
        List<ChapterResource> requiredChapterResources = new List<ChapterResource>();

        List<string> bgImages = new List<string>();

        for (int i = 0; i < dialogs.Count; i++)
        {
            // Duplicates are skipped with Contains, so the images keep the order in which they
            // first appear.
            string bgImageID = dialogs[i].action.background.bg_image;
            if (bgImages.Contains(bgImageID))
            {
                continue;
            }
            bgImages.Add(bgImageID);
        }

        for (int i = 0; i < bgImages.Count; i++)
        {
            requiredChapterResources.Add(new ChapterResource(ChapterResourceType.BackgroundImage, bgImages[i]));
        }

        return requiredChapterResources;
    }
}
