// Stand-in for the DOTween tween library (not its code): the ease, path and callback types the
// game's scripts name. Ease keeps the library's member names and numbering because scene data
// stores it as a number.
namespace DG.Tweening
{
    /// <summary>Called by a tween when it completes, or by a delayed call.</summary>
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash,
        INTERNAL_Zero, INTERNAL_Custom
    }

    /// <summary>How DOPath joins its way-points: straight lines or a smooth curve through them.</summary>
    public enum PathType { Linear, CatmullRom }

    /// <summary>How a path tween would orient its target; the stand-in moves only, so this is not used.</summary>
    public enum PathMode { Full3D, Sidescroller2D }
}
