using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "RolloutCharacterProcessor", menuName = "love-life/RolloutCharacterProcessor", order = 0)]
public class RolloutCharacterProcessor : TextProcessor
{
    [Tooltip("Character Per Second")]
    public float defaultSpeed;
    /// <summary>
    /// Appends content and reveals it at speed characters per second, starting after the existing
    /// text. An unparseable, zero or negative arg keeps the default speed.
    /// </summary>
    public override IEnumerator doProcessText(TMP_Text textLabel, string content, object arg = null)
    {
        float speed = defaultSpeed;
        if (!string.IsNullOrEmpty((string) arg) && (!float.TryParse((string) arg, out speed) || speed <= 0))
        {
            speed = defaultSpeed;
        }

        textLabel.ForceMeshUpdate();
        int originalMaxVisiableCharacterValue = textLabel.maxVisibleCharacters;
        float showingCharacterCount = textLabel.textInfo.characterCount;
        // Visibility is capped at the old count, so new text starts hidden.
        textLabel.maxVisibleCharacters = textLabel.textInfo.characterCount;
        textLabel.text += content;
        textLabel.ForceMeshUpdate();

        int totalCharacterCount = textLabel.textInfo.characterCount;

        while (showingCharacterCount < totalCharacterCount)
        {
            textLabel.maxVisibleCharacters = (int) showingCharacterCount;
            // At 30 per second and 60 fps, 15 characters take 0.5 s. A default speed left at 0
            // shows the rest at once.
            showingCharacterCount += speed > 0 ? Time.deltaTime * speed : totalCharacterCount;
            if (showingCharacterCount < 0)
            {
                showingCharacterCount = 0;
            }

            yield return null;
        }

        // The appended text stays; only the visible limit is restored.
        textLabel.maxVisibleCharacters = originalMaxVisiableCharacterValue;
    }
}
