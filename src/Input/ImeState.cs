namespace Brivizo.Ime
{
    /// <summary>
    /// Text composition (IME) state of a container; key binds are muted while it composes.
    /// </summary>
    public class ImeState
    {
        public ImeState(GameContainer container)
        {
        }

        /// <summary>
        /// Whether a composition is in progress.
        /// </summary>
        public bool Compositing { get; set; }

        /// <summary>
        /// Whether the IME is in use for this container.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
