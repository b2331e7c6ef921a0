// Stand-in for the DOTween tween library (not its code): the list of running tweens and the hidden
// object that advances them. The first tween creates a GameObject named "[DOTween]" that survives
// scene loads; its Update advances every tween by Time.deltaTime (Time.unscaledDeltaTime for
// tweens that ignore the time scale). When that object is destroyed, all tweens go with it and the
// next tween creates a new one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    internal static class TweenManager
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenRunner runner;

        internal static T Add<T>(T tween) where T : Tween
        {
            EnsureRunner();
            tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween) => tweens.Remove(tween);

        /// <summary>Advances a copy of the list, so callbacks may start, kill or complete tweens.</summary>
        internal static void Tick(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) continue;
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.Kill();
                    continue;
                }
                try
                {
                    t.Advance(t.ignoreTimeScale ? unscaledDeltaTime : deltaTime);
                }
                catch (Exception e)
                {
                    t.Kill();
                    Debug.LogError("DOTween: a tween or its OnComplete threw: " + e);
                }
            }
        }

        /// <summary>Kills the tweens created on exactly this target, or completes them when asked.</summary>
        internal static int Kill(object target, bool complete)
        {
            if (target == null) return 0;
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active || !ReferenceEquals(t.target, target)) continue;
                count++;
                if (complete) t.Complete();
                else t.Kill();
            }
            return count;
        }

        internal static int KillAll()
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) continue;
                count++;
                t.active = false;
            }
            tweens.Clear();
            return count;
        }

        internal static void RunnerDestroyed(DOTweenRunner destroyed)
        {
            if (!ReferenceEquals(runner, destroyed)) return;
            runner = null;
            KillAll();
        }

        private static void EnsureRunner()
        {
            if (runner != null) return;
            // A runner that is gone without its OnDestroy leaves tweens of a world that no longer exists.
            if (!ReferenceEquals(runner, null)) KillAll();
            var go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<DOTweenRunner>();
        }
    }

    /// <summary>The hidden component on "[DOTween]".</summary>
    internal sealed class DOTweenRunner : MonoBehaviour
    {
        private void Update() => TweenManager.Tick(Time.deltaTime, Time.unscaledDeltaTime);

        private void OnDestroy() => TweenManager.RunnerDestroyed(this);
    }
}
