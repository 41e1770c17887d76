/*
 * Draws Engine3D meshes, a skinned mesh, an animated mesh and a debug point into 64 by 64 targets
 * cleared to black, then judges each result by single pixels. Every draw uses the same camera, so
 * a pixel index of row * 64 + column always maps to the same spot in the world. Each test writes
 * its assets with Assets and then loads them by the same name through a fresh ContentManager.
 */
using System.Linq;
using Engine3D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Bunny.Tests.Engine3D
{
    [Collection("Game")]
    public class RenderTests
    {
        private readonly GameFixture game;
        /// <summary>
        /// The camera sits five units out on +Z. At a quarter-pi field of view, the visible half
        /// height at z = 0 is 5 * tan(pi / 8), about 2.07, so a quad reaching 1 from the centre
        /// covers roughly pixels 16 to 48 across.
        /// </summary>
        private static readonly Matrix View = Matrix.CreateLookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
        private static readonly Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 0.1f, 100f);

        public RenderTests(GameFixture game) => this.game = game;

        BasicEffect Basic() => new BasicEffect(game.Device) { View = View, Projection = Projection, World = Matrix.Identity };

        /// <summary>
        /// Row 32, column 32 is the pixel on the view axis, where an unmoved part lands.
        /// </summary>
        static Color Centre(Color[] pixels) => pixels[32 * 64 + 32];

        /// <summary>
        /// Culling is switched off so these pixels depend only on where a part lands and not on its
        /// winding.
        /// </summary>
        Color[] DrawUnculled(System.Action render) => game.Draw(() =>
        {
            game.Device.RasterizerState = RasterizerState.CullNone;
            render();
        });

        [Fact]
        public void MeshRenderDrawsItsSubMeshes()
        {
            Assets.Mesh("render_mesh", new[] { new Assets.Part { Name = "plate" } }, Vector3.Zero, Vector3.One, Vector3.Zero);
            var mesh = game.Content().Load<Mesh>("render_mesh");

            var pixels = game.Draw(() =>
            {
                game.Device.RasterizerState = RasterizerState.CullCounterClockwise;
                mesh.render(game.Device, Basic());
            });

            Assert.NotEqual(Color.Black, Centre(pixels));

            // a strip of four vertices covers the whole square, not one triangle of it
            var corners = new[] { new Vector3(-1, -1, 0), new Vector3(1, -1, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0) };
            // Primitive 1 writes the part as a strip; read as a list, the four corners would make
            // only the lower-left triangle.
            Assets.Mesh("render_strip", new[] { new Assets.Part { Name = "strip", Primitive = 1, Triangles = corners } }, Vector3.Zero, Vector3.One, Vector3.Zero);
            var strip = game.Content().Load<Mesh>("render_strip");
            var square = DrawUnculled(() => strip.render(game.Device, Basic()));
            // Row 40, column 24 lies below and left of centre, inside the first strip triangle.
            // Row 24, column 40 lies above and right, which only the second triangle covers.
            Assert.NotEqual(Color.Black, square[40 * 64 + 24]);
            Assert.NotEqual(Color.Black, square[24 * 64 + 40]);

            // the part is placed first, then the world turns it: moved right, then turned a quarter, it stands above the centre
            Assets.Mesh("render_moved", new[] { new Assets.Part { Name = "plate" } }, new Vector3(1.5f, 0, 0), Vector3.One, Vector3.Zero);
            var moved = game.Content().Load<Mesh>("render_moved");
            var turned = Basic();
            turned.World = Matrix.CreateRotationZ(MathHelper.PiOver2);
            var placed = DrawUnculled(() => moved.render(game.Device, turned));
            // Placed first, the quad's centre goes to (1.5, 0), and the quarter turn about Z then
            // carries it to (0, 1.5). It then covers y from 0.5 to 2.5, which includes row 10 of
            // the centre column.
            Assert.NotEqual(Color.Black, placed[10 * 64 + 32]);
            // Column 55 on the centre row is near x = 1.5, where the part would sit if the turn
            // came first and the translation after, so this pixel must stay black.
            Assert.Equal(Color.Black, placed[32 * 64 + 55]);
        }

        [Fact]
        public void SkinMeshRendersWithBasicAndSkinnedEffects()
        {
            Assets.SkinMesh("render_skin", new[] { new Assets.Part { Name = "body", Skinned = true } }, Matrix.Identity, false);
            var skin = game.Content().Load<SkinMesh>("render_skin");
            var white = new Texture2D(game.Device, 1, 1);
            white.SetData(new[] { Color.White });
            // Gives the only sub-mesh a 1 by 1 white texture, so a textured draw has something
            // other than black to sample.
            skin.sub_meshes[0].texture = white;

            var basic = game.Draw(() => skin.render(game.Device, Basic()));
            var effect = new SkinnedEffect(game.Device) { View = View, Projection = Projection, World = Matrix.Identity };
            var skinned = game.Draw(() => skin.render(game.Device, effect));
            // the effect's own technique (four weights, lit, textured) draws every time, not only the first
            var again = game.Draw(() => skin.render(game.Device, effect));

            Assert.NotEqual(Color.Black, Centre(basic));
            Assert.NotEqual(Color.Black, Centre(skinned));
            // The second and third draws with the same SkinnedEffect must match pixel for pixel.
            Assert.Equal(skinned, again);

            // the skinned effect too places the part before the world turns it
            Assets.SkinMesh("render_skin_moved", new[] { new Assets.Part { Name = "body", Skinned = true, Transform = Matrix.CreateTranslation(1.5f, 0, 0) } }, Matrix.Identity, false);
            var moved = game.Content().Load<SkinMesh>("render_skin_moved");
            effect.World = Matrix.CreateRotationZ(MathHelper.PiOver2);
            var placed = DrawUnculled(() => moved.render(game.Device, effect));
            Assert.NotEqual(Color.Black, placed[10 * 64 + 32]);
            Assert.Equal(Color.Black, placed[32 * 64 + 55]);
        }

        [Fact]
        public void AnimMeshRenderReversesTrianglesAndPutsStatesBack()
        {
            Assets.AnimMesh("render_animmesh", new[] { new Assets.Part { Name = "wing" } }, 2, (n, f) => Matrix.Identity);
            var mesh = game.Content().Load<AnimMesh>("render_animmesh");
            mesh.play(true);

            var culled = game.Draw(() =>
            {
                // The quad is counter-clockwise as seen from the camera on +Z, so with
                // counter-clockwise culling the centre is expected to stay black.
                game.Device.RasterizerState = RasterizerState.CullCounterClockwise;
                mesh.render(game.Device, Basic());
            });
            RasterizerState rasterizer = null;
            DepthStencilState depth = null;
            var reversed = game.Draw(() =>
            {
                game.Device.RasterizerState = RasterizerState.CullCounterClockwise;
                game.Device.DepthStencilState = DepthStencilState.Default;
                // With ReverseTriangles, the same culling state no longer hides the quad.
                // NoneZTest is also set, so render touches the depth state as well.
                mesh.ReverseTriangles = true;
                mesh.NoneZTest = true;
                mesh.render(game.Device, Basic());
                // These are read right after render, and the asserts below require both states to
                // be the very instances set before the call.
                rasterizer = game.Device.RasterizerState;
                depth = game.Device.DepthStencilState;
            });

            Assert.Equal(Color.Black, Centre(culled));
            Assert.NotEqual(Color.Black, Centre(reversed));
            Assert.Same(RasterizerState.CullCounterClockwise, rasterizer);
            Assert.Same(DepthStencilState.Default, depth);
        }

        [Fact]
        public void RenderDebugDrawsAPoint()
        {
            RenderDebug.init(game.Device);
            RenderDebug.view = View;
            RenderDebug.proj = Projection;

            var pixels = game.Draw(() => RenderDebug.renderPoint(game.Device, Matrix.Identity, Color.Red));

            // Any strongly red pixel passes, so the check does not depend on where the point lands
            // or how large it is.
            Assert.Contains(pixels, p => p.R > 200 && p.G < 50);
        }
    }
}
