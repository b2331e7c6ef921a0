/// <summary>
/// A story key of an action: a row jump, a saved value or a dress-up choice.
/// </summary>
[System.Serializable]
public class KeyDataActionType
{
    public string data_key = string.Empty;
    public string data_value = string.Empty;
}
