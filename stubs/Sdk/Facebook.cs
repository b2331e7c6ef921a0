// Stand-in for the Facebook SDK login API (not its code). Init succeeds at once and calls back. A
// login attempt answers on the next frame "cancelled, not logged in" - unless a test has set
// FB.StandInLoggedInUserId, the one test-only member: then the attempt answers logged in with that
// user id. LogOut ends the session at once. Nothing here logs a user in by itself.
using System.Collections.Generic;
using SdkStandIn;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result);

    /// <summary>The answer to a login attempt; the scripts read the session through FB and AccessToken.</summary>
    public interface ILoginResult
    {
    }

    public class AccessToken
    {
        private AccessToken(string userId) { UserId = userId; }

        /// <summary>The session's token, or null when nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken => FB.IsLoggedIn ? new AccessToken(FB.SessionUserId) : null;

        public string UserId { get; }
    }

    public static class FB
    {
        /// <summary>
        /// For tests only (null by default). When a test sets a user id, the next login attempt
        /// answers logged in with it. The session lasts while this keeps that value and until LogOut.
        /// </summary>
        public static string StandInLoggedInUserId;

        private static string sessionUserId;

        internal static string SessionUserId => sessionUserId;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn => sessionUserId != null && sessionUserId == StandInLoggedInUserId;

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Debug.Log("[Facebook] Init");
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() => Debug.Log("[Facebook] ActivateApp");

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Debug.Log("[Facebook] LogInWithReadPermissions");
            string userId = StandInLoggedInUserId;
            NextFrame.Run(() =>
            {
                if (userId != null && userId == StandInLoggedInUserId)
                {
                    sessionUserId = userId;
                    Debug.Log("[Facebook] logged in as " + userId);
                }
                else
                {
                    Debug.Log("[Facebook] login cancelled");
                }
                callback?.Invoke(new LoginResult());
            });
        }

        public static void LogOut()
        {
            Debug.Log("[Facebook] LogOut");
            sessionUserId = null;
        }

        private sealed class LoginResult : ILoginResult
        {
        }
    }
}
