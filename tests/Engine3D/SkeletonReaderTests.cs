/*
 * Writes an LZF-compressed skeleton of five bones and loads it, then checks the header, each
 * name's index, the bind transforms and the -1 answer for an unknown name.
 */
using Engine3D;
using Xunit;

namespace Bunny.Tests.Engine3D
{
    [Collection("Game")]
    public class SkeletonReaderTests
    {
        private readonly GameFixture game;

        public SkeletonReaderTests(GameFixture game) => this.game = game;

        [Fact]
        public void LzfCompressedSkeletonLoadsAndFindsBonesByName()
        {
            string[] names = { "B_Bassin01", "B_Oreille_G2", "B_Oreille_D2", "B_Bassin01_child", "B_BPiedG" };
            Assets.Skeleton("skeleton_lzf", names, true);

            var skeleton = game.Content().Load<Skeleton>("skeleton_lzf");

            Assert.True(skeleton.header.isValid());
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(i, skeleton.getBoneID(names[i]));
                // Assets.Skeleton writes bone i's bind transform as a translation of (0, i, 0), so
                // its Y equals the index.
                Assert.Equal(i, skeleton.bind_transform[i].Translation.Y);
            }
            Assert.Equal(-1, skeleton.getBoneID("B_Unknown"));
        }
    }
}
