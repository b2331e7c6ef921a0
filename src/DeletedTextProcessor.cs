/*
 * Shows appended text character by character, then erases it again, leaving the label as it was.
 * The arg string can override both speeds. The label is measured before and after the content is
 * appended, so the two loops know where the old text ends and where the new text ends. Both text
 * and maxVisibleCharacters are restored at the end.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "DeletedTextProcessor", menuName = "love-life/DeletedTextProcessor", order = 0)]
public class DeletedTextProcessor : TextProcessor
{
    [Tooltip("Character Per Second")] public float defaultShowSheed;
    [Tooltip("Character Per Second")] public float defaultDeleteSpeed;
    
    public override IEnumerator doProcessText(TMP_Text textLabel, string content, object arg = null)
    {
        float showSpeed = defaultShowSheed;
        float deleteSpeed = defaultDeleteSpeed;
        
        if (!string.IsNullOrEmpty((string) arg))
        {
            string[] speedArg = ((string)arg).Split(',');

            // Speeds are overridden only by two comma-separated values, for example "20,40". An
            // unparseable, zero or negative part keeps its default.
            if (speedArg != null && speedArg.Length >= 2)
            {
                if (!float.TryParse(speedArg[0], out showSpeed) || showSpeed <= 0) showSpeed = defaultShowSheed;
                if (!float.TryParse(speedArg[1], out deleteSpeed) || deleteSpeed <= 0) deleteSpeed = defaultDeleteSpeed;
            }
        }

        // Refreshes textInfo so characterCount matches the current text rather than the last
        // rendered frame.
        textLabel.ForceMeshUpdate();
        string originalText = textLabel.text;
        int originalMaxVisiableCharacterValue = textLabel.maxVisibleCharacters;
        // Counts rendered characters, so rich-text tags in the text are not included.
        int originalCharacterCount = textLabel.textInfo.characterCount;
        float showingCharacterCount = originalCharacterCount;
        
        // Caps visibility at the old length so the appended content starts hidden.
        textLabel.maxVisibleCharacters = originalCharacterCount;
        textLabel.text += content;
        textLabel.ForceMeshUpdate();
        
        // Example: 10 old characters plus 30 appended gives 40; the first loop counts up from 10
        // to 40, and the second counts back down to 10.
        int totalCharacterCount = textLabel.textInfo.characterCount;

        while (showingCharacterCount < totalCharacterCount)
        {
            textLabel.maxVisibleCharacters = (int)showingCharacterCount;
            // At 20 per second and 60 fps, 30 characters take about 1.5 s. A default speed left at
            // 0 shows the rest at once, as the loop below then deletes it at once.
            showingCharacterCount += showSpeed > 0 ? Time.deltaTime * showSpeed : totalCharacterCount;
            if (showingCharacterCount<0)
            {
                showingCharacterCount = 0;
            }
            yield return null;
        }
        while (showingCharacterCount > originalCharacterCount)
        {
            textLabel.maxVisibleCharacters = (int)showingCharacterCount;
            showingCharacterCount -= deleteSpeed > 0 ? Time.deltaTime * deleteSpeed : showingCharacterCount;
            if (showingCharacterCount<originalCharacterCount)
            {
                showingCharacterCount = originalCharacterCount;
            }
            yield return null;
        }

        // Restoring the saved text removes the appended content entirely.
        textLabel.text = originalText;
        textLabel.maxVisibleCharacters = originalMaxVisiableCharacterValue;
    }
}
