/// <summary>
/// Serializable data holding a single integer music_id field.
/// </summary>
[System.Serializable]
public class MusicActionType
{
    public int music_id;
}
