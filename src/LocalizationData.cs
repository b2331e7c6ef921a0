/// <summary>
/// A language table as stored in the language files: {"items":[{"key":..,"value":..}]}.
/// </summary>
[System.Serializable]
public class LocalizationData
{
    public LocalizationItem[] items;
}

[System.Serializable]
public class LocalizationItem
{
    public string key;
    public string value;
}
