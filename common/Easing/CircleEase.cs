using System;

namespace Brivizo.Easing
{
    /// <summary>
    /// Easing along a quarter circle.
    /// </summary>
    public class CircleEase : EaseCurve
    {
        /// <summary>
        /// Circular ease-out: steep at 0, flat at 1.
        /// </summary>
        public static readonly CircleEase Out = new CircleEase(EaseMode.Out);

        /// <summary>
        /// Creates a circular easing for a mode.
        /// </summary>
        public CircleEase(EaseMode mode) : base(mode)
        {
        }

        protected override double EaseIn(double t)
        {
            return 1 - Math.Sqrt(1 - t * t);
        }
    }
}
