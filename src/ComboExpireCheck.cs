/*
 * Shows a countdown for a time-limited combo offer and switches two lists of scene objects between
 * available and unavailable. On enable it checks PlayerPrefs once and caches the expiry time. Each
 * frame while the combo is available, it recomputes the whole seconds left against UTC now and
 * refreshes the label. Once the count reaches zero, it re-checks availability and flips the
 * objects. The static checks read PlayerPrefs directly, so other code can call them without an
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ComboExpireCheck : MonoBehaviour
{
    public TMPro.TMP_Text timerText;
    [SerializeField]
    private bool comboAvailable;
    DateTime expireTime;
    public List<GameObject> ComboAvailableObjects = new List<GameObject>();
    public List<GameObject> ComboUnavailableObjects = new List<GameObject>();

    private void OnEnable()
    {
        comboAvailable = CheckCombo();
        SetObjectActive(comboAvailable);
        if (comboAvailable)
            expireTime = GetExpireTime();
    }

    // Update is called once per frame
    void Update()
    {
        if (comboAvailable)
        {
            // The cast truncates toward zero, so 90.7 seconds left becomes 90 and the label reads
            // 0d0h1m30s left.
            int totalSecond = (int)(expireTime.Subtract(DateTime.UtcNow).TotalSeconds);
            UpdateTimerText(totalSecond);
            if (totalSecond <= 0)
            {
                comboAvailable = CheckCombo();
                SetObjectActive(comboAvailable);
            }
        }
    }

    void SetObjectActive(bool comboAvailable)
    {
        foreach (var item in ComboAvailableObjects)
            item.SetActive(comboAvailable);
        foreach (var item in ComboUnavailableObjects)
            item.SetActive(!comboAvailable);
    }

    public void UpdateTimerText(int countdown)
    {
        if (timerText != null)
        {
            // Splits seconds into units: 93784 gives 1 day, 2 hours, 3 minutes and 4 seconds,
            // shown as 1d2h3m4s left.
            int days = countdown / (24 * 3600);
            int hours = (countdown % (24 * 3600)) / 3600;
            int minutes = (countdown % 3600) / 60;
            int seconds = (countdown % 3600) % 60;
            string timerText = string.Empty;
            if (days >= 0)
                timerText += string.Format("{0:D}d", days);
            if (hours >= 0)
                timerText += string.Format("{0:D}h", hours);
            if (minutes >= 0)
                timerText += string.Format("{0:D}m", minutes);
            if (seconds >= 0)
                timerText += string.Format("{0:D}s", seconds);
            timerText += " left";
            this.timerText.text = timerText;
        }
    }

    public static DateTime GetExpireTime()
    {
        DateTime savedTime;
        // If the key is missing or cannot be parsed, TryParse leaves savedTime at
        // DateTime.MinValue, and CheckCombo then treats the combo as already expired.
        DateTime.TryParse(PlayerPrefs.GetString(GameData.GAME_DATA_FIRST_TIME_COMBO_EXPIRETIME_KEY, string.Empty), out savedTime);
        return savedTime;
    }

    public static bool CheckCombo()
    {
        // The combo counts as available only once the first-time out-of-resource flag is no longer
        // "true" and the saved expiry is still in the future.
        bool isFirst = PlayerPrefs.GetString(GameData.GAME_DATA_FIRST_TIME_OUT_OF_RESOURCE_KEY, "true").Equals("true");
        return (!isFirst && DateTime.UtcNow.CompareTo(GetExpireTime()) < 0);
    }
}
