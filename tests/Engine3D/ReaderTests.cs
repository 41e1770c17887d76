/*
 * Checks the content readers for skinned meshes, plain meshes, animated meshes and animations.
 * Each test writes an asset with the Assets helpers and loads it back through the game's content
 * manager. It then compares headers, vertices, winding, bone weights and transforms with the
 * values written. Near compares vectors within a tolerance of 1e-4.
 */
using System;
using Engine3D;
using Microsoft.Xna.Framework;
using Xunit;

namespace Bunny.Tests.Engine3D
{
    [Collection("Game")]
    public class ReaderTests
    {
        private readonly GameFixture game;

        public ReaderTests(GameFixture game) => this.game = game;

        static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"{expected} != {actual}");

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SkinMeshReaderReadsSubMeshesWeightsWindingAndCostumeBones(bool compressed)
        {
            var parts = new[]
            {
                new Assets.Part { Name = "body", Skinned = true, Bone = 2 },
                new Assets.Part { Name = "eyes", Transform = Matrix.CreateTranslation(0, 0, 1) },
                new Assets.Part { Name = "hat", Skinned = true, Bone = 1, CostumeBones = new[] { 2, 4 } },
            };
            // The global translation is baked into the vertices: a quad corner at (-1, -1, 0)
            // reads back as (9, -1, 0).
            var global = Matrix.CreateTranslation(10, 0, 0);
            Assets.SkinMesh("skin_" + compressed, parts, global, compressed);

            var skin = game.Content().Load<SkinMesh>("skin_" + compressed);

            Assert.True(skin.header.isValid());
            Assert.Equal(3, skin.sub_meshes.Length);
            var body = skin.sub_meshes[0];
            Assert.True(body.header.isValid());
            // skinned: the second and third vertex of each triangle swap places
            Near(new Vector3(9, -1, 0), new Vector3(body.vertices[0].x, body.vertices[0].y, body.vertices[0].z));
            Near(new Vector3(11, 1, 0), new Vector3(body.vertices[1].x, body.vertices[1].y, body.vertices[1].z));
            Near(new Vector3(11, -1, 0), new Vector3(body.vertices[2].x, body.vertices[2].y, body.vertices[2].z));
            Assert.Equal(2, body.vertices[2].v);
            // The part's Bone = 2 fills the first two bone slots, weighted 0.75 and 0.25; the
            // other slots are zero.
            Assert.Equal(new sbyte[] { 2, 2, 0, 0 }, new[] { body.vertices[0].bone_id0, body.vertices[0].bone_id1, body.vertices[0].bone_id2, body.vertices[0].bone_id3 });
            Assert.Equal(0.75f, body.vertices[0].bone_weight0, 5);
            Assert.Equal(0.25f, body.vertices[0].bone_weight1, 5);
            Assert.Equal(0f, body.vertices[0].bone_weight2);
            // not skinned: order kept; its transform is its local world
            var eyes = skin.getSubmeshByName("eyes");
            Assert.Same(skin.sub_meshes[1], eyes);
            // The eyes keep their written order: vertex 1 is (11, -1, 0) where the skinned body
            // has (11, 1, 0). The part's Z translation of 1 is not in the vertices and appears
            // only in local_world.
            Near(new Vector3(11, -1, 0), new Vector3(eyes.vertices[1].x, eyes.vertices[1].y, eyes.vertices[1].z));
            Assert.Equal(Matrix.CreateTranslation(0, 0, 1), eyes.local_world);
            Assert.Null(skin.getSubmeshByName("tail"));
            // Only the costume bones listed on the hat, 2 and 4, can be looked up; bone 3 gives
            // null.
            Assert.Equal(4f, skin.getCostumeBone(4).mtx.Translation.X);
            Assert.Null(skin.getCostumeBone(3));

            // a global matrix that turns the mesh turns its normals too
            Assets.SkinMesh("skin_turned_" + compressed, parts, Matrix.CreateRotationX(-MathHelper.PiOver2), compressed);
            var turned = game.Content().Load<SkinMesh>("skin_turned_" + compressed).sub_meshes[0].vertices[0];
            Near(Vector3.UnitY, new Vector3(turned.nx, turned.ny, turned.nz));
        }

        [Fact]
        public void MeshReaderBuildsTransformAndSwapsWinding()
        {
            // Translation (1, 2, 3), scale 2 and a 90 degree turn about Z: UnitX scales to (2, 0,
            // 0), turns to (0, 2, 0) and moves to (1, 4, 3).
            Assets.Mesh("mesh", new[] { new Assets.Part { Name = "plate" } }, new Vector3(1, 2, 3), new Vector3(2, 2, 2), new Vector3(0, 0, MathHelper.PiOver2));

            var mesh = game.Content().Load<Mesh>("mesh");

            Assert.True(mesh.header.isValid());
            var plate = mesh.getSubmeshByName("plate");
            Assert.NotNull(plate);
            Assert.Null(mesh.getSubmeshByName("cup"));
            Near(new Vector3(1, 4, 3), Vector3.Transform(Vector3.UnitX, plate.local_world));
            // The swapped winding puts (1, 1) at vertex 1 and a y of -1 at vertex 2.
            Assert.Equal(1f, plate.vertices[1].x);
            Assert.Equal(1f, plate.vertices[1].y);
            Assert.Equal(-1f, plate.vertices[2].y);
            Assert.Equal(2f, plate.vertices[2].v);
        }

        [Fact]
        public void AnimMeshReaderReadsFramesAndBaseTransform()
        {
            var parts = new[] { new Assets.Part { Name = "a", Transform = Matrix.CreateTranslation(0, 0, 7) }, new Assets.Part { Name = "b" } };
            Assets.AnimMesh("animmesh", parts, 3, (n, f) => Matrix.CreateTranslation(f, n, 0));

            var mesh = game.Content().Load<AnimMesh>("animmesh");

            Assert.True(mesh.header.isValid());
            // Three frames per sub-mesh. Sub-mesh 1, frame 2 holds translation (f, n, 0) = (2, 1,
            // 0).
            Assert.Equal(3u, mesh.sub_meshes[1].nframes);
            Assert.Equal(new Vector3(2, 1, 0), mesh.sub_meshes[1].raw_transforms[2].mtx.Translation);
            Assert.Equal(Matrix.CreateTranslation(0, 0, 7), mesh.sub_meshes[0].local_world);
            // The quad has six vertices, two triangles with three vertices each.
            Assert.Equal(6, mesh.sub_meshes[0].vertices.Length);
            Assert.Equal(2f, mesh.sub_meshes[0].vertices[1].v);
            Assert.Equal("b", mesh.getNameSubmeshByID(1));
            // A sub-mesh ID past the last one gives an empty name rather than throwing.
            Assert.Equal("", mesh.getNameSubmeshByID(2));
            Assert.Same(mesh.sub_meshes[0], mesh.getSubmeshByName("a"));
        }

        [Fact]
        public void AnimationReaderReadsTablesAppliesEnvironmentAndUpdatesFrames()
        {
            // Three frames, two bones and two meshes, with an environment scale of 2 applied to
            // both bone and mesh transforms.
            Assets.Animation("anims/walk", 3, 2, 2, (f, b) => Matrix.CreateTranslation(f, b, 0), (m, f) => Matrix.CreateTranslation(m, f, 1), Matrix.CreateScale(2));

            var anim = game.Content().Load<Animation>("anims/walk");

            Assert.Equal("walk", anim.Name);
            Assert.True(anim.header.isValid());
            Assert.Equal(3u, anim.header.nframes);
            Assert.Equal(30u, anim.header.framerate);
            Assert.Equal(2u, anim.header.nbones);
            Assert.Equal(2, anim.count_meshes);
            // raw_frames[5] holds frame 2 of bone 1: (2, 1, 0) doubled by the scale gives (4, 2,
            // 0).
            Assert.Equal(new Vector3(4, 2, 0), anim.raw_frames[5].mtx.Translation);
            Assert.Equal(0, anim.raw_frames[5].parent_id);
            anim.updateFrame(2);
            Assert.Equal(new Vector3(4, 2, 0), anim.absolute_bones[1].Translation);
            // Mesh 1 at frame 2 is (1, 2, 1) before scaling and (2, 4, 2) after it.
            Assert.Equal(new Vector3(2, 4, 2), anim.absolute_mesh_transform[1].Translation);
        }

        [Fact]
        public void TickleLoopGetsItsReversedHalf()
        {
            // The loader gives this path special handling: the animation's name comes from the
            // last path segment, and its frames are followed by the same frames in reverse.
            const string asset = "3DAssets/bunny/anims/Interactions/Tickle/Tickle_loop";
            Assets.Animation(asset, 3, 1, 1, (f, b) => Matrix.CreateTranslation(f, 0, 0), (m, f) => Matrix.CreateTranslation(0, f, 0), Matrix.Identity);

            var anim = game.Content().Load<Animation>(asset);

            Assert.Equal("Tickle_loop", anim.Name);
            Assert.Equal(6u, anim.header.nframes);
            // Three written frames become six played as 0, 1, 2, 2, 1, 0, for the bone X and the
            // mesh Y alike.
            float[] forwardThenBack = { 0, 1, 2, 2, 1, 0 };
            for (int f = 0; f < 6; f++)
            {
                anim.updateFrame(f);
                Assert.Equal(forwardThenBack[f], anim.absolute_bones[0].Translation.X);
                Assert.Equal(forwardThenBack[f], anim.absolute_mesh_transform[0].Translation.Y);
            }
        }
    }
}
