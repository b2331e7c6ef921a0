/*
 * Runs a name entry field that holds at most 12 characters and loads one candidate name per line
 * from a Resources text asset. FillWithRandomValue puts a random candidate into the field, and
 * UpdateField strips the text down to letters and digits. SubmitData saves the name with its first
 * letter capitalised, loads the script row that follows the current action, and destroys this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

public class InputNameDialogHandler : MonoBehaviour
{
    private UnityEngine.UI.InputField nameInputField;
    public string saveKey;
    public string saveValue;
    public string[] randomTexts;

    void Start()
    {
        nameInputField = gameObject.GetComponent<UnityEngine.UI.InputField>();
        nameInputField.characterLimit = 12;
        readRandomValue("Language/names_female_en");
    }

    private void readRandomValue(string filePath = "Language/names_female_en") {
        TextAsset namesFile = Resources.Load<TextAsset>(filePath);

        if (namesFile == null) {
            Debug.LogError("Cannot find file!");
        }
        else {
            // Trim removes the outer whitespace first, so a final newline does not add an empty
            // last entry.
            randomTexts = namesFile.text.Trim().Split('\n');
        }
    }

    public void FillWithRandomValue() {
        if (randomTexts != null && randomTexts.Length > 0) {
            System.Random r = new System.Random();
            // r.Next() is never negative, so the modulo stays in range: 7 % 3 gives index 1.
            string tempName = randomTexts[ r.Next() % randomTexts.Length ];
            if (string.IsNullOrEmpty(tempName)) {
                return;
            }
            nameInputField.text = tempName;
        }
    }

    public void UpdateField() {
        string fieldText = nameInputField.text;
        // "Ann-Marie 2" becomes "AnnMarie2", because the regex keeps spaces and the next line then
        // removes them.
        fieldText = System.Text.RegularExpressions.Regex.Replace(fieldText, @"[^a-zA-Z0-9 ]", string.Empty);
        fieldText = fieldText.Replace(" ", string.Empty);
        nameInputField.text = fieldText;
    }

    public void SubmitData(InputField input)
    {
        if (string.IsNullOrEmpty(input.text)) {
            return;
        }
        
        string save = this.UppercaseFirst(input.text);
        if (input.text.Length > 0) {
            GamePlayerPrefs.savePlayerData(GameData.GET_PLAYER_NAME_KEY , save);
            nameInputField.text = string.Empty;
            // Loads the row named by the current action's next_des_id, so the script moves on once
            // the name is stored.
            ScriptFileController.getInstance().loadRowByID(ScriptFileController.getInstance().masterData.actionList[ScriptFileController.getInstance().getActionListIndex()].next_des_id);
            Destroy(this.gameObject);
        } else if (input.text.Length == 0)
        {
            Debug.Log("Main Input Empty");
        }
    }

    private string UppercaseFirst(string s) {
        if (string.IsNullOrEmpty(s)) {
            return string.Empty;
        }
        char[] a = s.ToCharArray();
        // Only the first character changes: "amy" becomes "Amy".
        a[0] = char.ToUpper(a[0]);
        return new string(a);
    }
}
