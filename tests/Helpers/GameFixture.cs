using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Bunny.Tests
{
    /// <summary>
    /// One Game with a real GraphicsDevice (under Xvfb), shared by every test that draws or loads content.
    /// MonoGame hands graphics work from other threads to the thread that made the Game, which the tests
    /// never pump: xunit.runner.json keeps every test on one thread.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public Game Game { get; }
        public GraphicsDevice Device => Game.GraphicsDevice;

        public GameFixture()
        {
            Game = new Game();
            new GraphicsDeviceManager(Game) { PreferredBackBufferWidth = 480, PreferredBackBufferHeight = 800 };
            Game.RunOneFrame();
        }

        /// <summary>A ContentManager rooted at the folder the tests write their .xnb files into, as a game makes one.</summary>
        public ContentManager Content() => new ContentManager(Game.Services, Xnb.Root);

        /// <summary>Draws into a fresh target, then reads its pixels back.</summary>
        public Color[] Draw(Action draw, int width = 64, int height = 64)
        {
            using (var target = new RenderTarget2D(Device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24))
            {
                Device.SetRenderTarget(target);
                Device.Clear(Color.Black);
                draw();
                Device.SetRenderTarget(null);
                var pixels = new Color[width * height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>Draws sprites (point sampled) into a fresh target, then reads its pixels back.</summary>
        public Color[] DrawSprites(Action<SpriteBatch> draw, int width, int height)
        {
            using (var batch = new SpriteBatch(Device))
                return Draw(() =>
                {
                    batch.Begin(samplerState: SamplerState.PointClamp);
                    draw(batch);
                    batch.End();
                }, width, height);
        }

        /// <summary>A one-colour texture.</summary>
        public Texture2D Solid(Color color, int width = 1, int height = 1)
        {
            var texture = new Texture2D(Device, width, height);
            var pixels = new Color[width * height];
            Array.Fill(pixels, color);
            texture.SetData(pixels);
            return texture;
        }

        public static GameTimerEventArgs Elapsed(double milliseconds) => new GameTimerEventArgs(TimeSpan.FromMilliseconds(milliseconds));

        public void Dispose() => Game.Dispose();
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }
}
