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
        private static readonly Matrix View = Matrix.CreateLookAt(new Vector3(0, 0, 5), Vector3.Zero, Vector3.Up);
        private static readonly Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1f, 0.1f, 100f);

        public RenderTests(GameFixture game) => this.game = game;

        BasicEffect Basic() => new BasicEffect(game.Device) { View = View, Projection = Projection, World = Matrix.Identity };

        static Color Centre(Color[] pixels) => pixels[32 * 64 + 32];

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
        }

        [Fact]
        public void SkinMeshRendersWithBasicAndSkinnedEffects()
        {
            Assets.SkinMesh("render_skin", new[] { new Assets.Part { Name = "body", Skinned = true } }, Matrix.Identity, false);
            var skin = game.Content().Load<SkinMesh>("render_skin");
            var white = new Texture2D(game.Device, 1, 1);
            white.SetData(new[] { Color.White });
            skin.sub_meshes[0].texture = white;

            var basic = game.Draw(() => skin.render(game.Device, Basic()));
            var effect = new SkinnedEffect(game.Device) { View = View, Projection = Projection, World = Matrix.Identity };
            var skinned = game.Draw(() => skin.render(game.Device, effect));
            // the effect's own technique (four weights, lit, textured) draws every time, not only the first
            var again = game.Draw(() => skin.render(game.Device, effect));

            Assert.NotEqual(Color.Black, Centre(basic));
            Assert.NotEqual(Color.Black, Centre(skinned));
            Assert.Equal(skinned, again);
        }

        [Fact]
        public void AnimMeshRenderReversesTrianglesAndPutsStatesBack()
        {
            Assets.AnimMesh("render_animmesh", new[] { new Assets.Part { Name = "wing" } }, 2, (n, f) => Matrix.Identity);
            var mesh = game.Content().Load<AnimMesh>("render_animmesh");
            mesh.play(true);

            var culled = game.Draw(() =>
            {
                game.Device.RasterizerState = RasterizerState.CullCounterClockwise;
                mesh.render(game.Device, Basic());
            });
            RasterizerState rasterizer = null;
            DepthStencilState depth = null;
            var reversed = game.Draw(() =>
            {
                game.Device.RasterizerState = RasterizerState.CullCounterClockwise;
                game.Device.DepthStencilState = DepthStencilState.Default;
                mesh.ReverseTriangles = true;
                mesh.NoneZTest = true;
                mesh.render(game.Device, Basic());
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

            Assert.Contains(pixels, p => p.R > 200 && p.G < 50);
        }
    }
}
