/*
 * Keeps an ordered stack of GameScreen objects, the last one added being on top, and drives them
 * from the host's timer. Update refreshes the shared InputState once, then updates each screen
 * from top to bottom, while Draw renders them from bottom to top so upper screens paint over lower
 * ones. AddScreen and RemoveScreen load and unload screens and set the touch panel's gestures to
 * those of the top screen. The constructor stores the service provider in a static field that
 * every GameScreen constructor reads, so it must run before any screen is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using JalvoLor.Input;
using JalvoLor.Utils;
using Microsoft.Xna.Framework;
using JalvoLor.Audio;

namespace JalvoLor.ScreenManager
{
    public class ScreenManager
    {
        private List<GameScreen> screens = new List<GameScreen>(); //sreens, which will be updated

        /// <summary>
        /// Iterated instead of screens so that a screen may add or remove screens during Update or
        /// back handling without breaking the loop.
        /// </summary>
        private List<GameScreen> tempScreensList = new List<GameScreen>(); //a copy of sreens, which will be updated

        private GraphicsDevice graphics;

        public GraphicsDevice Graphics { get { return graphics; } }

        private SpriteBatch spriteBatch;

        private InputState inputState;

        private bool isInitialized = false;

        private bool traceEnabled = false;

        private bool traceFPSEnabled = false;

        private static IServiceProvider services;

        public static IServiceProvider Services { get { return services; } }

        private FrameRateCounter fps;

        public bool TraceEnabled { get { return traceEnabled; } set { traceEnabled = value; } }

        public SpriteBatch SpriteBatch { get { return spriteBatch; } }
        public InputState InputState { get { return inputState; } }

        public ScreenManager(GraphicsDevice graphics, IServiceProvider serviceProvider)
        {
			// Static, so each new ScreenManager overwrites it and screens created afterwards use
			// the latest provider.
			services = serviceProvider;

            // No gestures are enabled until the first AddScreen applies that screen's set.
            TouchPanel.EnabledGestures = GestureType.None;

            this.graphics = graphics;
            this.spriteBatch = new SpriteBatch(graphics);
            this.inputState = new InputState();

            fps = new FrameRateCounter(services, graphics);

            // Checked by RemoveScreen before it unloads a screen.
            this.isInitialized = true;
        }

        /// <summary>
        /// Unloads every screen but leaves them all in the stack.
        /// </summary>
        public void UnloadContent()
        {
            foreach (GameScreen screen in screens)
            {
                screen.Unload();
            }
        }

        public void BackButtonPressed(out bool cancelGoBack)
        {
            cancelGoBack = false;

            tempScreensList.Clear();

            foreach (GameScreen screen in screens)
            {
                tempScreensList.Add(screen);
            }

            GameScreen currentScreen;

            // Walks from the top; the first screen that refuses stops the walk and cancels going
            // back. No screen is removed here, and with no screens cancelGoBack stays false.
            while (tempScreensList.Count > 0)
            {
                currentScreen = tempScreensList[tempScreensList.Count - 1];
                tempScreensList.RemoveAt(tempScreensList.Count - 1);


                if (!currentScreen.AllowBack()){
                    cancelGoBack = true;
                    return;
                }
            }
        }

        public void Update(GameTimerEventArgs gameTime)
        {
            this.inputState.Update();

            tempScreensList.Clear();

            foreach (GameScreen screen in screens)
            {
                tempScreensList.Add(screen);
            }

            GameScreen currentScreen;

            // Top screen first; e.g. with [menu, game, pause] the pause screen gets Update and
            // HandleInput, then game, then menu.
            while (tempScreensList.Count > 0)
            {
                currentScreen = tempScreensList[tempScreensList.Count - 1];
                tempScreensList.RemoveAt(tempScreensList.Count - 1);

                currentScreen.Update(gameTime);
                currentScreen.HandleInput(gameTime);

            }

            if (traceEnabled)
                TraceScreens();

            if (traceFPSEnabled)
                fps.Update(gameTime);


            // Runs once per frame after all screens have been updated.
            AudioManager.Instance.Update();

        }

        private void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in screens)
            {
                screenNames.Add(screen.GetType().Name);

            }

            Console.WriteLine("Screens: " + string.Join(", ", screenNames));
        }

        public void Draw(GameTimerEventArgs gameTime)
        {
            // Screens begin and end their own SpriteBatch passes; the manager draws nothing itself
            // except the optional frame-rate text, which comes last and so sits on top.
            foreach (GameScreen screen in screens)
            {
                screen.Draw(gameTime);
            }

            if (traceFPSEnabled)
                fps.Draw();
        }


        public void AddScreen(GameScreen screen)
        {
            // The manager is linked before LoadContent so the screen's shortcuts work while
            // loading, and the screen joins the stack only after loading returns, so an exception
            // in LoadContent leaves it out.
            screen.ScreenManager = this;
            screen.LoadContent();
            screens.Add(screen);

            // The new screen is now on top, so its gestures replace those of the screen below.
            TouchPanel.EnabledGestures = screen.EnabledGestures;

        }

        public void RemoveScreen(GameScreen screen)
        {
            if (isInitialized)
            {
                screen.Unload();
                screen.Content.Unload();
            }

            screens.Remove(screen);
            // Also removing it from the snapshot stops a screen removed mid-Update from getting
            // Update or HandleInput later in the same pass.
            tempScreensList.Remove(screen);

            // With no screens left, the touch panel keeps whatever gestures were last set.
            if (screens.Count > 0) TouchPanel.EnabledGestures = screens[screens.Count - 1].EnabledGestures;
        }


        /// <summary>
        /// Returns a copy, so callers changing the array do not change the stack.
        /// </summary>
        public GameScreen[] GetScreens() { return screens.ToArray(); }
    }
}
