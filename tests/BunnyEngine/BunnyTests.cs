/*
 * Runs the Bunny through a shared game fixture with written test assets and checks playback,
 * orientation, rendering, touch handling and the gesture rotator. Renders read back a 480 by 800
 * frame and sample pixels at projected world points, using the example screen's camera. Most tests
 * load a fresh Bunny, but Fog is static, so the fog test restores it through unloadMinigame.
 */
using System;
using System.Linq;
using BunnyEngine;
using Engine3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using static BunnyIntermediateRuntime.Animation;

namespace Bunny.Tests.BunnyEngine
{
    /// <summary>
    /// xUnit shares the fixture across the Game collection and runs its tests one at a time.
    /// </summary>
    [Collection("Game")]
    public class BunnyTests
    {
        private readonly GameFixture game;
        internal static readonly Matrix View = Matrix.CreateLookAt(new Vector3(0, 150, 400), new Vector3(0, 60, 0), Vector3.Up);
        /// <summary>
        /// The aspect ratio 480 / 800 = 0.6 matches the Screen viewport.
        /// </summary>
        internal static readonly Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 480f / 800f, 1f, 2000f);
        internal static readonly Viewport Screen = new Viewport(0, 0, 480, 800);
        private static readonly Color Clear = new Color(100, 100, 200);

        public BunnyTests(GameFixture game)
        {
            this.game = game;
            // xUnit builds a new instance for each test, so the assets are written before every
            // test.
            BunnyAssets.Write();
        }

        global::BunnyEngine.Bunny Load()
        {
            var bunny = new global::BunnyEngine.Bunny();
            bunny.load(game.Content(), game.Device, game.Game.Services);
            bunny.resetBackgroundCycle();
            return bunny;
        }

        /// <summary>
        /// Returns pixel X and Y with depth in Z; the touch calls below clear Z by multiplying with
        /// (1, 1, 0).
        /// </summary>
        internal static Vector3 OnScreen(Vector3 point) => Screen.Project(point, Projection, View, Matrix.Identity);

        Color[] Render(global::BunnyEngine.Bunny bunny) => game.Draw(() =>
        {
            game.Device.Clear(Clear);
            bunny.render(0, game.Device, View, Projection);
        }, 480, 800);

        static Color At(Color[] pixels, Vector3 point)
        {
            var p = OnScreen(point);
            // Row-major lookup with truncated coordinates: a point projected to (240.7, 400.2)
            // reads pixels[400 * 480 + 240] = pixels[192240].
            return pixels[(int)p.Y * 480 + (int)p.X];
        }

        [Fact]
        public void LoadsAndPlaysCyclesAndActions()
        {
            var bunny = Load();
            Assert.Equal("Idle/Idle_Look", bunny.CurrentAnimation);
            Assert.Equal(1, bunny.CyclesCount());
            Assert.True(bunny.isFinishAction);

            bunny.update(200);
            Assert.Equal(5, bunny.CurrentFrame(Mixer.TTypeAnim.CYCLE));

            bunny.playAnimation("Interactions/Tummy/Poke2", false);
            Assert.Equal("Interactions/Tummy/Poke2", bunny.CurrentAnimation);
            Assert.Equal("Idle/Idle_Look", bunny.PreviousAnimation);
            Assert.False(bunny.isFinishAction);
            // Up to ten 100 ms steps give the action one second to finish.
            for (int i = 0; i < 10 && !bunny.isFinishAction; i++)
                bunny.update(100);
            Assert.True(bunny.isFinishAction);
            Assert.False(bunny.dancing);

            // Passing true starts Dance as a loop: it sets dancing and InfiniteLoop and leaves one
            // cycle.
            bunny.playAnimation("Interactions/Dance/Dance_all", true);
            Assert.True(bunny.dancing);
            Assert.True(bunny.InfiniteLoop);
            Assert.Equal(1, bunny.CyclesCount());
            bunny.ClearOldCycle();
            Assert.Equal(0, bunny.CyclesCount());
            bunny.playAnimation("Idle/Idle_Look", true);
            bunny.removeAllCycles();
            Assert.Equal(0, bunny.CyclesCount());
            Assert.False(bunny.InfiniteLoop);
        }

        [Fact]
        public void OrientationFollowsActionsAndIsSwappedByFlippedRuns()
        {
            var bunny = Load();
            // Expected matrices are a quarter turn about Z plus a shift of 88.79556 to either side
            // and upward.
            var left = Matrix.CreateRotationZ(MathHelper.ToRadians(-90)) * Matrix.CreateTranslation(-88.79556f, 88.79556f, 0);
            var right = Matrix.CreateRotationZ(MathHelper.ToRadians(90)) * Matrix.CreateTranslation(88.79556f, 88.79556f, 0);

            bunny.playAnimation("Idle/Idle_Blink", false, BunnyOrientation.LEFT, false);
            // The requested orientation is applied only after the action finishes.
            Assert.Equal(BunnyOrientation.FLOOR, bunny.Orientation);
            for (int i = 0; i < 10 && !bunny.isFinishAction; i++)
                bunny.update(100);
            Assert.Equal(BunnyOrientation.LEFT, bunny.Orientation);
            Assert.Equal(left, bunny.orientation_mtx);

            bunny.Orientation = BunnyOrientation.RIGHT;
            Assert.Equal(right, bunny.orientation_mtx);
            Assert.Equal(BunnyOrientation.RIGHT, bunny.LastOrientation);
            // NONE leaves LastOrientation at the last real orientation.
            bunny.Orientation = BunnyOrientation.NONE;
            Assert.Equal(BunnyOrientation.RIGHT, bunny.LastOrientation);

            bunny.Orientation = BunnyOrientation.LEFT;
            bunny.playAnimation("Interactions/Run/Run_side", false, BunnyOrientation.NONE, true);
            // A flipped run swaps the matrix to the opposite side at once; once it finishes and
            // one more update runs, LEFT is back.
            Assert.Equal(right, bunny.orientation_mtx);
            for (int i = 0; i < 10 && !bunny.isFinishAction; i++)
                bunny.update(100);
            bunny.update(100);
            Assert.Equal(left, bunny.orientation_mtx);

            bunny.playAnimation("Interactions/Tummy/Poke2", false, BunnyOrientation.NONE, true);
            Assert.Equal(right, bunny.orientation_mtx);
        }

        [Fact]
        public void RendersBodyEyesShadowCostumeAndFog()
        {
            var bunny = Load();
            bunny.update(16);
            var body = new Vector3(0, 50, 0);
            // This point lies on the floor in front of the body, where the shadow should darken
            // the blue of the clear colour.
            var shadow = new Vector3(0, 0, 50);
            var hat = new Vector3(0, 140, 0);

            var full = Render(bunny);
            Assert.NotEqual(Clear, At(full, body));
            Assert.NotEqual(Clear, At(full, BunnyAssets.EyeLeft));
            Assert.NotEqual(Clear, At(full, BunnyAssets.EyeRight));
            Assert.True(At(full, shadow).B < Clear.B);
            // No costume is worn yet, so the point above the head shows the clear colour.
            Assert.Equal(Clear, At(full, hat));

            bunny.RenderOnlyEyes = true;
            var eyes = Render(bunny);
            Assert.Equal(Clear, At(eyes, body));
            Assert.Equal(Clear, At(eyes, shadow));
            Assert.NotEqual(Clear, At(eyes, BunnyAssets.EyeLeft));
            bunny.RenderOnlyEyes = false;

            bunny.putCostume("hat", null);
            var costume = Render(bunny);
            Assert.True(At(costume, hat).G > 100 && At(costume, hat).R < 50);
            bunny.putCostume(null, "Blue");
            var blue = At(Render(bunny), body);
            Assert.True(blue.B > 100 && blue.R < 50, blue.ToString());
            // no body texture: the bare one again, not the one the unload disposed
            bunny.putCostume(null, "");
            Assert.Equal(At(full, body), At(Render(bunny), body));

            Fog.Enabled = true;
            Fog.Color = new Vector3(1, 0, 0);
            Fog.Start = 0;
            // Fog ends at distance 1 and the camera is roughly 400 units from the body, so the
            // body is fully fogged and reads pure red.
            Fog.End = 1;
            try
            {
                Assert.Equal(Color.Red, At(Render(bunny), body));
            }
            finally
            {
                // Fog is static, so it is turned off in finally even when the assertion fails;
                // unloadMinigame does that.
                bunny.unloadMinigame();
            }
            Assert.False(Fog.Enabled);
            Assert.NotEqual(Color.Red, At(Render(bunny), body));
        }

        [Fact]
        public void TouchesFindEyesAndBonesPullEarsAndDragTheBunny()
        {
            var bunny = Load();
            bunny.update(16);

            // touchEyes takes a screen point with zero depth and a pixel radius of 10.
            Assert.Equal(global::BunnyEngine.Bunny.EyesTouch.TOUCH_LEFT, bunny.touchEyes(OnScreen(BunnyAssets.EyeLeft) * new Vector3(1, 1, 0), 10, View, Projection));
            Assert.Equal(global::BunnyEngine.Bunny.EyesTouch.TOUCH_RIGHT, bunny.touchEyes(OnScreen(BunnyAssets.EyeRight) * new Vector3(1, 1, 0), 10, View, Projection));
            // (5, 5) is near the top-left corner, far from both eyes.
            Assert.Equal(global::BunnyEngine.Bunny.EyesTouch.NOT_TOUCH, bunny.touchEyes(new Vector3(5, 5, 0), 10, View, Projection));
            // The test expects the foot bone at height 20 times its index; a point 50 pixels lower
            // on screen misses it with radius 5.
            var foot = OnScreen(new Vector3(0, 20 * bunny.bone_foot_left, 0)) * new Vector3(1, 1, 0);
            Assert.True(bunny.touchBone(bunny.bone_foot_left, foot, 5, View, Projection));
            Assert.False(bunny.touchBone(bunny.bone_foot_left, foot + new Vector3(0, 50, 0), 5, View, Projection));

            bunny.EarLeftTouch = true;
            var pull = new Vector3(300, 220, 0);
            // Dragging the held left ear puts it under the finger to within a pixel.
            bunny.updateTouch(pull, View, Projection);
            var ear = OnScreen(bunny.ear_left_pos);
            Assert.Equal(300, ear.X, 1);
            Assert.Equal(220, ear.Y, 1);
            bunny.updateTouch(new Vector3(330, 110, 0), View, Projection);
            // A pull higher up leaves the ear's screen Y at 220.
            Assert.Equal(220, OnScreen(bunny.ear_left_pos).Y, 1);
            bunny.update(16);

            bunny.beginTouchPose();
            bunny.updateTouchPose(new Vector3(200, 400, 0), View, Projection);
            // The first move after beginTouchPose leaves the Bunny at the origin; a 60 pixel move
            // to the right then moves it along +X while Y stays 0.
            Assert.Equal(Vector3.Zero, bunny.Position);
            bunny.updateTouchPose(new Vector3(260, 400, 0), View, Projection);
            Assert.True(bunny.Position.X > 0);
            Assert.Equal(0, bunny.Position.Y, 2);
        }

        [Fact]
        public void GestureRotatorTurnsDragsWithTheBunny()
        {
            var bunny = new global::BunnyEngine.Bunny();
            var rotator = new GestureRotator(bunny);
            var drag = new Microsoft.Xna.Framework.Input.Touch.GestureSample(Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag, TimeSpan.FromSeconds(1), new Vector2(340, 400), new Vector2(240, 500), new Vector2(10, 0), Vector2.Zero);

            bunny.Orientation = BunnyOrientation.FLOOR;
            // FLOOR returns the sample unchanged.
            Assert.Equal(drag, rotator.Transform(drag));

            // LEFT turns points a quarter turn about the screen centre (240, 400). (340, 400) is
            // offset (100, 0), which becomes (0, -100), giving (240, 300); the delta (10, 0)
            // becomes (0, -10), so the drag turns vertical.
            bunny.Orientation = BunnyOrientation.LEFT;
            var turned = rotator.Transform(drag);
            Assert.Equal(Microsoft.Xna.Framework.Input.Touch.GestureType.VerticalDrag, turned.GestureType);
            Assert.Equal(240, turned.Position.X, 3);
            Assert.Equal(300, turned.Position.Y, 3);
            Assert.Equal(340, turned.Position2.X, 3);
            Assert.Equal(-10, turned.Delta.Y, 3);

            // RIGHT turns the other way: offset (100, 0) becomes (0, 100), giving (240, 500), and
            // the delta becomes (0, 10).
            bunny.Orientation = BunnyOrientation.RIGHT;
            turned = rotator.Transform(drag);
            Assert.Equal(240, turned.Position.X, 3);
            Assert.Equal(500, turned.Position.Y, 3);
            Assert.Equal(10, turned.Delta.Y, 3);

            // ROOF is a half turn: (340, 400) maps to (140, 400), the drag stays horizontal, and
            // the timestamp is kept.
            bunny.Orientation = BunnyOrientation.ROOF;
            turned = rotator.Transform(drag);
            Assert.Equal(Microsoft.Xna.Framework.Input.Touch.GestureType.HorizontalDrag, turned.GestureType);
            Assert.Equal(140, turned.Position.X, 3);
            Assert.Equal(-10, turned.Delta.X, 3);
            Assert.Equal(TimeSpan.FromSeconds(1), turned.Timestamp);
        }
    }
}
