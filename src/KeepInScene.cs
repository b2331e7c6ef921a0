using UnityEngine;

/// <summary>
/// Keeps this object across scene loads; DontDestroyOnLoad only applies to a root GameObject.
/// </summary>
public class KeepInScene : MonoBehaviour
{

    // Use this for initialization
    void Awake()
    {
        DontDestroyOnLoad(transform.gameObject);
    }

    // Update is called once per frame
    void Update()
    {

    }
}
