/*
 * Serializable data for one image choice: prefab object id, jump target, dependency key and value,
 * gem cost, and an optional custom layout position.
 */
using UnityEngine;

[System.Serializable]
public class ImageChoice {
    public int choice_id;
    public int choice_obj_id;
    public int choice_type_id;
    public int choice_data_id;
    public int choice_next_desc_id = 10;
    public string choice_dependent_key = string.Empty;
    public string choice_dependent_value = string.Empty;
    public int gem;
    public bool is_player = true;
    //custom tag
    public bool useCustomPosition;
    public int positionX;
    public int positionY;
}
