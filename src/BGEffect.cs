/*
 * Serializable effect data: an id, a name and an x/y position.
 */
using UnityEngine;

[System.Serializable]
public class BGEffect
{
    public int effect_id = 0;
    public string effect_name = "effect_name";
    public float effect_position_x;
    public float effect_position_y;
}
