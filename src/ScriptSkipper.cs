/*
 * Debug panel that shows DialogController's total action count and current index. It refreshes the
 * index label only when the index changes.
 */
using UnityEngine;
using UnityEngine.UI;


public class ScriptSkipper : MonoBehaviour {

    public DialogController DialogController;

    public Text RowCountLabel;
    public Text CurrentRowLabel;

    // -999 means undefined state
    private int actionListIndex = -999;

	// Use this for initialization
	void Start () {
        this.RowCountLabel.text = this.DialogController.TotalActionCount.ToString();
    }
	
	// Update is called once per frame
	void Update () {
        var index = this.DialogController.CurrentActionIndex;
        if (index != actionListIndex)
        {
            this.actionListIndex = index;
            this.CurrentRowLabel.text = this.actionListIndex.ToString();
        }
    }


    public void JumpScript(string id_string)
    {
        int id;
        // The id is parsed only to reject non-numeric input; the original string is what gets
        // passed on.
        if (!int.TryParse(id_string, out id))
        {
            return;
        }
        this.DialogController.GoToActionByIndex(id_string);

    }
}
