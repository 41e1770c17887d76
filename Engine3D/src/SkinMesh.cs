/*
 * Holds a skinned mesh made of named sub-meshes and loads it through the XNA content pipeline.
 * SkinMeshReader reads a header and an optionally compressed payload. For each sub-mesh it then
 * reads a header, a local transform, the vertices and, for costume meshes, a list of bone
 * matrices, and while reading it reorders vertices, flips texture v, normalizes weights and bakes
 * a global matrix into positions and normals. At render time each sub-mesh uploads its vertices to
 * a GPU buffer on first use and draws them with one of three effect kinds, while the SkinMesh
 * render methods restore the caller's world matrix around the sub-mesh calls. Lookups by sub-mesh
 * name or costume bone id scan the arrays linearly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace Engine3D
{
    /// <summary>
    /// sub_meshes is filled by SkinMeshReader with header.nmeshes entries, and every method here
    /// indexes it directly, so it must be set before rendering or lookup.
    /// </summary>
    public class SkinMesh
    {
        public THeader header = new THeader();
        public SkinSubMesh[] sub_meshes;

        public void render(GraphicsDevice device, BasicEffect effect)
        {
            // Each sub-mesh render multiplies its local_world into effect.World, so the caller's
            // world is restored before every sub-mesh. Without this, transforms would compound:
            // the second sub-mesh would get local1 * local0 * world.
            Matrix static_world = effect.World;

            for (int i = 0; i < sub_meshes.Length; ++i)
            {
                effect.World = static_world;
                sub_meshes[i].render(device, effect);
            }
            // Leaves the effect with the caller's original world after the last sub-mesh changed
            // it.
            effect.World = static_world;
        }

        public void render(GraphicsDevice device, SkinnedEffect effect)
        {
            Matrix static_world = effect.World;

            for (int i = 0; i < sub_meshes.Length; ++i)
            {
                effect.World = static_world;
                sub_meshes[i].render(device, effect);
            }
            effect.World = static_world;
        }

        /// <summary>
        /// The generic Effect path never touches a world matrix, and the sub-mesh overload it calls
        /// does not apply local_world, so any transform must already be set in the effect's own
        /// parameters.
        /// </summary>
        public void render(GraphicsDevice device, Effect effect)
        {
            for (int i = 0; i < sub_meshes.Length; ++i)
            {
                sub_meshes[i].render(device, effect);
            }
        }

        /// <summary>
        /// Names are stored as 64 chars padded with zero chars, and a stored name is compared only
        /// up to a zero char, so a name with no zero in its 64 chars never matches. The inner loop
        /// tests every zero position, but only the first gives a string without zeros: "arm\0\0"
        /// builds "arm" at k=3 and "arm\0" at k=4. Returns the first matching sub-mesh, or null.
        /// </summary>
        public SkinSubMesh getSubmeshByName(string name)
        {
            for (int i = 0; i < sub_meshes.Length; ++i)
            {
                for (int k = 0; k < sub_meshes[i].header.name.Length; ++k)
                {
                    if (sub_meshes[i].header.name[k] == (char)0)
                    {
                        string my_name = new string(sub_meshes[i].header.name, 0, k);
                        if (my_name == name)
                        {
                            return sub_meshes[i];
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Searches sub-meshes in order and returns the first costume bone with this id, or null.
        /// costume_bones stays null for sub-meshes that are not costume meshes or that list no
        /// bones, hence the skip.
        /// </summary>
        public SkinSubMesh.TCostumeBone getCostumeBone(int bone_id)
        {
            for (int j = 0; j < sub_meshes.Length; ++j)
            {
                if (sub_meshes[j].costume_bones == null)
                    continue;

                for (int i = 0; i < sub_meshes[j].costume_bones.Length; ++i)
                {
                    if (sub_meshes[j].costume_bones[i].bone_id == bone_id)
                    {
                        return sub_meshes[j].costume_bones[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Header of the whole mesh file. isValid accepts it only when both version and magic equal
        /// the constants below.
        /// </summary>
        public class THeader
        {
            private static uint current_version = 0x000001;
            private static uint magic_code = 0xFF858F0B;

            public bool isValid()
            {
                return version == current_version && magic == magic_code;
            }

            public char[] tag = new char[4];
            public uint version;
            public uint magic;
            public uint nmeshes = 0;
        }

        public class SkinSubMesh
        {
            /// <summary>
            /// Four matches the four bone id slots and four weight slots in TVertex.
            /// </summary>
            public static uint max_weights = 4;

            public static Vector3 light_dir = new Vector3(-0.5f, -0.3f, -0.8f);
            public static Color ambient_color = new Color(119, 119, 119);
            public static Vector3 specular_color = new Vector3(0.3f, 0.3f, 0.3f);
            public static Vector3 diffuse_color = new Vector3(0.7f, 0.7f, 0.7f);

            /// <summary>
            /// Per-sub-mesh header with the same version and magic check as the outer header, but
            /// its own magic value. primitive, vertex_format and type_mesh hold raw ints read from
            /// the file and are compared against the enums below.
            /// </summary>
            public class THeader
            {
                private static uint current_version = 0x000001;
                private static uint magic_code = 0x3674F20F;

                public bool isValid()
                {
                    return version == current_version && magic == magic_code;
                }

                public enum SVertexFormat
                {
                    NONE = 0,
                    POSITION_NORMAL_TEXCOORD_BONEID_WEIGHT = 1,
                }

                public enum SPrimitive
                {
                    TRIANGLE = 0,
                    TRIANGLE_STRIP = 1,
                }

                public enum TTypeMesh
                {
                    BASIC = 0,
                    COSTUME_MESH = 1,
                }

                /// <summary>
                /// The render methods treat any primitive value other than 1 as a triangle list.
                /// </summary>
                public bool isTriangleStrip()
                {
                    return primitive == (int)SPrimitive.TRIANGLE_STRIP;
                }

                public char[] tag = new char[4];
                public char[] name = new char[64];
                public uint total_size;
                public uint version;
                public uint magic;
                public int primitive;
                public int vertex_format;
                public uint numvtxs;
                public uint size_of_vtx;
                public int has_skinning;
                public int type_mesh = (int)TTypeMesh.BASIC;
            }

            public class TTransform
            {
                public Matrix mtx;
            }

            /// <summary>
            /// Vertex layout uploaded to the GPU as is. The VertexDeclaration offsets follow the
            /// field order: position at 0, normal at 12, texture coordinate at 24, the four sbyte
            /// bone ids at 32 and the four weights at 36, for 52 bytes in all.
            /// </summary>
            public struct TVertex : IVertexType
            {
                public float x, y, z;
                public float nx, ny, nz;
                public float u, v;

                public sbyte bone_id0;
                public sbyte bone_id1;
                public sbyte bone_id2;
                public sbyte bone_id3;

                public float bone_weight0;
                public float bone_weight1;
                public float bone_weight2;
                public float bone_weight3;

                public static readonly int SizeInBytes = 23 * 4;

                /// <summary>
                /// Byte4 reads each bone id as an unsigned byte, so an id of -1 would reach the
                /// shader as 255. The reader replaces negative ids with 0 before upload.
                /// </summary>
                public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
                    new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                    new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0), 
                    new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
                    new VertexElement(32, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0),
                    new VertexElement(36, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0));

                VertexDeclaration IVertexType.VertexDeclaration
                {
                    get { return VertexDeclaration; }
                }
            }

            /// <summary>
            /// Filled only for costume sub-meshes. The reader stores both matrices exactly as read,
            /// without applying the global matrix.
            /// </summary>
            public class TCostumeBone
            {
                public int bone_id;
                public Matrix mtx;
                public Matrix mtx_transform;
            }

            public SkinSubMesh.THeader header = new SkinSubMesh.THeader();
            public TTransform transform = new TTransform();
            public TVertex[] vertices;
            public TCostumeBone[] costume_bones;
            /// <summary>
            /// The reader sets this to a copy of transform.mtx, and the BasicEffect and
            /// SkinnedEffect paths multiply it in front of the effect's world.
            /// </summary>
            public Matrix local_world;
            public bool enable = true;

            public Texture2D texture;
            /// <summary>
            /// Created from vertices on first render and kept afterwards, so later edits to
            /// vertices reach the GPU only after another prepareVertexBuffer call.
            /// </summary>
            private VertexBuffer vb;

            /// <summary>
            /// Requires vertices to be set, and uploads the whole array into a write-only buffer.
            /// </summary>
            public void prepareVertexBuffer(GraphicsDevice device)
            {
                vb = new VertexBuffer(device, typeof(TVertex), vertices.Length, BufferUsage.WriteOnly);
                vb.SetData<TVertex>(vertices);
            }

            /// <summary>
            /// Does nothing when enable is false. The lighting values set below overwrite, for
            /// every sub-mesh, whatever the caller configured on the effect.
            /// </summary>
            public void render(GraphicsDevice device, BasicEffect effect)
            {
                if (!enable) return;
                  
                if (vb == null)
                    prepareVertexBuffer(device);

                PrimitiveType pt = header.isTriangleStrip() ? PrimitiveType.TriangleStrip : PrimitiveType.TriangleList;
                
                // When there is no texture, texturing is switched off so that a texture left on
                // the effect by an earlier sub-mesh is not drawn.
                if (texture != null)
                {
                    effect.Texture = texture;
                    effect.TextureEnabled = true;
                }
                else
                {
                    effect.TextureEnabled = false;
                }

                effect.AmbientLightColor = Color.Gray.ToVector3();
                effect.DiffuseColor = Color.White.ToVector3();
                effect.SpecularColor = Vector3.Zero;
                effect.DirectionalLight0.Direction = Vector3.Down;
                // With XNA's row-vector matrices, the local transform is applied first and the
                // caller's world after it.
                effect.World = local_world * effect.World;
                effect.CurrentTechnique.Passes[0].Apply();

                device.SetVertexBuffer(vb);
                // The primitive count comes from the vertex count: a strip of n vertices gives n-2
                // triangles, and a list gives n/3 with integer division. For example, 9 vertices
                // draw 7 strip triangles or 3 list triangles.
                device.DrawPrimitives(pt, 0, header.isTriangleStrip() ? vertices.Length - 2 : vertices.Length / 3);
            }

            public void render(GraphicsDevice device, SkinnedEffect effect)
            {
                if (!enable) return;

                if (vb == null)
                    prepareVertexBuffer(device);

                PrimitiveType pt = header.isTriangleStrip() ? PrimitiveType.TriangleStrip : PrimitiveType.TriangleList;

                // Unlike the BasicEffect path, a null texture leaves the effect's earlier texture
                // in place.
                if (texture != null)
                {
                    effect.Texture = texture;
                }
                
                effect.AmbientLightColor = Color.Gray.ToVector3();
                effect.DiffuseColor = Color.White.ToVector3();
                effect.SpecularColor = Vector3.Zero;
                effect.DirectionalLight0.Direction = Vector3.Down;
                effect.World = local_world * effect.World;
                effect.CurrentTechnique.Passes[0].Apply();

                device.SetVertexBuffer(vb);
                device.DrawPrimitives(pt, 0, header.isTriangleStrip() ? vertices.Length - 2 : vertices.Length / 3);
            }

            public void render(GraphicsDevice device, Effect effect)
            {
                if (!enable) return;

                if (vb == null)
                    prepareVertexBuffer(device);

                PrimitiveType pt = header.isTriangleStrip() ? PrimitiveType.TriangleStrip : PrimitiveType.TriangleList;

                if (texture != null)
                {
                    // Only the texture is set here. Lighting and world come from whatever the
                    // caller set on the effect, and pass 0 of its current technique is applied.
                    effect.Parameters["Texture"].SetValue(texture);
                }

                effect.CurrentTechnique.Passes[0].Apply();

                device.SetVertexBuffer(vb);
                device.DrawPrimitives(pt, 0, header.isTriangleStrip() ? vertices.Length - 2 : vertices.Length / 3);
            }
        }
    }

    /// <summary>
    /// Content reader that builds a SkinMesh from content data. existingInstance is ignored, and
    /// each read returns a new mesh.
    /// </summary>
    public class SkinMeshReader : ContentTypeReader<SkinMesh>
    {
        private List<Vector3> vtx_influences = new List<Vector3>();
        private List<float> vtx_weights = new List<float>();

        /// <summary>
        /// Returns true when v lies within a squared distance of 0.001 of any stored position, that
        /// is, closer than about 0.0316 units.
        /// </summary>
        private bool isVertex(Vector3 v)
        {
            for (int i = 0; i < this.vtx_influences.Count; ++i)
            {
                if (Vector3.DistanceSquared(this.vtx_influences[i], v) < 0.001f)
                {
                    return true;
                }
            }
            return false;
        }

        private bool hasInfluence(SkinMesh.SkinSubMesh.TVertex v, sbyte bone_id)
        {
            return
                v.bone_id0 == bone_id || v.bone_id1 == bone_id || v.bone_id2 == bone_id || v.bone_id3 == bone_id;
        }

        protected override SkinMesh Read(ContentReader reader, SkinMesh existingInstance)
        {
            SkinMesh skin_mesh = new SkinMesh();

            // from right to left
            bool from_max = reader.ReadBoolean();
            // mtx_global is later baked into every vertex position and normal, so the loaded mesh
            // renders without it.
            Matrix mtx_global = reader.ReadMatrix();

            // read flag for "do comppression"
            bool do_compression = reader.ReadBoolean();
            // size_of_stream is the uncompressed length, and in both branches stream ends up
            // holding that many bytes of mesh data.
            int size_of_stream = reader.ReadInt32();
            byte[] stream = new byte[size_of_stream];

            if (do_compression)
            {
                int size_compressed = reader.ReadInt32();
                byte[] compressed_stream = reader.ReadBytes(size_compressed);

                Lzf.LZF lzf = new Lzf.LZF();
                // Decompress writes into the preallocated stream array, so the uncompressed size
                // must be read before the compressed block.
                lzf.Decompress(compressed_stream, size_compressed, stream, size_of_stream);
            }
            else // uncompressed
            {
                reader.ReadInt32(); // total amount of bytes read
                // ReadBytes returns a new array, which replaces the one allocated above.
                stream = reader.ReadBytes(size_of_stream);
            }

            // All further parsing reads from this in-memory copy, in the little-endian order that
            // BinaryReader always uses.
            MemoryStream ms = new MemoryStream(stream);
            BinaryReader br = new BinaryReader(ms);
  
            // start of mesh header
            skin_mesh.header.tag = br.ReadChars(4);
            skin_mesh.header.version = br.ReadUInt32(); // unsigned int
            skin_mesh.header.magic = br.ReadUInt32(); // unsigned int	
            skin_mesh.header.nmeshes = br.ReadUInt32(); // unsigned int

            // nmeshes, read straight from the file, sizes the array and drives the loop below.
            skin_mesh.sub_meshes = new SkinMesh.SkinSubMesh[skin_mesh.header.nmeshes];

            // for each submesh
            for (int i = 0; i < skin_mesh.header.nmeshes; ++i)
            {
                skin_mesh.sub_meshes[i] = new SkinMesh.SkinSubMesh();
                // mesh header
                skin_mesh.sub_meshes[i].header.tag = br.ReadChars(4);
                // The name is a fixed 64-byte field. Each byte is widened to one char, which gives
                // the zero-terminated form that getSubmeshByName searches.
                byte[] name = br.ReadBytes(64);
                for (int k = 0; k < 64; ++k)
                {
                    skin_mesh.sub_meshes[i].header.name[k] = (char)name[k];
                }
                skin_mesh.sub_meshes[i].header.total_size = br.ReadUInt32(); // total submesh size (header + vertexdata)
                skin_mesh.sub_meshes[i].header.version = br.ReadUInt32(); // file version
                skin_mesh.sub_meshes[i].header.magic = br.ReadUInt32(); // CHUNK MAGIC
                skin_mesh.sub_meshes[i].header.primitive = br.ReadInt32();
                skin_mesh.sub_meshes[i].header.vertex_format = br.ReadInt32();
                skin_mesh.sub_meshes[i].header.numvtxs = br.ReadUInt32();
                skin_mesh.sub_meshes[i].header.size_of_vtx = br.ReadUInt32();
                skin_mesh.sub_meshes[i].header.has_skinning = br.ReadInt32();
                skin_mesh.sub_meshes[i].header.type_mesh = br.ReadInt32();

                skin_mesh.sub_meshes[i].transform.mtx.M11 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M12 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M13 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M14 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M21 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M22 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M23 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M24 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M31 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M32 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M33 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M34 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M41 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M42 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M43 = br.ReadSingle();
                skin_mesh.sub_meshes[i].transform.mtx.M44 = br.ReadSingle();
                // local_world starts as a copy of the file's transform. Matrix is a struct, so
                // later changes to either one do not affect the other.
                skin_mesh.sub_meshes[i].local_world = skin_mesh.sub_meshes[i].transform.mtx;

                // start of data blocks
                skin_mesh.sub_meshes[i].vertices = new SkinMesh.SkinSubMesh.TVertex[skin_mesh.sub_meshes[i].header.numvtxs];

                // When the sub-mesh is skinned or from_max is set, each group of three vertices is
                // stored in slot order 0, 2, 1, which swaps the last two vertices of every
                // triangle and reverses its winding. order cycles 0, 1, 2: at 1 the vertex goes
                // one slot ahead, at 2 one slot back, and -1 followed by ++ resets it. For
                // example, k = 3, 4, 5 land in slots 3, 5, 4, and a last vertex at order 1 with no
                // slot after it keeps its own index.
                int order = 0;
                for (int k = 0; k < skin_mesh.sub_meshes[i].header.numvtxs; ++k)
                {
                    int idx = k;
                    if (skin_mesh.sub_meshes[i].header.has_skinning == 1 || from_max)
                    {
                        if (order == 1 && k + 1 < skin_mesh.sub_meshes[i].header.numvtxs)
                        {
                            idx = k + 1;
                        }
                        else if (order == 2)
                        {
                            idx = k - 1;
                            order = -1;
                        }
                    }
                    {
					    skin_mesh.sub_meshes[i].vertices[idx] = new SkinMesh.SkinSubMesh.TVertex();

					    skin_mesh.sub_meshes[i].vertices[idx].x = br.ReadSingle();
					    skin_mesh.sub_meshes[i].vertices[idx].y = br.ReadSingle();
					    skin_mesh.sub_meshes[i].vertices[idx].z = br.ReadSingle();
                        skin_mesh.sub_meshes[i].vertices[idx].nx = br.ReadSingle();
                        skin_mesh.sub_meshes[i].vertices[idx].ny = br.ReadSingle();
                        skin_mesh.sub_meshes[i].vertices[idx].nz = br.ReadSingle();
					    skin_mesh.sub_meshes[i].vertices[idx].u = br.ReadSingle();
					    skin_mesh.sub_meshes[i].vertices[idx].v = br.ReadSingle();

                        // Flips v vertically, so that 0.25 becomes 0.75.
                        skin_mesh.sub_meshes[i].vertices[idx].v = 1.0f - skin_mesh.sub_meshes[i].vertices[idx].v;

                        // Each id is stored as a 32-bit int and truncated to sbyte, so ids outside
                        // -128..127 wrap around.
                        skin_mesh.sub_meshes[i].vertices[idx].bone_id0 = (sbyte)br.ReadInt32();
                        skin_mesh.sub_meshes[i].vertices[idx].bone_id1 = (sbyte)br.ReadInt32();
                        skin_mesh.sub_meshes[i].vertices[idx].bone_id2 = (sbyte)br.ReadInt32();
                        skin_mesh.sub_meshes[i].vertices[idx].bone_id3 = (sbyte)br.ReadInt32();

                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight0 = br.ReadSingle();
                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight1 = br.ReadSingle();
                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight2 = br.ReadSingle();
                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight3 = br.ReadSingle();

                        float sum = skin_mesh.sub_meshes[i].vertices[idx].bone_weight0 + skin_mesh.sub_meshes[i].vertices[idx].bone_weight1 + skin_mesh.sub_meshes[i].vertices[idx].bone_weight2 + skin_mesh.sub_meshes[i].vertices[idx].bone_weight3;
                        // Scales the four weights so they sum to 1: 2, 1, 1, 0 becomes 0.5, 0.25,
                        // 0.25, 0. A zero sum makes normalize infinite and the weights non-finite.
                        float normalize = 1.0f / sum;

                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight0 *= normalize;
                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight1 *= normalize;
                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight2 *= normalize;
                        skin_mesh.sub_meshes[i].vertices[idx].bone_weight3 *= normalize;

                        sum = skin_mesh.sub_meshes[i].vertices[idx].bone_weight0 + skin_mesh.sub_meshes[i].vertices[idx].bone_weight1 + skin_mesh.sub_meshes[i].vertices[idx].bone_weight2 + skin_mesh.sub_meshes[i].vertices[idx].bone_weight3;

                        // Negative ids, which Byte4 cannot carry, are set to 0 with weight 0. This
                        // runs after normalization, so the remaining weights are not rescaled and
                        // may sum to less than 1.
                        if(skin_mesh.sub_meshes[i].vertices[idx].bone_id0 < 0)
                        {
                            skin_mesh.sub_meshes[i].vertices[idx].bone_id0 = 0;
                            skin_mesh.sub_meshes[i].vertices[idx].bone_weight0 = 0;
                        }

                        if(skin_mesh.sub_meshes[i].vertices[idx].bone_id1 < 0)
                        {
                            skin_mesh.sub_meshes[i].vertices[idx].bone_id1 = 0;
                            skin_mesh.sub_meshes[i].vertices[idx].bone_weight1 = 0;
                        }

                        if(skin_mesh.sub_meshes[i].vertices[idx].bone_id2 < 0)
                        {
                            skin_mesh.sub_meshes[i].vertices[idx].bone_id2 = 0;
                            skin_mesh.sub_meshes[i].vertices[idx].bone_weight2 = 0;
                        }

                        if(skin_mesh.sub_meshes[i].vertices[idx].bone_id3 < 0)
                        {
                            skin_mesh.sub_meshes[i].vertices[idx].bone_id3 = 0;
                            skin_mesh.sub_meshes[i].vertices[idx].bone_weight3 = 0;
                        }
                        
                      
                        Vector3 vv = new Vector3(
                            skin_mesh.sub_meshes[i].vertices[idx].x,
                            skin_mesh.sub_meshes[i].vertices[idx].y,
                            skin_mesh.sub_meshes[i].vertices[idx].z);
                        // Vector3.Transform applies the matrix translation, so positions are moved
                        // as well as rotated and scaled.
                        vv = Vector3.Transform(vv, mtx_global);
                        skin_mesh.sub_meshes[i].vertices[idx].x = vv.X;
                        skin_mesh.sub_meshes[i].vertices[idx].y = vv.Y;
                        skin_mesh.sub_meshes[i].vertices[idx].z = vv.Z;

                        Vector3 nn = new Vector3(
                            skin_mesh.sub_meshes[i].vertices[idx].nx,
                            skin_mesh.sub_meshes[i].vertices[idx].ny,
                            skin_mesh.sub_meshes[i].vertices[idx].nz);
                        // TransformNormal ignores translation, and normalizing afterwards restores
                        // unit length when mtx_global scales.
                        nn = Vector3.Normalize(Vector3.TransformNormal(nn, mtx_global));
                        skin_mesh.sub_meshes[i].vertices[idx].nx = nn.X;
                        skin_mesh.sub_meshes[i].vertices[idx].ny = nn.Y;
                        skin_mesh.sub_meshes[i].vertices[idx].nz = nn.Z;
                        
                    }
                    order++;
                }

                // The costume block follows the vertex data only for costume sub-meshes, and
                // reading it for any other type would misalign every later sub-mesh.
                if (skin_mesh.sub_meshes[i].header.type_mesh == (int)SkinMesh.SkinSubMesh.THeader.TTypeMesh.COSTUME_MESH)
                {
                    int num_costume_bones = br.ReadInt32();
                    // A count of zero or less leaves costume_bones null, which getCostumeBone
                    // skips.
                    if (num_costume_bones > 0)
                    {
                        skin_mesh.sub_meshes[i].costume_bones = new SkinMesh.SkinSubMesh.TCostumeBone[num_costume_bones];
                        for (int j = 0; j < num_costume_bones; ++j)
                        {
                            skin_mesh.sub_meshes[i].costume_bones[j] = new SkinMesh.SkinSubMesh.TCostumeBone();
                            // Each bone entry is an int id followed by two 4x4 float matrices
                            // stored row by row, 132 bytes per bone.
                            skin_mesh.sub_meshes[i].costume_bones[j].bone_id = br.ReadInt32();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M11 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M12 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M13 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M14 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M21 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M22 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M23 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M24 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M31 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M32 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M33 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M34 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M41 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M42 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M43 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx.M44 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M11 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M12 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M13 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M14 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M21 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M22 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M23 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M24 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M31 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M32 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M33 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M34 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M41 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M42 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M43 = br.ReadSingle();
                            skin_mesh.sub_meshes[i].costume_bones[j].mtx_transform.M44 = br.ReadSingle();

                        }
                    }
                }
            }
            
            return skin_mesh;
        }
    }
}
