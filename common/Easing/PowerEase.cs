using System;

namespace Brivizo.Easing
{
    /// <summary>
    /// Easing along t raised to a power (2 is quadratic).
    /// </summary>
    public class PowerEase
    {
        readonly double power;
        readonly EaseMode mode;

        /// <summary>
        /// Creates a power easing.
        /// </summary>
        public PowerEase(double power, EaseMode mode)
        {
            this.power = power;
            this.mode = mode;
        }

        double EaseIn(double t)
        {
            return Math.Pow(t, power);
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
