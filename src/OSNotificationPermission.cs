using UnityEngine;

#if UNITY_IOS
#endif

public enum OSNotificationPermission {
  NotDetermined = 0,
  Denied = 1,
  Authorized = 2
}
