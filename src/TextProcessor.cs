/*
 * Abstract asset base for text effects; each subclass implements doProcessText as a coroutine
 * acting on a TMP label.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public abstract class TextProcessor : ScriptableObject
{
    public string RespondingTag;
    
    public abstract IEnumerator doProcessText(TMP_Text textLabel, string content, object arg = null);
}
