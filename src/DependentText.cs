/*
 * Serializable text entry: ids, a gem count, a key/value pair and content, with defaults.
 */
using UnityEngine;

[System.Serializable]
public class DependentText
{
    public int text_id = 0;
    public int gem = 0;
    public int text_next_desc_id = 10;
    public string dependent_key = string.Empty;
    public string dependent_value = string.Empty;
    public string text_content = "choice_content";
}
