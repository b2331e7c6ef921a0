// Stand-in for the DOTween tween library (not its code): the ease curves the game names, written
// from the usual ease formulas. Each maps elapsed/duration (0..1) to progress (0 at the start, 1 at
// the end; Back overshoots in between).
using System;

namespace DG.Tweening
{
    internal static class EaseCurves
    {
        private const float BackC1 = 1.70158f;
        private const float BackC3 = BackC1 + 1f;

        public static float Evaluate(Ease ease, float t)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutCubic: return Out(t, 3);
                case Ease.OutExpo: return 1f - MathF.Pow(2f, -10f * t);
                case Ease.OutBack:
                {
                    float u = t - 1f;
                    return 1f + BackC3 * u * u * u + BackC1 * u * u;
                }
                default: return Out(t, 2);
            }
        }

        private static float Out(float t, int power) => 1f - MathF.Pow(1f - t, power);
    }
}
