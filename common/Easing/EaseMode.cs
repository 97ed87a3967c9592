namespace Brivizo.Easing
{
    /// <summary>
    /// Which end of the range an easing curve shapes.
    /// </summary>
    public enum EaseMode
    {
        /// <summary>
        /// Starts slowly.
        /// </summary>
        In,
        /// <summary>
        /// Ends slowly.
        /// </summary>
        Out,
        /// <summary>
        /// Starts and ends slowly.
        /// </summary>
        InOut,
    }
}
