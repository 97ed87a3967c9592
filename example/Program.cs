namespace Brivizo.Example
{
    /// <summary>
    /// Starts the example game.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Initializes the framework, then opens the game's window; Run returns when it closes.
        /// </summary>
        public static void Main()
        {
            BrivizoFramework.Init(() => new ExampleGame(800, 600).Run());
        }
    }
}
