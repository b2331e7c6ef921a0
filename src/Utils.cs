using UnityEngine;

/// <summary>
/// Shared enums and small helpers.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Values are the story's dialog type_id; each Dialog in a scene answers one of them.
    /// </summary>
    public enum DIALOG_TYPE
    {
        PLAYER = 0,
        OTHER = 1,
        ASIDE = 2,
        BACKGROUND = 3,
        IMAGE_CHOICE = 4,
        RELATIONSHIP = 5,
        INPUT_NAME = 6,
        COMPLETE = 8,
        IM_CHAT = 9,
        CG_INTERACTIVE = 10
    }

    public enum VIDEO_REWARD_TYPE
    {
        chapter_start,
        continue_chapter,
        daily_reward,
        double_up
    }

    /// <summary>
    /// The platform_type sent with every request.
    /// </summary>
    public static string getDeviceType()
    {
        return Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
    }

    public static bool checkInternetConnection()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
}
