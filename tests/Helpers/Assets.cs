/*
 * Builds the binary payloads that Engine3D's readers parse and hands each one to Xnb for writing
 * as an .xnb. Each format is assembled in memory with Xnb.Bytes: Header first (Animation writes
 * its own), then for each part a SubHeader, placement data and Vertex records. The result is
 * wrapped by Xnb.Block, and SkinMesh and Animation put extra fields ahead of that block. A Part's
 * defaults give an identity-placed quad reaching 1 from its centre.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;

namespace Bunny.Tests
{
    /// <summary>Writes the Engine3D formats the tests load, in the layout each reader reads.</summary>
    public static class Assets
    {
        /// <summary>One sub-mesh: a list (Primitive 0) or strip (1) of triangles, with normal (0,0,1) and texture coordinates (x, y).</summary>
        public class Part
        {
            public string Name;
            public int Primitive;
            public Vector3[] Triangles = Quad(1);
            /// <summary>
            /// Only SkinMesh and AnimMesh write this; Mesh places parts with its own translation,
            /// scale and rotation.
            /// </summary>
            public Matrix Transform = Matrix.Identity;
            public bool Skinned;
            public int Bone;
            /// <summary>
            /// When this is non-null, SkinMesh sets a flag and appends the list; when it is null,
            /// neither is written.
            /// </summary>
            public int[] CostumeBones;
        }

        /// <summary>Two triangles of a square of the given half size in the XY plane, counter-clockwise seen from +Z.</summary>
        public static Vector3[] Quad(float size) => new[]
        {
            new Vector3(-size, -size, 0), new Vector3(size, -size, 0), new Vector3(size, size, 0),
            new Vector3(-size, -size, 0), new Vector3(size, size, 0), new Vector3(-size, size, 0),
        };

        /// <summary>
        /// Writes one 32-byte vertex: the position, the normal (0, 0, 1), then texture coordinates
        /// copied from x and y. This matches the vertex size 32 that Mesh and AnimMesh declare.
        /// </summary>
        static void Vertex(BinaryWriter w, Vector3 p)
        {
            w.Write(p.X); w.Write(p.Y); w.Write(p.Z);
            w.Write(0f); w.Write(0f); w.Write(1f);
            w.Write(p.X); w.Write(p.Y);
        }

        /// <summary>Tag, version 1, magic and item count: the header every format but Animation starts with.</summary>
        static void Header(BinaryWriter w, string tag, uint magic, int count)
        {
            // With the writer's default UTF-8 encoding, a four-letter ASCII tag takes four bytes.
            w.Write(tag.ToCharArray());
            w.Write(1u);
            w.Write(magic);
            w.Write((uint)count);
        }

        /// <summary>
        /// Writes SUBM, the name padded to 64 bytes, the fixed words 0 and 1, the magic, the
        /// primitive type, a 1, the vertex count and the size of each vertex in bytes.
        /// </summary>
        static void SubHeader(BinaryWriter w, string name, int vertices, int vertexSize, uint magic = 0x1689F2ABu, int primitive = 0)
        {
            w.Write("SUBM".ToCharArray());
            w.WriteName(name, 64);
            w.Write(0u);
            w.Write(1u);
            w.Write(magic);
            w.Write(primitive);
            w.Write(1);
            w.Write((uint)vertices);
            w.Write((uint)vertexSize);
        }

        public static void Skeleton(string asset, string[] bones, bool compressed)
        {
            var raw = Xnb.Bytes(w =>
            {
                Header(w, "SKEL", 0x93fd3726u, bones.Length);
                for (int i = 0; i < bones.Length; i++)
                {
                    w.WriteName(bones[i], 32);
                    // Parent index i - 1: the first bone gets -1 and every later bone hangs from
                    // the one before it, forming a single chain.
                    w.Write(i - 1);
                    w.Write(Matrix.CreateTranslation(0, i, 0));
                    w.Write(Matrix.Identity);
                }
            });
            Xnb.Write(asset, "Engine3D.SkeletonReader, Engine3D", Xnb.Block(raw, compressed));
        }

        /// <summary>A skinned mesh: every vertex of a skinned part has bones (Bone, Bone, -1, -1) weighted 3, 1, 0, 0.</summary>
        public static void SkinMesh(string asset, Part[] parts, Matrix global, bool compressed)
        {
            var raw = Xnb.Bytes(w =>
            {
                Header(w, "SKIN", 0xFF858F0Bu, parts.Length);
                foreach (var part in parts)
                {
                    // Each vertex takes 64 bytes: the 32 from Vertex plus four bone indices and
                    // four weights at 16 bytes each.
                    SubHeader(w, part.Name, part.Triangles.Length, 64, 0x3674F20Fu);
                    w.Write(part.Skinned ? 1 : 0);
                    w.Write(part.CostumeBones != null ? 1 : 0);
                    w.Write(part.Transform);
                    foreach (var p in part.Triangles)
                    {
                        Vertex(w, p);
                        // Bone is written twice, so the weights 3 and 1 both fall on the same
                        // bone, and the -1 slots carry weight 0.
                        w.Write(part.Bone); w.Write(part.Bone); w.Write(-1); w.Write(-1);
                        w.Write(3f); w.Write(1f); w.Write(0f); w.Write(0f);
                    }
                    if (part.CostumeBones != null)
                    {
                        w.Write(part.CostumeBones.Length);
                        foreach (var bone in part.CostumeBones)
                        {
                            w.Write(bone);
                            // Each costume bone's first matrix is a translation of (bone, 0, 0);
                            // the second is identity.
                            w.Write(Matrix.CreateTranslation(bone, 0, 0));
                            w.Write(Matrix.Identity);
                        }
                    }
                }
            });
            Xnb.Write(asset, "Engine3D.SkinMeshReader, Engine3D", Xnb.Bytes(w =>
            {
                // The payload puts a false flag and the global matrix ahead of the block.
                w.Write(false);
                w.Write(global);
                w.Write(Xnb.Block(raw, compressed));
            }));
        }

        /// <summary>A mesh whose parts are placed by translation, scale and rotation (x, y, z of each).</summary>
        public static void Mesh(string asset, Part[] parts, Vector3 translation, Vector3 scale, Vector3 rotation)
        {
            var raw = Xnb.Bytes(w =>
            {
                Header(w, "MESH", 0xff858f0bu, parts.Length);
                foreach (var part in parts)
                {
                    SubHeader(w, part.Name, part.Triangles.Length, 32, primitive: part.Primitive);
                    // Nine floats follow the sub-header: translation, scale and rotation, each as
                    // x, y, z. Every part gets the same three.
                    foreach (var v in new[] { translation, scale, rotation })
                    {
                        w.Write(v.X); w.Write(v.Y); w.Write(v.Z);
                    }
                    foreach (var p in part.Triangles)
                        Vertex(w, p);
                }
            });
            Xnb.Write(asset, "Engine3D.MeshReader, Engine3D", Xnb.Block(raw, false));
        }

        /// <summary>An animated mesh: each part has its base transform and frame(part, frame) as its per-frame matrix.</summary>
        public static void AnimMesh(string asset, Part[] parts, int frames, Func<int, int, Matrix> frame)
        {
            var raw = Xnb.Bytes(w =>
            {
                Header(w, "AMSH", 0xFF858F0Bu, parts.Length);
                // The frame count sits between the header and the first part.
                w.Write((uint)frames);
                for (int n = 0; n < parts.Length; n++)
                {
                    SubHeader(w, parts[n].Name, parts[n].Triangles.Length, 32);
                    w.Write(parts[n].Transform);
                    foreach (var p in parts[n].Triangles)
                        Vertex(w, p);
                    // Each part's frame matrices follow its vertices, frame(n, f) for f from 0 to
                    // frames - 1.
                    for (int f = 0; f < frames; f++)
                        w.Write(frame(n, f));
                }
            });
            Xnb.Write(asset, "Engine3D.AnimMeshReader, Engine3D", Xnb.Block(raw, true));
        }

        /// <summary>An animation: bone(frame, bone) and mesh(mesh, frame) give its tables; env is applied by the reader.</summary>
        public static void Animation(string asset, int frames, int bones, int meshes, Func<int, int, Matrix> bone, Func<int, int, Matrix> mesh, Matrix env, bool compressed = true)
        {
            var raw = Xnb.Bytes(w =>
            {
                // ANIM does not use Header: after the tag, version 1 and magic it writes frames, a
                // fixed 30 and the bone count.
                w.Write("ANIM".ToCharArray());
                w.Write(1u);
                w.Write(0x0965EFCCu);
                w.Write((uint)frames);
                w.Write(30u);
                w.Write((uint)bones);
                // The bone table is frame-major: every bone of frame 0 comes first, and each entry
                // is the matrix followed by a parent of b - 1.
                for (int f = 0; f < frames; f++)
                    for (int b = 0; b < bones; b++)
                    {
                        w.Write(bone(f, b));
                        w.Write(b - 1);
                    }
                // The mesh count is written signed, unlike the unsigned counts above. The mesh
                // table is mesh-major, with all frames of mesh 0 first.
                w.Write(meshes);
                for (int m = 0; m < meshes; m++)
                    for (int f = 0; f < frames; f++)
                        w.Write(mesh(m, f));
            });
            Xnb.Write(asset, "Engine3D.AnimationReader, Engine3D", Xnb.Bytes(w =>
            {
                w.Write(env);
                w.Write(Xnb.Block(raw, compressed));
            }));
        }
    }
}
