/*
 * Base for every screen on the stack kept by ScreenManager. AddScreen links the screen to its
 * manager and then calls LoadContent, the manager's Update calls Update and then HandleInput on
 * each screen every frame, and the manager's Draw calls Draw. AllowBack is asked when the back
 * button is pressed, and Unload runs when the screen is removed. Each screen owns a ContentManager
 * rooted at the "Content" folder, built from the manager's static services. The SpriteBatch,
 * InputState and GraphicsDevice shortcuts read through the linked manager, so they work only once
 * the screen has been added.
 */
using JalvoLor.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace JalvoLor.ScreenManager
{
    /// <summary>
    /// the base class for all game-screens
    /// </summary>
    public abstract class GameScreen
    {
        /// <summary> the content-manager for all things related to this screen,
        /// is unloaded after a screen was unloaded, cannot be used after that!
        /// </summary>
        private ContentManager content;

        /// <returns>the content-manager</returns>
        public ContentManager Content { get { return content; } }

        /// <summary> the screen-manager linked to this screen </summary>
        private ScreenManager screenManager;

        /// <returns> the screen-manager linked to this screen </returns>
        public ScreenManager ScreenManager
        {
            get { return screenManager; }
            // Set by ScreenManager.AddScreen before it calls LoadContent; until then this is null,
            // and the SpriteBatch, InputState and GraphicsDevice shortcuts have no manager to read
            // from.
            internal set { screenManager = value; }
        }

        /// <summary> shortcut for <see cref="ScreenManager.SpriteBatch"/> </summary>
        public SpriteBatch SpriteBatch { get { return this.ScreenManager.SpriteBatch; } }

        /// <summary> shortcut for <see cref="ScreenManager.InputState"/> </summary>
        public InputState InputState { get { return this.ScreenManager.InputState; } }

        /// <summary> shortcut for <see cref="ScreenManager.Graphics"/> </summary>
        public GraphicsDevice GraphicsDevice { get { return this.ScreenManager.Graphics; } }

        /// <summary> the enabled gestures of this screen, when the <see cref="ScreenManager"/> is updated
        /// these will be activated
        /// </summary>
        private GestureType enabledGestures;

        /// <returns>the enabled gestures of this screen, when the <see cref="ScreenManager"/> is updated
        /// these will be activated </returns>
        public GestureType EnabledGestures
        { 
            get { return enabledGestures; }
            protected set
            {
                enabledGestures = value;
                // Writes straight to TouchPanel, so the gestures take effect at once even when
                // this screen is not on top; AddScreen and RemoveScreen later re-apply the top
                // screen's stored value.
                TouchPanel.EnabledGestures = value;
            }
        }

        /// <summary>
        /// creates a new instance of <see cref="GameScreen"/>
        /// </summary>
        public GameScreen()
        {
            // Because the property and its type share the name ScreenManager, this reads the
            // static Services of the ScreenManager type, not the still-null instance property; a
            // ScreenManager must therefore have been constructed before any screen.
            content = new ContentManager(ScreenManager.Services, "Content");
        }

        /// <summary>
        /// abstract method for loading all the content of this screen,
        /// called when the screen is added to the <see cref="ScreenManager"/>
        /// </summary>
        public abstract void LoadContent();

        /// <summary>
        /// updates the current screen, override this in your own screens,
        /// called every frame
        /// </summary>
        /// <param name="gameTime">the elapsed time since last update</param>
        public virtual void Update(GameTimerEventArgs gameTime) { }

        /// <summary>
        /// handle your input in here, override this in your own screens,
        /// called every frame after <see cref="Update"/>
        /// </summary>
        /// <param name="gameTime">the elapsed time since last update</param>
        public virtual void HandleInput(GameTimerEventArgs gameTime) { }

        /// <summary>
        /// draws the screen, called as often as possible, this is independent of the 
        /// update-logic and is only called if the hardware is able to draw the stuff
        /// </summary>
        /// <param name="gameTime">the elapsed time since the last draw</param>
        public virtual void Draw(GameTimerEventArgs gameTime) { }

        /// <returns>true if this screen may be left when back is pressed,
        /// false if going back should be cancelled</returns>
        public abstract bool AllowBack();

        /// <summary>
        /// unload all your content in here, called when the screen is removed
        /// or the <see cref="ScreenManager"/> unloads its content.
        /// You should not unload the content-manager.
        /// </summary>
        public abstract void Unload();

        /// <summary>
        /// initializes the Graphic-Device for 3D-Drawing
        /// </summary>
        protected void SetUp3DGraphics()
        {
			// SpriteBatch.Begin replaces both of these states, so this must run before any 3D
			// drawing that follows sprite drawing in the same frame, or depth testing and opaque
			// blending are lost.
			GraphicsDevice.BlendState = BlendState.Opaque;
			GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        }

        /// <summary>
        /// exits a screen
        /// </summary>
        public void ExitScreen() { this.ScreenManager.RemoveScreen(this); }
    }
}
