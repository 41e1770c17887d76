using System.IO;
using Microsoft.Xna.Framework;

namespace Bunny.Tests
{
    /// <summary>Writes the Engine3D formats the tests load, in the layout each reader reads.</summary>
    public static class Assets
    {
        public static void Skeleton(string asset, string[] bones, bool compressed)
        {
            var raw = Xnb.Bytes(w =>
            {
                w.Write("SKEL".ToCharArray());
                w.Write(1u);
                w.Write(0x93fd3726u);
                w.Write((uint)bones.Length);
                for (int i = 0; i < bones.Length; i++)
                {
                    w.WriteName(bones[i], 32);
                    w.Write(i - 1);
                    w.Write(Matrix.CreateTranslation(0, i, 0));
                    w.Write(Matrix.Identity);
                }
            });
            Xnb.Write(asset, "Engine3D.SkeletonReader, Engine3D", Xnb.Block(raw, compressed));
        }
    }
}
