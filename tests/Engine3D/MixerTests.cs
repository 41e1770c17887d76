/*
 * Checks how Mixer blends cycles and actions into its pose. Load writes a ten-frame, two-bone
 * animation whose bone and mesh transforms all carry x as their translation X. The pose's X
 * therefore shows which animation dominates and how far a blend has gone. init's second argument
 * sizes pose_meshes, as the last test reads pose_meshes[2] after init(2, 3).
 */
using Engine3D;
using Microsoft.Xna.Framework;
using Xunit;

namespace Bunny.Tests.Engine3D
{
    [Collection("Game")]
    public class MixerTests
    {
        private readonly GameFixture game;

        public MixerTests(GameFixture game) => this.game = game;

        Animation Load(string name, float x, int meshes = 1)
        {
            Assets.Animation("mixer/" + name, 10, 2, meshes, (f, b) => Matrix.CreateTranslation(x, f, 0), (m, f) => Matrix.CreateTranslation(x, m, 0), Matrix.Identity);
            return game.Content().Load<Animation>("mixer/" + name);
        }

        [Fact]
        public void ActionBlendsInHoldsBlendsOutOverTheCycleAndIsFreed()
        {
            var mixer = new Mixer();
            mixer.init(2, 1);
            // With zero blend times the cycle takes full effect on the first update, so X = 1.
            mixer.playCycle(Load("cycle", 1), 0f, 0f);
            mixer.update(0.1f);
            Assert.Equal(1f, mixer.pose[0].Translation.X);
            Assert.Equal(2, mixer.CurrentFrame(Mixer.TTypeAnim.CYCLE));
            Assert.False(mixer.hasAction());

            mixer.playAction(Load("action", 3), 0.1f, 0.1f);
            Assert.True(mixer.hasAction());
            mixer.update(0.05f);
            // Halfway through the 0.1 s blend-in, X = 1 + (3 - 1) * 0.5 = 2; after 0.15 s the
            // action has fully taken over at X = 3.
            Assert.Equal(2f, mixer.pose[0].Translation.X, 4);
            mixer.update(0.1f);
            Assert.Equal(3f, mixer.pose[0].Translation.X);
            Assert.Equal(4, mixer.CurrentFrame(Mixer.TTypeAnim.ACTION));

            bool blendedOut = false;
            // Twenty steps of 0.02 s give 0.4 s, enough for the action to end. Some step must show
            // X strictly between 1 and 3, which proves a gradual blend-out rather than a jump.
            for (int i = 0; i < 20 && mixer.hasAction(); i++)
            {
                mixer.update(0.02f);
                float x = mixer.pose[0].Translation.X;
                blendedOut |= x > 1f && x < 3f;
            }
            Assert.True(blendedOut);
            Assert.False(mixer.hasAction());
            mixer.update(0.02f);
            // Once the action is freed the pose is back on the cycle alone, and the cycle count is
            // still 1.
            Assert.Equal(1f, mixer.pose[0].Translation.X);
            Assert.Equal(1, mixer.CyclesCount());
        }

        [Fact]
        public void RemovesCyclesAndActions()
        {
            var mixer = new Mixer();
            mixer.init(2, 1);
            mixer.playCycle(Load("c1", 1), 0.1f, 0.1f);
            mixer.playCycle(Load("c2", 2), 0.1f, 0.1f);
            mixer.playAction(Load("a1", 3), 0.1f, 0.1f);
            Assert.Equal(2, mixer.CyclesCount());

            // ClearOldCycle drops the older cycle; after the update X = 2, which shows that c2 is
            // the one kept.
            mixer.ClearOldCycle();
            Assert.Equal(1, mixer.CyclesCount());
            mixer.removeAllActions();
            Assert.False(mixer.hasAction());
            mixer.update(0.3f);
            Assert.Equal(1, mixer.CyclesCount());
            Assert.Equal(2f, mixer.pose[0].Translation.X);
            // With no action playing, the action frame reads 0.
            Assert.Equal(0, mixer.CurrentFrame(Mixer.TTypeAnim.ACTION));
            mixer.removeAllCycles();
            Assert.Equal(0, mixer.CyclesCount());
        }

        [Fact]
        public void ExtraMeshesTakeTheFirstMeshOnlyWithHackMeshes()
        {
            var mixer = new Mixer();
            mixer.init(2, 3);
            // The animation holds one mesh while the mixer expects three. Without HackMeshes, the
            // extra entries stay at identity.
            mixer.playCycle(Load("one_mesh", 5), 0f, 0f);
            mixer.update(0.01f);
            Assert.Equal(Matrix.Identity, mixer.pose_meshes[2]);

            // With HackMeshes, mesh 0's transform, here (5, 0, 0), is copied to the extra mesh
            // entries as well.
            mixer.HasHackMeshes = true;
            mixer.update(0.01f);
            Assert.Equal(new Vector3(5, 0, 0), mixer.pose_meshes[0].Translation);
            Assert.Equal(new Vector3(5, 0, 0), mixer.pose_meshes[2].Translation);
        }
    }
}
