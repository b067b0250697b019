// Stand-in for Xamarin.Forms: animations without time: a committed animation jumps to its end value at once.
using System;

namespace Xamarin.Forms
{
    public interface IAnimatable { }

    public class Easing
    {
        public static readonly Easing Linear = new Easing();
    }

    public class Animation
    {
        private readonly Action<double> _callback;
        private readonly double _end;
        private readonly Action _finished;

        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null, Action finished = null)
        {
            _callback = callback;
            _end = end;
            _finished = finished;
        }

        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null,
            Action<double, bool> finished = null, Func<bool> repeat = null)
        {
            _callback?.Invoke(_end);
            _finished?.Invoke();
            finished?.Invoke(_end, false);
        }
    }

    public static class AnimationExtensions
    {
        /// <summary>
        /// Always false here, as no animation keeps running; Xamarin.Forms returns true when it
        /// aborts a running one.
        /// </summary>
        public static bool AbortAnimation(this IAnimatable self, string handle) => false;
    }
}
