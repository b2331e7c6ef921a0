// Stand-in for the DOTween tween library (not its code): the static DOTween.Kill / KillAll and
// DOVirtual.DelayedCall.
namespace DG.Tweening
{
    public static class DOTween
    {
        /// <summary>Kills the tweens created on exactly this object, without OnComplete unless complete is true.</summary>
        public static int Kill(object targetOrId, bool complete = false) => TweenManager.Kill(targetOrId, complete);

        /// <summary>Kills every tween, without OnComplete.</summary>
        public static int KillAll() => TweenManager.KillAll();
    }

    public static class DOVirtual
    {
        /// <summary>Calls back once after the delay; by default the delay ignores Time.timeScale.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = new Tweener(null, delay, null, null) { ignoreTimeScale = ignoreTimeScale, ease = Ease.Linear };
            t.onComplete = callback;
            return TweenManager.Add(t);
        }
    }
}
