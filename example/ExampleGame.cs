using System;
using Brivizo.Audio;

namespace Brivizo.Example
{
    /// <summary>
    /// A short example game: draws a sprite and a line of text with the FPS, plays a sound on
    /// Space and closes on Escape.
    /// </summary>
    public class ExampleGame : GameContainer
    {
        const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        SpriteBatch spriteBatch;
        AudioManager sounds;
        Texture sprite;
        SpriteFont font;
        Sound tone;
        double angle;

        /// <summary>
        /// Creates the game with a window of the given size.
        /// </summary>
        public ExampleGame(int width, int height) : base(width, height)
        {
            Title = "Brivizo example";
            // Update and Render run at most once per TimeStep (a sixtieth of a second).
            IsFixedTimeStep = true;
        }

        /// <summary>
        /// Space plays the sound and Escape closes the window. Key-down events come from
        /// Input.ProcessInput and catch every press, even one shorter than a frame.
        /// </summary>
        public override void BindKeys()
        {
            Input.OnKeyDown += e =>
            {
                if (e.Key.Code == (int)Key.Space)
                {
                    tone.Play();
                }
                else if (e.Key.Code == (int)Key.Escape)
                {
                    Close();
                }
            };
        }

        /// <summary>
        /// Starts loading the content; each asset is ready once the loop has finalized it.
        /// </summary>
        public override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            sounds = new AudioManager(AudioContext);
            // Content/sprite.png: a 32x32 RGBA ball with a white band, written by a short script;
            // Content/tone.ogg: one second of a 440 Hz tone (the tests' tone.ogg).
            sprite = Content.LoadTexture("sprite.png");
            font = Content.LoadFont(FontFile);
            // Sounds are named without extension; the audio platform adds the one it plays.
            tone = Content.LoadSound("tone", sounds);
        }

        /// <summary>
        /// Pumps the input, which raises the key events, and turns the sprite.
        /// </summary>
        public override void Update(TimeSpan gameTime, TimeSpan elapsed)
        {
            Input.ProcessInput(gameTime);
            angle += elapsed.TotalSeconds;
        }

        /// <summary>
        /// Draws the sprite and the text.
        /// </summary>
        public override void Render(TimeSpan gameTime, TimeSpan elapsed)
        {
            GraphicsDevice.Clear(new Color(40, 44, 52, 255));

            if (sprite.Ready)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(sprite, new RectangleF(Width / 2 - 32, Height / 2 - 32, 64, 64), Color.White, (float)angle, new Vector2(32, 32));
                spriteBatch.End();
            }

            if (font.Ready)
            {
                font.Draw(string.Format("FPS: {0}  -  Space: play sound, Escape: quit", FPS), 20, new Vector2(20, 40), Color.White);
            }
        }

        /// <summary>
        /// Frees the sprite batch and the sound manager with the container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                spriteBatch?.Dispose();
                sounds?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
