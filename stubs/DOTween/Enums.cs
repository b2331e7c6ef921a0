// Stand-in for the DOTween tween library (not its code): the ease, path and callback types the
// game's scripts name.
namespace DG.Tweening
{
    /// <summary>Called by a tween when it completes, or by a delayed call.</summary>
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, OutCubic, OutExpo, OutBack }

    /// <summary>How DOPath joins its way-points: straight lines or a smooth curve through them.</summary>
    public enum PathType { Linear, CatmullRom }

    /// <summary>How a path tween would orient its target; the stand-in moves only, so this is not used.</summary>
    public enum PathMode { Full3D, Sidescroller2D }
}
