/*
 * Serializable data for one text choice: label, jump target, dependency key and value, gem cost,
 * timer and percentage defaulting to -1.
 */
using UnityEngine;

[System.Serializable]
public class TextChoice {
    public int choice_id;
    public int choice_next_desc_id = 10;
    public string choice_dependent_key = string.Empty;
    public string choice_dependent_value = string.Empty;
    public int gem;
    public string choice_content = "choice_content";
    public int timer = -1;
    public float percentage = -1;
}
