/*
 * Disables vSync and sets the target frame rate from TargetFPS.
 */
using UnityEngine;

public class FPSLock : MonoBehaviour
{
    public int TargetFPS = 60;

    void Awake()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = TargetFPS;
    }
}
