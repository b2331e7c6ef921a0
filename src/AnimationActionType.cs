/*
 * Serializable animation action data: an id, speed, duration and x/y position.
 */
using UnityEngine;

[System.Serializable]
public class AnimationActionType
{
    public int animation_id = 0;
    public int animation_speed;
    public int animation_duration = 0;
    public float animation_position_x;
    public float animation_position_y;
}
