/*
 * Hosts the sample: it sets a 480 by 800 back buffer, lets the mouse act as touch input, and
 * passes each frame's update and draw to a ScreenManager holding one BunnyScreen. The Escape key
 * acts as the back button.
 */
using System;
using JalvoLor.ScreenManager;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace BunnyExample
{
    /// <summary>The host: a 480x800 portrait window that drives the ScreenManager; the mouse acts as touch.</summary>
    public class ExampleGame : Game
    {
        private ScreenManager screenManager;

        public ExampleGame()
        {
            // The GraphicsDeviceManager is not stored; the Game keeps it as a service.
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 480, PreferredBackBufferHeight = 800 };
            IsMouseVisible = true;
        }

        protected override void Initialize()
        {
            base.Initialize();
            TouchPanel.EnableMouseTouchPoint = true;
            TouchPanel.EnableMouseGestures = true;
            screenManager = new ScreenManager(GraphicsDevice, Services);
            screenManager.AddScreen(new BunnyScreen());
        }

        protected override void Update(GameTime gameTime)
        {
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
            {
                // This runs on every frame the key is held, and the game exits unless a screen
                // cancels.
                screenManager.BackButtonPressed(out bool cancel);
                if (!cancel)
                    Exit();
            }
            screenManager.Update(new GameTimerEventArgs(gameTime.ElapsedGameTime));
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.CornflowerBlue);
            screenManager.Draw(new GameTimerEventArgs(gameTime.ElapsedGameTime));
            base.Draw(gameTime);
        }

        public static void Main()
        {
            using (var game = new ExampleGame())
                game.Run();
        }
    }
}
