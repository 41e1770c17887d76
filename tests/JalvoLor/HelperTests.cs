/*
 * Checks several utilities. CircleGesture is fed a touch path of one point per 16 ms frame. The
 * Helper class is tested for texture resizing, rectangle filling and the angle between lines.
 * Sprite is tested for drawing, and Camera for its matrices. The drawing tests render through the
 * fixture into a 50x50 target and read the pixel at row-major index y * 50 + x.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvoLor.Cameras;
using JalvoLor.Input;
using JalvoLor.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace Bunny.Tests.JalvoLor
{
    [Collection("Game")]
    public class HelperTests
    {
        private readonly GameFixture game;

        public HelperTests(GameFixture game) => this.game = game;

        /// <summary>Feeds one touch a frame along the path; true when any frame recognised a circle.</summary>
        static bool Circle(IEnumerable<Vector2> path)
        {
            var gesture = new CircleGesture();
            // The first point is sent as Pressed and every later point as Moved. The finger is
            // never released.
            var state = TouchLocationState.Pressed;
            bool recognised = false;
            foreach (var point in path)
            {
                var input = new InputState { TouchState = new TouchCollection(new[] { new TouchLocation(1, state, point) }) };
                recognised |= gesture.HandleInput(GameFixture.Elapsed(16), input);
                state = TouchLocationState.Moved;
            }
            return recognised;
        }

        [Fact]
        public void CircleGestureRecognisesOnlyACircle()
        {
            var centre = new Vector2(240, 400);
            // The path is 14 points 30 degrees apart on a circle of radius 100. That makes one
            // full turn plus 60 degrees of overlap. A finger held still and a straight line of 14
            // points 20 pixels apart must not count as a circle.
            Assert.True(Circle(Enumerable.Range(0, 14).Select(i => centre + 100 * new Vector2(MathF.Cos(i * MathF.PI / 6), MathF.Sin(i * MathF.PI / 6)))));
            Assert.False(Circle(Enumerable.Repeat(centre, 14)));
            Assert.False(Circle(Enumerable.Range(0, 14).Select(i => new Vector2(100 + 20 * i, 400))));
        }

        Color[] Draw(Action<SpriteBatch> draw) => game.DrawSprites(draw, 50, 50);

        [Fact]
        public void HelperResizesFillsAndMeasuresAngles()
        {
            // A 2x2 red texture resized to 8x4 must give 32 pixels, all red.
            var resized = Helper.ResizeTexture(game.Solid(Color.Red, 2, 2), 8, 4, game.Device);
            var pixels = new Color[32];
            resized.GetData(pixels);
            Assert.Equal((8, 4), (resized.Width, resized.Height));
            Assert.All(pixels, p => Assert.Equal(Color.Red, p));

            var filled = Draw(b => Helper.RenderRectangle(new Rectangle(10, 10, 5, 5), Color.Lime, b, 0.5f, game.Device));
            // Lime at alpha 0.5 over black gives green 255 * 0.5 = 127.5, stored as 127. Pixel
            // (12,12) is inside the rectangle from 10 to 15, and (20,20) is outside it.
            Assert.Equal(new Color(0, 127, 0), filled[12 * 50 + 12]);
            Assert.Equal(Color.Black, filled[20 * 50 + 20]);
            Assert.Equal(Color.Blue, Draw(b => Helper.RenderRectangle(new Rectangle(10, 10, 5, 5), Color.Blue, b, game.Device))[12 * 50 + 12]);

            // The angle is returned in degrees and compared to 3 decimal places.
            Assert.Equal(90f, Helper.AngleBetweenLines(Vector3.Zero, Vector3.UnitX, Vector3.Zero, Vector3.UnitY), 3);
            Assert.Equal(180f, Helper.AngleBetweenLines(Vector3.Zero, Vector3.UnitX, Vector3.Zero, -Vector3.UnitX), 3);
        }

        [Fact]
        public void SpriteDrawsAtItsPositionOrRectangleWithAlpha()
        {
            var texture = game.Solid(Color.White, 4, 4);

            var placed = Draw(new Sprite(texture, new Vector2(10, 20)).Draw);
            Assert.Equal(Color.White, placed[21 * 50 + 11]);
            // The 4x4 texture at (10,20) covers columns 10 to 13, so column 15 is background.
            Assert.Equal(Color.Black, placed[21 * 50 + 15]);

            var stretched = Draw(new Sprite(texture, new Rectangle(0, 0, 30, 30)) { Alpha = 0.5f, SourceRectangle = new Rectangle(0, 0, 2, 2) }.Draw);
            // A 2x2 white source stretched over 30x30 at alpha 0.5 gives grey 127. Pixel (35,35)
            // lies past the 30 pixel edge.
            Assert.Equal(new Color(127, 127, 127), stretched[25 * 50 + 25]);
            Assert.Equal(Color.Black, stretched[35 * 50 + 35]);
        }

        [Fact]
        public void CameraBuildsItsViewAndProjection()
        {
            var camera = new Camera(new Viewport(0, 0, 480, 800)) { Position = new Vector3(0, 10, 100), LookAt = new Vector3(0, 10, 0) };

            // The matrices are compared only after Update, which is what builds them.
            camera.Update();

            Assert.Equal(Matrix.CreateLookAt(new Vector3(0, 10, 100), new Vector3(0, 10, 0), Vector3.Up), camera.ViewMatrix);
            // The expected projection uses a 68 degree field of view, an aspect ratio of 0.6 (480
            // / 800), and near and far planes of 1 and 10000.
            Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(68), 0.6f, 1f, 10000f), camera.ProjectionMatrix);
        }
    }
}
