// Stand-in for the Firebase Analytics SDK (not its code): events are written to the log only.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) =>
            Debug.Log("[Analytics] " + name);

        public static void LogEvent(string name, string parameterName, string parameterValue) =>
            Debug.Log("[Analytics] " + name + " " + parameterName + "=" + parameterValue);

        public static void LogEvent(string name, string parameterName, int parameterValue) =>
            Debug.Log("[Analytics] " + name + " " + parameterName + "=" + parameterValue);
    }
}
