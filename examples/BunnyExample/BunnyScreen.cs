/*
 * Shows the Bunny from a fixed camera with a localized label and a Dance button over it.
 * LoadContent builds all three. Each frame, Update advances the Bunny and HandleInput feeds
 * touches, or the mouse acting as a touch, to the button. Draw renders the 3D Bunny before the 2D
 * overlay.
 */
using BunnyIntermediateRuntime;
using JalvoLor.Cameras;
using JalvoLor.Localization;
using JalvoLor.ScreenManager;
using JalvoLor.UI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace BunnyExample
{
    /// <summary>The Bunny idling, a localized Label, and a Button that makes the Bunny dance.</summary>
    public class BunnyScreen : GameScreen
    {
        private BunnyEngine.Bunny bunny;
        private Camera camera;
        private Label label;
        private Button button;
        private bool mouseWasDown;

        public BunnyScreen()
        {
            EnabledGestures = GestureType.Tap;
        }

        public override void LoadContent()
        {
            bunny = new BunnyEngine.Bunny();
            bunny.load(Content, GraphicsDevice, ScreenManager.Services);
            bunny.resetBackgroundCycle();

            // Same eye and target as the View matrix in BunnyTests.
            camera = new Camera(GraphicsDevice.Viewport) { Position = new Vector3(0, 150, 400), LookAt = new Vector3(0, 60, 0) };
            camera.Update();

            var font = Content.Load<SpriteFont>("StandardAssets/Fonts/SmallFont");
            label = new Label(font, Localization.Instance.GetLocalizedText(LocalizationHelper.Elements.FindAllMoves), Color.White, new Rectangle(20, 40, 440, 100), 1.5f);
            label.Alignment = Label.TextAlignment.Center;

            // The two one-pixel source rectangles sit side by side in the texture. The destination
            // is centred on the 480-wide screen: 140 + 200 / 2 = 240.
            button = new Button(Content.Load<Texture2D>("UI/button"), new Rectangle(0, 0, 1, 1), new Rectangle(1, 0, 1, 1),
                new Rectangle(140, 660, 200, 80), font, "Dance", 1.5f, Color.Black, Color.White, GraphicsDevice);
            button.Clicked += (sender, e) => bunny.playAnimation("Interactions/Dance/Dance_all", false);
        }

        public override void Update(GameTimerEventArgs gameTime)
        {
            // The Bunny is given the elapsed time in milliseconds.
            bunny.update((float)gameTime.ElapsedTime.TotalMilliseconds);
        }

        public override void HandleInput(GameTimerEventArgs gameTime)
        {
            // MonoGame's DesktopGL gives no touch points for the mouse here: the left button stands in for one finger.
            if (InputState.TouchState.Count == 0)
            {
                MouseState mouse = Mouse.GetState();
                bool down = mouse.LeftButton == ButtonState.Pressed;
                // Pressed on the first frame the button is held, Moved while it stays held, and
                // Released on the frame after it is let go.
                TouchLocationState state = down ? (mouseWasDown ? TouchLocationState.Moved : TouchLocationState.Pressed) : TouchLocationState.Released;
                // A touch is injected only while the button is held and on the release frame, so
                // exactly one Released reaches the button and idle frames send nothing.
                if (down || mouseWasDown)
                    InputState.TouchState = new TouchCollection(new[] { new TouchLocation(1, state, new Vector2(mouse.X, mouse.Y)) });
                mouseWasDown = down;
            }
            button.Update(InputState);
        }

        public override void Draw(GameTimerEventArgs gameTime)
        {
            SetUp3DGraphics();
            bunny.render(0, GraphicsDevice, camera.ViewMatrix, camera.ProjectionMatrix);

            // Point sampling stretches the button's one-pixel source rectangles without blending
            // in neighbouring texels.
            SpriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp);
            label.Draw(SpriteBatch);
            button.Draw(SpriteBatch);
            SpriteBatch.End();
        }

        public override bool AllowBack()
        {
            return true;
        }

        public override void Unload()
        {
            Content.Unload();
        }
    }
}
