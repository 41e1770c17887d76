/*
 * Loads minigames into a Bunny and checks that they play, render and answer touches, using assets
 * generated just before each load. Part writes one part's skin mesh, skeleton, texture and
 * animations under a minigame folder. Load builds a Bunny and calls loadMinigame on it. At renders
 * one frame and reads back the pixel under a projected world point. The tests share the "Game"
 * collection's GameFixture and its graphics device, so they do not run in parallel with each
 * other.
 */
using System.Linq;
using Engine3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Bunny.Tests.BunnyEngine
{
    [Collection("Game")]
    public class MinigameTests
    {
        private readonly GameFixture game;
        /// <summary>
        /// Uses the same view and projection as BunnyTests.OnScreen, so projected points line up
        /// with the pixels that render produces.
        /// </summary>
        private static readonly Matrix View = BunnyTests.View, Projection = BunnyTests.Projection;

        public MinigameTests(GameFixture game)
        {
            this.game = game;
            // xUnit builds a new instance for each test, so the bunny assets are written again
            // before every test.
            BunnyAssets.Write();
        }

        /// <summary>One standard minigame part: two flat sub-meshes, two bones, a texture, and an animation placing mesh 0 at "at".</summary>
        static void Part(string folder, string name, string anim, Color color, Vector3 at)
        {
            // The test relies on loadMinigame finding each part's assets under this folder and
            // name, with the suffixes added below.
            var prefix = "3DAssets/minigames/" + folder + "/" + name;
            // clockwise, the front face under XNA's culling (piranha culls counter-clockwise faces)
            var flat = new[] { new Assets.Part { Name = "prop", Triangles = Assets.Quad(12).Reverse().ToArray() }, new Assets.Part { Name = "extra", Triangles = Assets.Quad(12).Reverse().ToArray() } };
            Assets.SkinMesh(prefix + "_skin", flat, Matrix.Identity, true);
            Assets.Skeleton(prefix + "_skel", new[] { "a", "b" }, true);
            Xnb.Texture(prefix + "_texture", 2, 2, color);
            // Ten frames, two bones and one mesh: the bones stay at identity and the mesh
            // transform moves mesh 0 to "at" on every frame, with an identity environment matrix.
            Assets.Animation(prefix + "_" + anim, 10, 2, 1, (f, b) => Matrix.Identity, (m, f) => Matrix.CreateTranslation(at), Matrix.Identity);
            BunnyAssets.Animation("3DAssets/minigames/" + folder + "/bunny_anim_" + folder + "_" + anim, 6);
        }

        global::BunnyEngine.Bunny Load(string minigame)
        {
            var bunny = new global::BunnyEngine.Bunny();
            bunny.load(game.Content(), game.Device, game.Game.Services);
            bunny.loadMinigame(minigame);
            return bunny;
        }

        /// <summary>
        /// Dropping Z gives the 2D screen point that both the pixel lookup and touchMeshMinigame
        /// take.
        /// </summary>
        static Vector3 OnScreen(Vector3 point) => BunnyTests.OnScreen(point) * new Vector3(1, 1, 0);

        Color At(global::BunnyEngine.Bunny bunny, Vector3 point)
        {
            // The capture is 480 wide and stored row by row, so a point at screen (100, 300) reads
            // index 300 * 480 + 100 = 144100.
            var pixels = game.Draw(() => bunny.render(0, game.Device, View, Projection), 480, 800);
            var p = OnScreen(point);
            return pixels[(int)p.Y * 480 + (int)p.X];
        }

        /// <summary>
        /// Red must be above 60 and more than twice green and blue: (200, 50, 50) passes, while
        /// white or grey fails.
        /// </summary>
        static bool Reddish(Color c) => c.R > 60 && c.R > 2 * c.G && c.R > 2 * c.B;

        [Fact]
        public void StandardMinigamePlaysRendersAndIsTouched()
        {
            var at = new Vector3(85, 150, 0);
            Part("wcbrush", "wcbrush", "brush", Color.Red, at);
            // The swatter assets are written now, so the second Load near the end of the test can
            // find them.
            Part("swatter", "swatter", "brush", Color.Red, at);
            var bunny = Load("wcbrush");
            Assert.True(bunny.has_minigame);

            bunny.playAnimation("brush", true);
            bunny.update(200);
            Assert.Equal(5, bunny.CurrentFrame(Mixer.TTypeAnim.CYCLE));
            // A reddish pixel at "at" shows that mesh 0 was drawn where its animation put it, with
            // the part's red texture.
            Assert.True(Reddish(At(bunny, at)));
            Assert.True(bunny.touchMeshMinigame(0, OnScreen(at), 10, View, Projection));
            Assert.True(bunny.touchMeshMinigame(1, OnScreen(at), 10, View, Projection));
            // The mirrored point -at is far from the quad, so the touch misses.
            Assert.False(bunny.touchMeshMinigame(0, OnScreen(-at), 10, View, Projection));

            bunny.playAnimation("brush", false);
            bunny.update(100);
            Assert.Equal(2, bunny.CurrentFrame(Mixer.TTypeAnim.ACTION));
            // Removing the minigame actions resets the action frame to 0, and removing all cycles
            // then does the same for the cycle frame.
            bunny.removeMinigameActions();
            Assert.Equal(0, bunny.CurrentFrame(Mixer.TTypeAnim.ACTION));
            bunny.removeAllCycles();
            Assert.Equal(0, bunny.CurrentFrame(Mixer.TTypeAnim.CYCLE));

            bunny.unloadMinigame();
            Assert.False(bunny.has_minigame);
            // After unloading, a touch returns false instead of throwing.
            Assert.False(bunny.touchMeshMinigame(0, OnScreen(at), 10, View, Projection));

            var swatter = Load("swatter");
            swatter.playAnimation("brush", true);
            swatter.update(16);
            Assert.True(swatter.touchMeshMinigame(0, OnScreen(at), 10, View, Projection));
            // The swatter is built by the same Part call, yet here only mesh index 0 reports a hit
            // at "at", unlike wcbrush above.
            Assert.False(swatter.touchMeshMinigame(1, OnScreen(at), 10, View, Projection));
        }

        [Theory]
        [InlineData("duck", new[] { "face", "hand" })]
        [InlineData("piranha", new[] { "piranha", "water", "bowl" })]
        public void MultiMinigamePlaysEveryPart(string minigame, string[] parts)
        {
            // The parts are spread 60 apart along X: (-90, 160), (-30, 160) and, for the piranha,
            // (30, 160).
            var places = parts.Select((p, i) => new Vector3(-90 + 60 * i, 160, 0)).ToArray();
            for (int i = 0; i < parts.Length; i++)
                Part(minigame, minigame + "_" + parts[i], "play", Color.Red, places[i]);
            var bunny = Load(minigame);

            bunny.playAnimation("play", true);
            bunny.update(200);

            Assert.Equal(5, bunny.CurrentFrame(Mixer.TTypeAnim.CYCLE));
            // Rendering must hand back the device's RasterizerState object unchanged; Assert.Same
            // checks that it is the same instance.
            var before = game.Device.RasterizerState;
            foreach (var place in places)
                Assert.True(Reddish(At(bunny, place)));
            Assert.Same(before, game.Device.RasterizerState);
            // Touch index 0 hits the last part's place and misses the first's; for the duck, (-30,
            // 160) hits and (-90, 160) does not.
            Assert.True(bunny.touchMeshMinigame(0, OnScreen(places[^1]), 10, View, Projection));
            Assert.False(bunny.touchMeshMinigame(0, OnScreen(places[0]), 10, View, Projection));
            bunny.removeAllCycles();
            Assert.Equal(0, bunny.CurrentFrame(Mixer.TTypeAnim.CYCLE));
        }

        [Fact]
        public void ClownboxPlaysItsAnimatedMeshWithTheBunnyTexture()
        {
            string[] names = { "accordeon", "boite", "Plane01", "faux_fond", "Cone01", "body_low02", "B_R_eye01", "B_L_eye01", "boite01" };
            var parts = names.Select(n => new Assets.Part { Name = n, Triangles = Assets.Quad(10) }).ToArray();
            // Only part 5, "body_low02", is moved on screen to (-90, 150, 0); every other part is
            // placed aside at x = 500.
            Assets.AnimMesh("3DAssets/minigames/clownbox/clownbox_open", parts, 10, (n, f) => n == 5 ? Matrix.CreateTranslation(-90, 150, 0) : Matrix.CreateTranslation(500, 0, 0));
            foreach (var texture in new[] { "Accordion", "Box", "BoxCover", "CrazyHat" })
                Xnb.Texture("3DAssets/minigames/clownbox/clownbox_" + texture + "_texture", 2, 2, Color.Red);
            BunnyAssets.Animation("3DAssets/minigames/clownbox/bunny_anim_clownbox_open", 6);
            var bunny = Load("clownbox");

            bunny.playAnimation("open", false);
            bunny.update(16);

            Assert.Equal(2, bunny.CurrentFrame(Mixer.TTypeAnim.ACTION));
            var body = At(bunny, new Vector3(-90, 150, 0));
            Assert.True(body.R > 100 && body.G > 100 && body.B > 100, body.ToString());
            // The clownbox body is drawn, but touching it reports no hit.
            Assert.False(bunny.touchMeshMinigame(0, OnScreen(new Vector3(-90, 150, 0)), 10, View, Projection));
        }
    }
}
