/// <summary>
/// Serializable scene data; scene_effect_duration defaults to -1.
/// </summary>
[System.Serializable]
public class SceneActionType
{
    public int scene_id;
    public int scene_effect_id;
    public float scene_effect_duration = -1.0f;
}
