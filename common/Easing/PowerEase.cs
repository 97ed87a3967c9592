using System;

namespace Brivizo.Easing
{
    /// <summary>
    /// Easing along t raised to a power (2 is quadratic).
    /// </summary>
    public class PowerEase : EaseCurve
    {
        readonly double power;

        /// <summary>
        /// Creates a power easing.
        /// </summary>
        public PowerEase(double power, EaseMode mode) : base(mode)
        {
            this.power = power;
        }

        protected override double EaseIn(double t)
        {
            return Math.Pow(t, power);
        }
    }
}
