// Stand-in for the DOTween tween library (not its code): the tween objects and the chain methods
// SetEase, SetDelay and OnComplete. A tween reads its start value when it starts (after its
// delay), moves towards its end value each frame, applies the final value, then calls OnComplete
// once.
using System;

namespace DG.Tweening
{
    /// <summary>Base of every tween; the scripts only chain on it.</summary>
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float delayElapsed;
        internal float elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool ignoreTimeScale;
        internal bool started;
        internal bool active = true;
        internal TweenCallback onComplete;

        /// <summary>Reads the start value.</summary>
        internal abstract void Startup();

        /// <summary>Sets the target's value for an eased progress (1 = the final value).</summary>
        internal abstract void Apply(float progress);

        /// <summary>Advances by one frame's time; completes when the duration is used up.</summary>
        internal void Advance(float step)
        {
            if (delayElapsed < delay)
            {
                delayElapsed += step;
                if (delayElapsed < delay) return;
                step = delayElapsed - delay;
            }
            if (!started)
            {
                started = true;
                Startup();
            }
            elapsed += step;
            if (elapsed >= duration)
            {
                Complete();
                return;
            }
            Apply(EaseCurves.Evaluate(ease, elapsed / duration));
        }

        /// <summary>Applies the final value, removes the tween, then calls OnComplete once.</summary>
        internal void Complete()
        {
            if (!active) return;
            active = false;
            TweenManager.Remove(this);
            if (!started)
            {
                started = true;
                Startup();
            }
            Apply(1f);
            onComplete?.Invoke();
        }

        /// <summary>Stops the tween where it is, without OnComplete.</summary>
        internal void Kill()
        {
            if (!active) return;
            active = false;
            TweenManager.Remove(this);
        }
    }

    /// <summary>A tween of one value of one target.</summary>
    public sealed class Tweener : Tween
    {
        private readonly Action startup;
        private readonly Action<float> apply;

        internal Tweener(object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = Math.Max(0f, duration);
            this.startup = startup;
            this.apply = apply;
        }

        internal override void Startup() => startup?.Invoke();

        internal override void Apply(float progress) => apply?.Invoke(progress);
    }

    /// <summary>The chain methods; each returns the same tween, so they combine in any order.</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null) t.delay = Math.Max(0f, delay);
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }
    }
}
