/*
 * Drives the screen manager with screens that append a line to a shared log on each overridden
 * call, so the order of calls can be compared as a list of strings. The last screen added is on
 * top and sets TouchPanel.EnabledGestures. Update visits the screens top first, calling Update
 * then HandleInput on each. Draw visits them bottom first. Exiting a screen unloads it and its
 * content. The frame-rate counter is checked pixel for pixel against a hand-drawn reference.
 */
using System.Collections.Generic;
using System.IO;
using JalvoLor.ScreenManager;
using JalvoLor.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    [Collection("Game")]
    public class ScreenManagerTests
    {
        private readonly GameFixture game;

        public ScreenManagerTests(GameFixture game) => this.game = game;

        class LoggingScreen : GameScreen
        {
            private readonly string name;
            private readonly List<string> log;
            /// <summary>
            /// Back is what AllowBack returns. The test flips it to make one screen refuse the back
            /// button.
            /// </summary>
            public bool Back = true;

            public LoggingScreen(string name, List<string> log, GestureType gestures)
            {
                this.name = name;
                this.log = log;
                // Each screen brings its own gestures. The test checks that the top screen's
                // gestures are the ones in effect on the TouchPanel.
                EnabledGestures = gestures;
            }

            public override void LoadContent() => log.Add(name + " load");
            public override void Update(GameTimerEventArgs gameTime) => log.Add(name + " update");
            public override void HandleInput(GameTimerEventArgs gameTime) => log.Add(name + " input");
            public override void Draw(GameTimerEventArgs gameTime) => log.Add(name + " draw");
            public override bool AllowBack() => Back;
            public override void Unload() => log.Add(name + " unload");
        }

        /// <summary>
        /// A separate type name gives the trace output a second name to list, "TopScreen".
        /// </summary>
        class TopScreen : LoggingScreen
        {
            public TopScreen(List<string> log) : base("top", log, GestureType.Pinch) { }
        }

        [Fact]
        public void ScreensAreStackedUpdatedDrawnAndRemoved()
        {
            var manager = new ScreenManager(game.Device, game.Game.Services);
            var log = new List<string>();
            var bottom = new LoggingScreen("bottom", log, GestureType.Tap);
            var top = new TopScreen(log);

            manager.AddScreen(bottom);
            manager.AddScreen(top);
            Assert.Same(manager, top.ScreenManager);
            Assert.Equal(GestureType.Pinch, TouchPanel.EnabledGestures);
            Assert.Equal(new GameScreen[] { bottom, top }, manager.GetScreens());

            log.Clear();
            manager.Update(GameFixture.Elapsed(16));
            manager.Draw(GameFixture.Elapsed(16));
            // The top screen is updated and handles input before the bottom screen. The bottom
            // screen is drawn first, so the top screen is drawn over it.
            Assert.Equal(new[] { "top update", "top input", "bottom update", "bottom input", "bottom draw", "top draw" }, log);

            manager.BackButtonPressed(out bool cancel);
            Assert.False(cancel);
            bottom.Back = false;
            manager.BackButtonPressed(out cancel);
            // Once the bottom screen refuses, cancel is true even though the top screen still
            // allows going back.
            Assert.True(cancel);

            var console = new StringWriter();
            var original = System.Console.Out;
            // Console output is redirected to capture the trace. It is restored in finally so that
            // later tests do not write into this StringWriter.
            System.Console.SetOut(console);
            try
            {
                manager.TraceEnabled = true;
                manager.Update(GameFixture.Elapsed(16));
            }
            finally
            {
                System.Console.SetOut(original);
            }
            Assert.Contains("LoggingScreen, TopScreen", console.ToString());

            log.Clear();
            Xnb.Texture("screen_texture", 1, 1, Color.White);
            // The asset is prepared through the fixture's Xnb helper, then loaded through the top
            // screen's own Content manager.
            var texture = top.Content.Load<Texture2D>("screen_texture");
            top.ExitScreen();
            Assert.Equal(new[] { "top unload" }, log);
            // Exiting the screen must dispose what its Content loaded, put the bottom screen's Tap
            // gestures back, and remove the screen from the stack.
            Assert.True(texture.IsDisposed);
            Assert.Equal(GestureType.Tap, TouchPanel.EnabledGestures);
            Assert.Equal(new GameScreen[] { bottom }, manager.GetScreens());
            manager.UnloadContent();
            Assert.Equal(new[] { "top unload", "bottom unload" }, log);
        }

        [Fact]
        public void FrameRateCounterShowsTheDrawsOfTheLastSecond()
        {
            var counter = new FrameRateCounter(game.Game.Services, game.Device);
            // Three draws are followed by 1200 ms of updates. The counter is expected to then show
            // "fps: 3".
            for (int i = 0; i < 3; i++)
                game.Draw(counter.Draw, 480, 40);
            counter.Update(GameFixture.Elapsed(600));
            counter.Update(GameFixture.Elapsed(600));

            var shown = game.Draw(counter.Draw, 480, 40);

            var font = new ContentManager(game.Game.Services, "Content").Load<SpriteFont>("StandardAssets/Fonts/SmallFont");
            // The reference draws the text in black at (220,10) and again in white 2 pixels lower
            // right. The counter's output must equal it exactly.
            var expected = game.DrawSprites(batch =>
            {
                batch.DrawString(font, "fps: 3", new Vector2(220, 10), Color.Black);
                batch.DrawString(font, "fps: 3", new Vector2(222, 12), Color.White);
            }, 480, 40);
            Assert.Contains(Color.White, shown);
            Assert.Equal(expected, shown);
        }
    }
}
