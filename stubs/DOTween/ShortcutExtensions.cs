// Stand-in for the DOTween tween library (not its code): the DO... shortcuts on engine components
// that the game's scripts call, and DOKill. Each tween is created on its receiver (the target that
// DOKill and DOTween.Kill match) and moves one value from its current value to the end value.
// DOPunchScale and DOShakePosition end where they started; DOPath passes through its points.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The fixed seed makes every run draw the same sequence of shake directions. DOTween draws
        /// them from Unity's random generator instead, so its shakes differ from run to run.
        /// </summary>
        private static readonly System.Random shakeRandom = new System.Random(12345);

        // ---- Transform --------------------------------------------------------------------------

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return Create(target, duration, () => from = target.localScale, p => target.localScale = Lerp(from, endValue, p, false));
        }

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.localScale.x, p =>
            {
                Vector3 s = target.localScale;
                target.localScale = new Vector3(Lerp(from, endValue, p, false), s.y, s.z);
            });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            return Create(target, duration, () => from = target.position, p => target.position = Lerp(from, endValue, p, false));
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            Vector3 from = default;
            return Create(target, duration, () => from = target.localPosition, p => target.localPosition = Lerp(from, endValue, p, snapping));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.localPosition.x, p =>
            {
                Vector3 v = target.localPosition;
                target.localPosition = new Vector3(Lerp(from, endValue, p, false), v.y, v.z);
            });
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.localPosition.y, p =>
            {
                Vector3 v = target.localPosition;
                target.localPosition = new Vector3(v.x, Lerp(from, endValue, p, snapping), v.z);
            });
        }

        /// <summary>Turns each angle the short way round to the end angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 from = default;
            Vector3 to = endValue;
            return Create(target, duration, () =>
            {
                from = target.localEulerAngles;
                to = new Vector3(from.x + ShortAngle(from.x, endValue.x), from.y + ShortAngle(from.y, endValue.y), from.z + ShortAngle(from.z, endValue.z));
            }, p => target.localEulerAngles = p == 1f ? endValue : Lerp(from, to, p, false));
        }

        /// <summary>Pushes the scale by punch and springs back, vibrato times; ends at the start scale.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            Vector3 from = default;
            float halfCycles = Math.Max(1, vibrato) + 1;
            float backwards = Math.Clamp(elasticity, 0f, 1f);
            return Create(target, duration, () => from = target.localScale, p =>
            {
                if (p == 1f) { target.localScale = from; return; }
                float wave = MathF.Sin(MathF.PI * halfCycles * p) * (1f - p);
                if (wave < 0f) wave *= backwards;
                target.localScale = Lerp(from, Add(from, punch), wave, false);
            });
        }

        /// <summary>Moves the position from where it is through every point of the path, at an even speed.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            Vector3[] samples = null;
            float[] lengths = null;
            return Create(target, duration, () =>
            {
                var points = new List<Vector3> { target.position };
                if (path != null) points.AddRange(path);
                samples = SamplePath(points, pathType == PathType.CatmullRom ? Math.Max(1, resolution) : 1);
                lengths = new float[samples.Length];
                for (int i = 1; i < samples.Length; i++) lengths[i] = lengths[i - 1] + Distance(samples[i - 1], samples[i]);
            }, p => target.position = PointAt(samples, lengths, p));
        }

        /// <summary>Shakes the position in x and y around where it is; ends at the start position.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            Vector3 from = default;
            Vector3[] offsets = null;
            return Create(target, duration, () =>
            {
                from = target.position;
                int n = Math.Max(2, (int)MathF.Round(Math.Max(1, vibrato) * Math.Max(duration, 0.1f)));
                offsets = new Vector3[n + 1];
                float angle = (float)(shakeRandom.NextDouble() * 360.0);
                for (int i = 0; i < n; i++)
                {
                    float size = strength * (fadeOut ? (float)(n - i) / n : 1f);
                    float rad = angle * MathF.PI / 180f;
                    offsets[i] = new Vector3(MathF.Cos(rad) * size, MathF.Sin(rad) * size, 0f);
                    angle += 180f + (float)((shakeRandom.NextDouble() * 2.0 - 1.0) * randomness);
                }
                offsets[n] = new Vector3(0f, 0f, 0f);
            }, p =>
            {
                if (p == 1f) { target.position = from; return; }
                float x = Math.Clamp(p, 0f, 1f) * (offsets.Length - 1);
                int i = Math.Min((int)x, offsets.Length - 2);
                target.position = Lerp(Add(from, offsets[i]), Add(from, offsets[i + 1]), x - i, snapping);
            });
        }

        // ---- UI and other components ------------------------------------------------------------

        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            Vector2 from = default;
            return Create(target, duration, () => from = target.sizeDelta, p =>
                target.sizeDelta = new Vector2(Lerp(from.x, endValue.x, p, snapping), Lerp(from.y, endValue.y, p, snapping)));
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.alpha, p => target.alpha = Lerp(from, endValue, p, false));
        }

        /// <summary>Fades the alpha of an Image, a Text or a TMP_Text.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.color.a, p =>
            {
                Color c = target.color;
                c.a = Lerp(from, endValue, p, false);
                target.color = c;
            });
        }

        /// <summary>Fades the volume.</summary>
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.volume, p => target.volume = Lerp(from, endValue, p, false));
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            Color from = default;
            return Create(target, duration, () => from = target.color, p =>
                target.color = new Color(Lerp(from.r, endValue.r, p, false), Lerp(from.g, endValue.g, p, false),
                    Lerp(from.b, endValue.b, p, false), Lerp(from.a, endValue.a, p, false)));
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            float from = 0f;
            float to = Math.Clamp(endValue, 0f, 1f);
            return Create(target, duration, () => from = target.fillAmount, p => target.fillAmount = Lerp(from, to, p, false));
        }

        public static Tweener DOOrthoSize(this Camera target, float endValue, float duration)
        {
            float from = 0f;
            return Create(target, duration, () => from = target.orthographicSize, p => target.orthographicSize = Lerp(from, endValue, p, false));
        }

        /// <summary>Kills the tweens created on exactly this component (not on others of its GameObject).</summary>
        public static int DOKill(this Component target, bool complete = false) => TweenManager.Kill(target, complete);

        // ---- helpers -----------------------------------------------------------------------------

        private static Tweener Create(object target, float duration, Action startup, Action<float> apply) =>
            TweenManager.Add(new Tweener(target, duration, startup, apply));

        private static float Lerp(float a, float b, float p, bool snapping)
        {
            float v = p == 1f ? b : a + (b - a) * p;
            return snapping ? MathF.Round(v) : v;
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float p, bool snapping) =>
            new Vector3(Lerp(a.x, b.x, p, snapping), Lerp(a.y, b.y, p, snapping), Lerp(a.z, b.z, p, snapping));

        private static Vector3 Add(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        private static float Distance(Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x, dy = b.y - a.y, dz = b.z - a.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        private static float ShortAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Points along the path: the way-points themselves, plus curve points between them.</summary>
        private static Vector3[] SamplePath(List<Vector3> points, int stepsPerSegment)
        {
            var result = new List<Vector3> { points[0] };
            for (int i = 0; i < points.Count - 1; i++)
            {
                Vector3 p1 = points[i], p2 = points[i + 1];
                Vector3 p0 = i > 0 ? points[i - 1] : new Vector3(2 * p1.x - p2.x, 2 * p1.y - p2.y, 2 * p1.z - p2.z);
                Vector3 p3 = i + 2 < points.Count ? points[i + 2] : new Vector3(2 * p2.x - p1.x, 2 * p2.y - p1.y, 2 * p2.z - p1.z);
                for (int s = 1; s <= stepsPerSegment; s++)
                {
                    float t = (float)s / stepsPerSegment;
                    result.Add(s == stepsPerSegment ? p2 : CatmullRom(p0, p1, p2, p3, t));
                }
            }
            return result.ToArray();
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t, t3 = t2 * t;
            float F(float a, float b, float c, float d) =>
                0.5f * (2f * b + (-a + c) * t + (2f * a - 5f * b + 4f * c - d) * t2 + (-a + 3f * b - 3f * c + d) * t3);
            return new Vector3(F(p0.x, p1.x, p2.x, p3.x), F(p0.y, p1.y, p2.y, p3.y), F(p0.z, p1.z, p2.z, p3.z));
        }

        private static Vector3 PointAt(Vector3[] samples, float[] lengths, float p)
        {
            if (samples.Length == 1 || p <= 0f) return samples[0];
            if (p >= 1f) return samples[samples.Length - 1];
            float total = lengths[lengths.Length - 1];
            if (total <= 0f) return samples[samples.Length - 1];
            float d = total * p;
            int i = 1;
            while (i < lengths.Length - 1 && lengths[i] < d) i++;
            float segment = lengths[i] - lengths[i - 1];
            float f = segment > 0f ? (d - lengths[i - 1]) / segment : 1f;
            return Lerp(samples[i - 1], samples[i], f, false);
        }
    }
}
