/*
 * Pauses a text-processing coroutine for a number of seconds without touching the label or
 * content; a parseable arg string overrides defaultTime for that call.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "DelayProcessor", menuName = "love-life/DelayProcessor", order = 0)]
public class DelayProcessor : TextProcessor
{
    public float defaultTime = 1;

    public override IEnumerator doProcessText(TMP_Text textLabel, string content, object arg = null)
    {
        float delayTime = defaultTime;
        
        // A non-string arg throws on the cast. An unparseable arg keeps defaultTime.
        if (!string.IsNullOrEmpty((string) arg) && !float.TryParse((string) arg, out delayTime))
        {
            delayTime = defaultTime;
        }

        // WaitForSeconds counts scaled time, so the pause follows Time.timeScale.
        yield return new WaitForSeconds(delayTime);
    }
}
