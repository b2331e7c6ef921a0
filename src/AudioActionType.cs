/// <summary>
/// Serializable data holding one audio name, empty by default.
/// </summary>
[System.Serializable]
public class AudioActionType
{
    public string audio_name=string.Empty;
}
