namespace Brivizo.Easing
{
    /// <summary>
    /// An easing built from its ease-in curve: Out mirrors it and InOut joins the two halves.
    /// </summary>
    public abstract class EaseCurve
    {
        readonly EaseMode mode;

        protected EaseCurve(EaseMode mode)
        {
            this.mode = mode;
        }

        /// <summary>
        /// The ease-in curve, t in 0..1 to 0..1.
        /// </summary>
        protected abstract double EaseIn(double t);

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
