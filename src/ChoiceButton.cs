/*
 * Handles a story choice button. A click on an unpaid choice that costs gems goes through
 * doPayGem, which checks connectivity, shows a connecting indicator and asks the server to record
 * the purchase; the success codes then reach doChoice. doChoice logs an analytics event, saves any
 * dependent key for the book and chapter, and moves the dialog to NextDesID.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;

public class ChoiceButton : MonoBehaviour {
    public int ChoiceBookID;
    public int ChoiceChapterID;
    public int ChoiceDesID;
    public int NextDesID;
    public string DependentKey;
    public string DependentValue;
    [SerializeField]
    int requiredGem;
    public int RequiredGem
    {
        get 
        {
            return requiredGem;
        }
        set 
        {
            requiredGem = value;
            // Setting the value through the property keeps the label in step; assigning the
            // serialized field directly does not.
            updateGemLabel ();
        }
    }

    public string APIActionType;
    public string APIActionContent;
    [SerializeField]
    bool paidedChoice;
    public bool PaidedChoice 
    {
        get 
        {
            return paidedChoice;
        }
        set
        {
            paidedChoice = value;
            updateGemLabel ();
        }
    }
    [SerializeField]
    TMP_Text gemLabel;

    public void OnClick()
    {
        Debug.Log("CLICK!");
        // Example: RequiredGem 5 on an unpaid choice pays first. RequiredGem 0, or a choice
        // already paid, goes straight to doChoice.
        if(RequiredGem > 0 && !PaidedChoice)
        {
            doPayGem();
        }
        else
        {
            doChoice ();
        }
    }

    protected virtual void doPayGem()
    {
        // If the connectivity check fails, the method stops here. The check is handed a lambda
        // that calls doPayGem again.
        if(	!GameObject.Find ("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler> ().isConnectingToInternet(()=>doPayGem()) )
        {
            return;
        }

        StartCoroutine(LoadingSceneHandler.showConnectingToServer (true));
        if(requiredGem <= 0)
        {
            Debug.LogError("WHAT HAVE YOU DONE");
            doChoice();
            return;
        }
        // In the editor with no account data, payment is simulated: the indicator is hidden, the
        // sound plays and the choice proceeds without a server call.
        if(Application.isEditor && GameData.accountData == null)
        {
            Debug.Log("Now You Pay " + RequiredGem + " gems!");
            StartCoroutine(LoadingSceneHandler.showConnectingToServer (false));
            SoundEffectHandler.Instance.PlaySoundEffectByIndex(0);
            doChoice();
            return;
        }
        API_UpdateUserAction.Call (ChoiceBookID, ChoiceChapterID, APIActionType, APIActionContent, RequiredGem, (string result)=>{
            StartCoroutine(LoadingSceneHandler.showConnectingToServer (false));

            API_UpdateUserAction.Response re = JsonUtility.FromJson<API_UpdateUserAction.Response>(result);
            // When parsing gives null, the choice is not taken.
            if (re == null) { return; }

            switch(re.result_code)
            {
                case "102":
                GameObject.Find ("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler> ().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"),result);
                break;
                case "103":
                EventCenterExtension.RaiseEvent(this,EventNames.NotEnoughGem, null);
                break;
                case "104":
                EventCenterExtension.RaiseEvent(this,EventNames.NotEnoughKey, null);
                break;
                case "200":
                GameData.instance.removeUserGemData(RequiredGem);
                FirebaseAnalytics.LogEvent("daily_consume_item", "diamond", RequiredGem);
                 // Code 200 deducts the gems locally and logs the spend, then shares the 201 path.
                 // Code 201 records the action and takes the choice without deducting gems.
                 goto case "201";
                case "201":
                SoundEffectHandler.Instance.PlaySoundEffectByIndex(0);
                GameData.getInstance().addNewActionToAccountData(APIActionType, APIActionContent, RequiredGem);
                doChoice ();
                EventCenterExtension.RaiseEvent(this,EventNames.CurrencyValueUpdated, null);
                break;
            }
        },(string error)=>{
            // A request error only opens the disconnection warning, and the choice is not taken.
            GameObject.Find("DialogCanvas/WarningDialog").GetComponent<WarningDialogHandler>().warningDialogOpen(LocalizationManager.instance.GetLocalizedValue("common_warning_title"),LocalizationManager.instance.GetLocalizedValue("common_warning_disconServer"));
        });
    }

    protected void doChoice()
    {
        // The event value joins book, chapter and action content. Example: book 2, chapter 7 and
        // content A give b2_c7_A.
        FirebaseAnalytics.LogEvent("choice", APIActionType, "b" + ChoiceBookID + "_c" + ChoiceChapterID + "_" + APIActionContent);

        if(!string.IsNullOrEmpty(DependentKey))
        {
            GamePlayerPrefs.savePlayerData(DependentKey, DependentValue, ChoiceBookID, ChoiceChapterID);
        }
        DialogController.Instance.GoToActionByID(NextDesID);
    }

    private void updateGemLabel()
    {
        if (gemLabel == null) { return; }

        if (PaidedChoice) {
            // A paid choice shows 0 on its label, whatever RequiredGem holds.
            gemLabel.text = "0";
        } else {
            gemLabel.text = RequiredGem.ToString ();
        }
    }
}
