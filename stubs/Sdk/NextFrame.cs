// Stand-in helper shared by the SDK stand-ins of this project (not code of any SDK): answers that
// a real SDK gives asynchronously are delivered on the next frame from a hidden GameObject named
// "[Sdk]" that survives scene loads. When that object is destroyed (the world is reset), pending
// answers are dropped, and the next answer creates a new one.
using System.Collections;
using UnityEngine;

namespace SdkStandIn
{
    internal sealed class NextFrame : MonoBehaviour
    {
        private static NextFrame runner;

        /// <summary>Runs the action on the next frame, on the main thread.</summary>
        internal static void Run(System.Action action)
        {
            if (runner == null)
            {
                var go = new GameObject("[Sdk]");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<NextFrame>();
            }
            runner.StartCoroutine(Later(action));
        }

        private static IEnumerator Later(System.Action action)
        {
            yield return null;
            action();
        }
    }
}
