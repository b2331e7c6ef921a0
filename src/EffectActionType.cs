/*
 * Serializable effect data: an id, a name and an x/y position.
 */
using UnityEngine;

[System.Serializable]
public class EffectActionType
{
    public int effect_id = 0;
    public string effect_name = "effect_name";
    public float effect_position_x;
    public float effect_position_y;
}
