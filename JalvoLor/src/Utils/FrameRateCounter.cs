/*
 * Measures and shows frames per second. Draw counts each rendered frame, while Update, driven by
 * elapsed game time, copies that count into the displayed rate once per second and restarts it.
 * The label is drawn twice, two pixels apart, as a black shadow under white text, using a private
 * SpriteBatch and a font loaded through its own ContentManager.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace JalvoLor.Utils
{
    public class FrameRateCounter
    {
        private ContentManager content;

        private SpriteBatch spriteBatch;

        private SpriteFont spriteFont;

        private int frameRate = 0;

        private int frameCounter = 0;

        private TimeSpan elapsedTime = TimeSpan.Zero;

        private StringBuilder fpsString = new StringBuilder();

        public FrameRateCounter(IServiceProvider services, GraphicsDevice graphics)
        {
            content = new ContentManager(services, "Content");

            spriteBatch = new SpriteBatch(graphics);
            spriteFont = content.Load<SpriteFont>("StandardAssets/Fonts/SmallFont");
        }

        public void Update(GameTimerEventArgs gameTime)
        {
            elapsedTime += gameTime.ElapsedTime;

            // Only one second is subtracted, so the remainder carries into the next interval
            // instead of being lost; e.g. 1.02 s elapsed leaves 0.02 s toward the next reading.
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                elapsedTime -= TimeSpan.FromSeconds(1);
                frameRate = frameCounter;
                frameCounter = 0;
            }
        }

        public void Draw()
        {
            // Counted here rather than in Update, because draws can happen less often than updates
            // when the hardware falls behind.
            frameCounter++;

            // Cleared and refilled each frame so the label always shows the count of the last
            // completed second.
            fpsString.Clear();

            fpsString.Append("fps: ").Append(this.frameRate);

            spriteBatch.Begin();

            spriteBatch.DrawString(spriteFont, fpsString, new Vector2(220, 10), Color.Black);

            spriteBatch.DrawString(spriteFont, fpsString, new Vector2(222, 12), Color.White);

            spriteBatch.End();
        }
    }
}
