// Stand-in for the Google Mobile Ads SDK (not its code): the hidden GameObject "[GoogleMobileAds]"
// (made on first use, kept across scene loads) whose coroutines raise the ad events one frame
// apart on the main thread. When it is destroyed (the world is reset), pending events are dropped,
// and the next use makes a new one. Compiled into the game's assembly, so System types are
// written in full.
namespace GoogleMobileAds.Api
{
    internal sealed class StandInAdRunner : UnityEngine.MonoBehaviour
    {
        private static StandInAdRunner current;

        internal static StandInAdRunner Current
        {
            get
            {
                if (current == null)
                {
                    var go = new UnityEngine.GameObject("[GoogleMobileAds]");
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    current = go.AddComponent<StandInAdRunner>();
                }
                return current;
            }
        }

        /// <summary>Runs each step on its own later frame, while alive() holds.</summary>
        internal static void Steps(System.Func<bool> alive, params System.Action[] steps) =>
            Current.StartCoroutine(Run(alive, steps));

        private static System.Collections.IEnumerator Run(System.Func<bool> alive, System.Action[] steps)
        {
            foreach (System.Action step in steps)
            {
                yield return null;
                if (!alive()) yield break;
                step();
            }
        }
    }
}
