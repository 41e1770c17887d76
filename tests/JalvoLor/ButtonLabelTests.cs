/*
 * Exercises the button and label widgets against the shared game fixture. Touch input is built as
 * an InputState and fed to Update, then the test checks the resulting status, the Clicked count
 * and the sound flag. Each widget is drawn offscreen through the fixture, and single pixels of the
 * returned row-major colour array are compared. The button test is one long sequence in which each
 * step starts from the state the previous Update left, so reordering its steps changes what is
 * being tested.
 */
using System;
using System.Linq;
using JalvoLor.Audio;
using JalvoLor.Input;
using JalvoLor.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    /// <summary>
    /// The Game collection makes xunit run this class one after another with the other classes in
    /// it. That matters because these tests change process-wide state such as
    /// AudioManager.Instance.SoundOn and TouchPanel.EnabledGestures.
    /// </summary>
    [Collection("Game")]
    public class ButtonLabelTests
    {
        private readonly GameFixture game;
        private readonly SpriteFont font;

        public ButtonLabelTests(GameFixture game)
        {
            this.game = game;
            // The font is loaded through a new ContentManager rooted at "Content" that uses the
            // game's service provider.
            font = new ContentManager(game.Game.Services, "Content").Load<SpriteFont>("StandardAssets/Fonts/SmallFont");
        }

        /// <summary>
        /// Both touches are placed at the same point. The second touch is dropped while state2 is
        /// left at its Invalid default, so a call with one id gives a one-touch collection.
        /// </summary>
        static InputState Touch(int id, TouchLocationState state, float x, float y, int id2 = 0, TouchLocationState state2 = TouchLocationState.Invalid)
        {
            var touches = new[] { new TouchLocation(id, state, new Vector2(x, y)), new TouchLocation(id2, state2, new Vector2(x, y)) };
            return new InputState { TouchState = new TouchCollection(touches.Where(t => t.State != TouchLocationState.Invalid).ToArray()) };
        }

        /// <summary>
        /// The left pixel is red and the right pixel is lime. The tests pass the rectangle
        /// (0,0,1,1) as the up image and (1,0,1,1) as the down image, so a pixel's colour shows
        /// which state was drawn.
        /// </summary>
        Texture2D UpDownTexture()
        {
            var texture = new Texture2D(game.Device, 2, 1);
            texture.SetData(new[] { Color.Red, Color.Lime });
            return texture;
        }

        /// <summary>
        /// The target is width by 100 pixels, and the result is indexed y * width + x. With the
        /// default width, 30 * 100 + 30 is pixel (30,30), which lies inside the button rectangle
        /// spanning 10 to 50.
        /// </summary>
        Color[] Draw(Action<SpriteBatch> draw, int width = 100) => game.DrawSprites(draw, width, 100);

        [Fact]
        public void ButtonClicksWhenTheHeldFingerLiftsInside()
        {
            // 44100 bytes of 16-bit mono samples at 22050 Hz is 22050 samples, which is one second
            // of silence.
            var sound = new SoundEffect(new byte[44100], 22050, AudioChannels.Mono);
            var button = new Button(sound, UpDownTexture(), new Rectangle(0, 0, 1, 1), new Rectangle(1, 0, 1, 1), new Rectangle(10, 10, 40, 40), game.Device);
            int clicks = 0;
            button.Clicked += (s, e) => clicks++;
            AudioManager.Instance.SoundOn = true;
            try
            {
                button.Update(Touch(3, TouchLocationState.Pressed, 20, 20));
                Assert.Equal(Button.ButtonStatus.Down, button.Status);
                Assert.Equal(Color.Lime, Draw(button.Draw)[30 * 100 + 30]);
                // The same finger, id 3, is moved outside the rectangle. The status drops to Up
                // while the finger is still held.
                button.Update(Touch(3, TouchLocationState.Moved, 90, 90));
                Assert.Equal(Button.ButtonStatus.Up, button.Status);
                // Finger 3 is lifted back inside the rectangle. This still counts as a click even
                // though the finger left the rectangle on the way.
                button.Update(Touch(3, TouchLocationState.Released, 20, 20));
                Assert.Equal(Button.ButtonStatus.Clicked, button.Status);
                Assert.Equal(1, clicks);
                Assert.True(AudioManager.Instance.SoundPlaying);
            }
            finally
            {
                // Sound is switched off in finally so that a failed assert does not leave it on
                // for the other tests.
                AudioManager.Instance.SoundOn = false;
            }

            // A press inside followed by a release outside gives no click and leaves the status
            // Up.
            button.Update(Touch(4, TouchLocationState.Pressed, 20, 20));
            button.Update(Touch(4, TouchLocationState.Released, 90, 90));
            Assert.Equal(Button.ButtonStatus.Up, button.Status);

            // Fingers 5 and 6 are pressed together. Lifting finger 6 while finger 5 moves keeps
            // the button Down, and the click only comes when finger 5 lifts.
            button.Update(Touch(5, TouchLocationState.Pressed, 20, 20, 6, TouchLocationState.Pressed));
            button.Update(Touch(6, TouchLocationState.Released, 20, 20, 5, TouchLocationState.Moved));
            Assert.Equal(Button.ButtonStatus.Down, button.Status);
            button.Update(Touch(5, TouchLocationState.Released, 20, 20));
            Assert.Equal(2, clicks);
            Assert.Equal(Color.Lime, Draw(button.Draw)[30 * 100 + 30]);
            button.Update(new InputState());
            Assert.Equal(Color.Red, Draw(button.Draw)[30 * 100 + 30]);
            // A grey tint of 128 scales red 255 to 255 * 128 / 255 = 128, so the expected colour
            // is (128,0,0).
            Assert.Equal(new Color(128, 0, 0), Draw(b => button.Draw(b, new Color(128, 128, 128)))[30 * 100 + 30]);

            button.Enabled = false;
            button.Update(Touch(7, TouchLocationState.Pressed, 20, 20));
            Assert.Equal(Button.ButtonStatus.Up, button.Status);
            // While disabled, the press is ignored and the pixel at (30,30) reads black.
            Assert.Equal(Color.Black, Draw(button.Draw)[30 * 100 + 30]);

            // a finger lifted while the button is disabled does not keep it from the next press
            button.Enabled = true;
            button.Update(Touch(8, TouchLocationState.Pressed, 20, 20));
            button.Enabled = false;
            button.Update(Touch(8, TouchLocationState.Released, 20, 20));
            button.Enabled = true;
            button.Update(Touch(9, TouchLocationState.Pressed, 20, 20));
            Assert.Equal(Button.ButtonStatus.Down, button.Status);
        }

        [Fact]
        public void ButtonWithoutSubscriberOrWithCaption()
        {
            // This button is built without a sound and gets no Clicked subscriber. A full tap
            // inside it leaves the status Up, not Clicked.
            var silent = new Button(UpDownTexture(), new Rectangle(0, 0, 1, 1), new Rectangle(1, 0, 1, 1), new Rectangle(10, 10, 40, 40), game.Device);
            silent.Update(Touch(1, TouchLocationState.Pressed, 20, 20));
            silent.Update(Touch(1, TouchLocationState.Released, 20, 20));
            Assert.Equal(Button.ButtonStatus.Up, silent.Status);

            // The expected colours show that blue is the caption colour drawn in the up state and
            // yellow the one drawn after a press.
            var captioned = new Button(game.Solid(Color.Black), new Rectangle(0, 0, 1, 1), new Rectangle(0, 0, 1, 1), new Rectangle(0, 0, 480, 100), font, "OK", 1f, Color.Blue, Color.Yellow, game.Device);
            Assert.Contains(Color.Blue, Draw(captioned.Draw, 480));
            captioned.Update(Touch(1, TouchLocationState.Pressed, 240, 50));
            // A white tint passes the yellow caption colour through unchanged.
            Assert.Contains(Color.Yellow, Draw(b => captioned.Draw(b, Color.White), 480));
        }

        [Fact]
        public void LabelWrapsSplitsAndAligns()
        {
            // The width fits "wide wide" plus 2 pixels. The first line therefore wraps before its
            // third word, and the explicit newline starts "narrow", giving three lines.
            int width = (int)(font.MeasureString("wide wide").X + 2);
            var label = new Label(font, "wide wide wide\nnarrow", Color.White, new Rectangle(0, 0, width, 100), 1f);

            Assert.Equal(3, label.LinesCount);
            Assert.Equal(3 * font.LineSpacing, label.Height);

            label.Text = new string('m', 30);
            // The 30 letters have no space to break at. The expected count is the total width
            // divided by the label width, rounded up, and one extra line is allowed for room lost
            // at the breaks.
            int pieces = (int)Math.Ceiling(font.MeasureString(label.Text).X / width);
            Assert.InRange(label.LinesCount, pieces, pieces + 1);

            // a glyph wider than the label goes on a line of its own
            var narrow = System.Threading.Tasks.Task.Run(() => new Label(font, "mm", Color.White, new Rectangle(0, 0, 2, 100), 1f).LinesCount);
            // The Task.Run and the 5 second wait keep a wrap loop that never ends from hanging the
            // test run.
            Assert.True(narrow.Wait(5000));
            Assert.Equal(2, narrow.Result);

            label.Text = "one";
            // Each tuple gives the column range that the lit pixels of "one" must fall in for its
            // alignment: the left half, the middle half or the right half of the label width.
            foreach (var (alignment, left, right) in new[] { (Label.TextAlignment.Left, 0, width / 2), (Label.TextAlignment.Center, width / 4, width * 3 / 4), (Label.TextAlignment.Right, width / 2, width) })
            {
                label.Alignment = alignment;
                var pixels = Draw(label.Draw);
                // The target is 100 pixels wide here, so i % 100 is the column of pixel i.
                var lit = Enumerable.Range(0, 100 * 100).Where(i => pixels[i] != Color.Black).Select(i => i % 100).ToArray();
                Assert.NotEmpty(lit);
                Assert.InRange(lit.Min(), left, right);
                // The maximum column may exceed the range by one pixel.
                Assert.InRange(lit.Max(), left, right + 1);
            }
        }
    }
}
