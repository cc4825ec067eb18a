// Stand-in for Android.Views.Animations of Mono.Android: animations are plain no-op objects (no drawing).
namespace Android.Views.Animations
{
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public interface IInterpolator
    {
    }

    public class LinearInterpolator : Java.Lang.Object, IInterpolator
    {
    }

    public class Animation : Java.Lang.Object
    {
        public long Duration { get; set; }
        public IInterpolator Interpolator { get; set; }
        public int RepeatCount { get; set; }
        public RepeatMode RepeatMode { get; set; } = RepeatMode.Restart;
    }

    public class AlphaAnimation : Animation
    {
        public AlphaAnimation(float fromAlpha, float toAlpha)
        {
        }
    }
}
