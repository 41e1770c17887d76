/*
 * Tests AnimMesh playback on a generated three-frame mesh with one sub-mesh, stepping it by
 * nextFrame and by update. Load writes and loads the asset. Frame reads the current frame back
 * from the sub-mesh's translation X.
 */
using Engine3D;
using Microsoft.Xna.Framework;
using Xunit;

namespace Bunny.Tests.Engine3D
{
    [Collection("Game")]
    public class AnimMeshTests
    {
        private readonly GameFixture game;

        public AnimMeshTests(GameFixture game) => this.game = game;

        AnimMesh Load()
        {
            // Frame f is translated by (f, 0, 0), so translation X equals the frame index.
            Assets.AnimMesh("playback", new[] { new Assets.Part { Name = "wing" } }, 3, (n, f) => Matrix.CreateTranslation(f, 0, 0));
            return game.Content().Load<AnimMesh>("playback");
        }

        static float Frame(AnimMesh mesh) => mesh.sub_meshes[0].curr_mtx_frame.Translation.X;

        [Fact]
        public void NextFrameWrapsWhenLoopingAndClampsAndFinishesOtherwise()
        {
            var mesh = Load();
            // Before play is called, nextFrame does not advance.
            mesh.nextFrame();
            Assert.Equal(0, mesh.sub_meshes[0].curr_frame);

            mesh.play(true);
            mesh.nextFrame();
            mesh.nextFrame();
            Assert.Equal(2f, Frame(mesh));
            // While looping, stepping past the last frame (2) wraps to frame 0, and the mesh never
            // reports finished.
            mesh.nextFrame();
            Assert.Equal(0f, Frame(mesh));
            Assert.False(mesh.isFinish());

            // For a one-shot clip, three steps stop at the last frame, 2, and the mesh reports
            // finished.
            mesh.play(false);
            for (int i = 0; i < 3; i++)
                mesh.nextFrame();
            Assert.Equal(2f, Frame(mesh));
            Assert.True(mesh.isFinish());

            mesh.stop();
            Assert.True(mesh.isFinish());
        }

        [Fact]
        public void UpdatePlaysThirtyFramesASecondAndFinishesOneShotClips()
        {
            var mesh = Load();
            mesh.play(true);
            // At 30 frames a second, 0.15 s is 4.5 frames; with three frames looping, 4 mod 3
            // gives frame 1.
            mesh.update(0.15f);
            Assert.Equal(1f, Frame(mesh));
            Assert.False(mesh.isFinish());

            mesh.play(false);
            // Resetting the sub-mesh life starts the one-shot clip over: 0.05 s gives frame 1 (1.5
            // frames), then 0.15 s in total clamps at frame 2 and finishes.
            mesh.ResetSubMeshLife();
            mesh.update(0.05f);
            Assert.Equal(1f, Frame(mesh));
            Assert.False(mesh.isFinish());
            mesh.update(0.1f);
            Assert.Equal(2f, Frame(mesh));
            Assert.True(mesh.isFinish());
        }

        [Fact]
        public void YawAndWorldReachEverySubMesh()
        {
            var mesh = Load();
            // Yaw and setWorld on the mesh pass through to each sub-mesh.
            mesh.Yaw = 1.5f;
            mesh.setWorld(Matrix.CreateScale(3));

            Assert.Equal(1.5f, mesh.sub_meshes[0].Yaw);
            Assert.Equal(Matrix.CreateScale(3), mesh.sub_meshes[0].local_world);
        }
    }
}
