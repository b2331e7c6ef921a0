/// <summary>
/// Serializable class with no fields; JsonUtility writes an instance as an empty object.
/// </summary>
[System.Serializable]
//====================================================================================================
public class EventData
{

}
