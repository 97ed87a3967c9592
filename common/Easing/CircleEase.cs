using System;

namespace Brivizo.Easing
{
    /// <summary>
    /// Easing along a quarter circle.
    /// </summary>
    public class CircleEase
    {
        /// <summary>
        /// Circular ease-out: steep at 0, flat at 1.
        /// </summary>
        public static readonly CircleEase Out = new CircleEase(EaseMode.Out);

        readonly EaseMode mode;

        /// <summary>
        /// Creates a circular easing for a mode.
        /// </summary>
        public CircleEase(EaseMode mode)
        {
            this.mode = mode;
        }

        static double EaseIn(double t)
        {
            return 1 - Math.Sqrt(1 - t * t);
        }

        /// <summary>
        /// Maps t in 0..1 to the eased value in 0..1.
        /// </summary>
        public double Ease(double t)
        {
            switch (mode)
            {
            case EaseMode.In:
                return EaseIn(t);
            case EaseMode.Out:
                return 1 - EaseIn(1 - t);
            default:
                return t < 0.5 ? EaseIn(2 * t) / 2 : 1 - EaseIn(2 - 2 * t) / 2;
            }
        }
    }
}
