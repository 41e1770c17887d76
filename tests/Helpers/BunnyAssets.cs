using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Bunny.Tests
{
    /// <summary>
    /// A blank placeholder bunny (no art): a white body, two ears, a foot and two eyes as flat quads,
    /// the bones Bunny.load looks up, its textures, a costume and the animations the tests play.
    /// </summary>
    public static class BunnyAssets
    {
        public static readonly string[] Bones = { "B_Bassin01", "B_Oreille_G2", "B_Oreille_D2", "B_BPiedG", "B_BPiedD" };
        public static readonly Vector3 EyeLeft = new Vector3(-70, 120, 0), EyeRight = new Vector3(70, 120, 0);

        static Assets.Part Quad(string name, float size, Vector3 centre, int bone, bool skinned = true) =>
            new Assets.Part { Name = name, Skinned = skinned, Bone = bone, Triangles = Assets.Quad(size).Select(p => p + centre).ToArray() };

        public static void Write()
        {
            Assets.Skeleton("3DAssets/bunny/bunny_skel", Bones, true);
            Assets.SkinMesh("3DAssets/bunny/bunny_skin", new[]
            {
                Quad("body", 50, new Vector3(0, 50, 0), 0),
                Quad("ear_left", 10, new Vector3(-30, 110, 0), 1),
                Quad("ear_right", 10, new Vector3(30, 110, 0), 2),
                Quad("feet", 5, new Vector3(0, 2, 10), 3),
                Quad("eye_left", 8, Vector3.Zero, 0, false),
                Quad("eye_right", 8, Vector3.Zero, 0, false),
            }, Matrix.Identity, true);
            Xnb.Texture("3DAssets/costumes/textures/BunnyNaked", 4, 4, Color.White);
            Xnb.Texture("3DAssets/costumes/textures/Blue", 4, 4, Color.Blue);
            Xnb.Texture("3DAssets/bunny/Shadow", 4, 4, new Color(0, 0, 0, 200));
            Assets.SkinMesh("3DAssets/costumes/skins/hat", new[] { Quad("hat", 15, new Vector3(0, 140, 0), 0) }, Matrix.Identity, false);
            Xnb.Texture("3DAssets/costumes/skins/hat_tex", 4, 4, Color.Lime);
            foreach (var name in new[] { "Idle/Idle_Blink", "Interactions/Tummy/Poke2", "Interactions/Run/Run_side" })
                Animation("3DAssets/bunny/anims/" + name, 6);
            // the idle cycle bobs the ears, the dance sways the body
            Animation("3DAssets/bunny/anims/Idle/Idle_Look", 6, 10, (f, b) => b == 1 || b == 2 ? 10 * MathF.Sin(f * MathF.PI / 5) * Vector3.UnitY : Vector3.Zero);
            Animation("3DAssets/bunny/anims/Interactions/Dance/Dance_all", 6, 30, (f, b) => b == 0 ? 20 * MathF.Sin(f * MathF.PI / 7.5f) * Vector3.UnitX : Vector3.Zero);
            // the example's button: its normal and pressed halves
            Xnb.Texture("UI/button", 2, 1, Color.LightGray, Color.DarkGray);
        }

        /// <summary>An animation of the bunny: bone b raised 20 b and moved by motion(frame, bone), eyes in place, the body meshes still.</summary>
        public static void Animation(string asset, int meshes, int frames = 10, Func<int, int, Vector3> motion = null) =>
            Assets.Animation(asset, frames, Bones.Length, meshes, (f, b) => Matrix.CreateTranslation(new Vector3(0, 20 * b, 0) + (motion?.Invoke(f, b) ?? Vector3.Zero)),
                (m, f) => m == 4 ? Matrix.CreateTranslation(EyeLeft) : m == 5 ? Matrix.CreateTranslation(EyeRight) : Matrix.Identity, Matrix.Identity);
    }
}
