/*
 * Detects whether the user's key count went up while the app was away, and requests a
 * HeartRecoverDialog popup if so. The count is saved to PlayerPrefs on pause and on quit, then
 * compared on start and on resume after GameData updates its timer. The first instance persists
 * across scenes, and later instances remove themselves.
 */
using UnityEngine;

public class HeartRecoveryCheck : MonoBehaviour
{
    private static HeartRecoveryCheck instance;

    void Awake()
    {
        // persist
        if (instance == null)
        {
            DontDestroyOnLoad(this);
            instance = this;
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
        }
    }

    // Use this for initialization
    void Start()
    {
        CheckRecovery();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveKeyAmount();
        }
        else
        {
            CheckRecovery();
        }
    }

    void OnApplicationQuit()
    {
        SaveKeyAmount();
    }

    public void SaveKeyAmount()
    {
        PlayerPrefs.SetInt("PREVIOUS_KEY_AMOUNT", GameData.getInstance().getUserKey());
    }

    public void CheckRecovery()
    {
        // The timer update runs before the current count is read, so the comparison uses the count
        // after that update.
        GameData.instance.UpdateTimer();
        GameData gameData = GameData.getInstance();
        int oldKeyAmount = gameData.getUserKey();
        if (gameData != null) {
            // With nothing saved, the current amount is the fallback, so no popup is shown.
            oldKeyAmount = PlayerPrefs.GetInt("PREVIOUS_KEY_AMOUNT", oldKeyAmount);
        }

        // Example: a saved count of 2 and a current count of 5 request the popup; equal or lower
        // counts do nothing.
        if (oldKeyAmount < gameData.getUserKey()) {
            EventCenterExtension.RaiseEvent(
                this,
                EventNames.RequestPopup,
                typeof(HeartRecoverDialog)
            );
        }
    }
}
