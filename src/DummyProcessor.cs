/*
 * Appends content to the label at once, with no animation or argument handling, then yields a
 * single frame before the coroutine ends.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "DummyProcessor", menuName = "love-life/DummyProcessor", order = 0)]
public class DummyProcessor : TextProcessor
{
    public override IEnumerator doProcessText(TMP_Text textLabel, string content, object arg = null)
    {
        textLabel.text += content;
        yield return null;
    }
}
