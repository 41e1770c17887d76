/*
 * Holds a loaded model as an array of submeshes, each with its own header, local transform, vertex
 * array and optional texture, and draws them through one shared BasicEffect. MeshReader fills
 * every field, and each submesh builds its GPU vertex buffer lazily on its first render, so
 * vertices must be set before then. Mesh.render saves the effect's World matrix and restores it
 * before each submesh, because each submesh multiplies its local_world into that same matrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine3D
{
	public class Mesh 
	{
		public class THeader
		{
			static private uint current_version = 1; //last version
			static private uint magic_code = 0xff858f0b;
			public uint version;
			public uint magic;
			public uint nmeshes;
			public char[] tag = new char [4];

			public THeader()
			{}

			public bool isValid()
			{
				return this.version == Mesh.THeader.current_version 
					&& this.magic == Mesh.THeader.magic_code;
			}
		};

		public class SubMesh
		{
			public class THeader
			{
				static private uint current_version = 1; //last version
				static private uint magic_code = 0x1689f2ab;
				public uint total_size;
				public uint version;
				public uint magic;
				public int primitive;
				public int vertex_format;
				public UInt32 numvtxs;
				public UInt32 size_of_vtx;
				public char[] tag = new char [4];
				public char[] name = new char [64];
				
				public enum SVertexFormat
				{
					NONE = 0,
					POSITION_NORMAL_TEXCOORD = 1
				}

				public enum SPrimitive
				{
					TRIANGLE = 0,
					TRIANGLE_STRIP = 1
				}

				public THeader()
				{}

				public bool isValid()
				{
					return this.version == Mesh.SubMesh.THeader.current_version 
						&& this.magic == Mesh.SubMesh.THeader.magic_code;
				}

				public bool isTriangleStrip()
				{
					return (primitive == (int)SPrimitive.TRIANGLE_STRIP );
				}
			};

			public class TTransform
			{
				public float x,y,z;
				public float sx,sy,sz;
				public float rx,ry,rz;
			};

			/// <summary>
			/// Eight floats (32 bytes) in the same order as VertexPositionNormalTexture: position,
			/// normal, texcoord. That match is what lets prepareVertexBuffer upload this array into
			/// a buffer declared with that vertex type.
			/// </summary>
			public struct TVertex
			{
				public float x,y,z;
				public float nx,ny,nz;
				public float u,v;
			};

			public SubMesh.THeader header = new Mesh.SubMesh.THeader();
			public SubMesh.TTransform transform = new Mesh.SubMesh.TTransform();
			public bool enable = true;
			public Matrix local_world;
			public TVertex[] vertices;
			public Texture2D texture;
			VertexBuffer vb;

			static Color ambient_color = Color.DarkGray;

			public void prepareVertexBuffer(GraphicsDevice device)
			{
				vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly );
				vb.SetData<SubMesh.TVertex>(vertices);
			}

			public void render(GraphicsDevice device, BasicEffect effect)
			{
				if (!enable) return;

				//prepare vb
				if (vb == null)
					prepareVertexBuffer(device);

				var primitive = header.isTriangleStrip() ? PrimitiveType.TriangleStrip : PrimitiveType.TriangleList;

				if (texture != null)
				{
					effect.Texture = texture;
					effect.TextureEnabled = true;
				}
				else
					effect.TextureEnabled = false;

				
				effect.AmbientLightColor = ambient_color.ToVector3();
				// With XNA's row-vector order the local transform is applied first, then the
				// caller's World. The product is stored back into the effect, so rendering again
				// without restoring World would apply local_world twice.
				effect.World = local_world * effect.World; //this matrix is computed by the reader
				effect.CurrentTechnique.Passes[0].Apply();

				device.SetVertexBuffer(vb);
				// A strip of n vertices gives n-2 triangles and a list gives n/3; for example, 6
				// vertices give 4 strip triangles or 2 list triangles.
				device.DrawPrimitives(primitive, 0, header.isTriangleStrip() ? vertices.Length - 2 : vertices.Length / 3);
			}

		};

		public THeader header = new THeader();
		public Mesh.SubMesh[] sub_meshes;

		public void render(GraphicsDevice device, BasicEffect effect)
		{
			var old = effect.World;

			for (int i = 0; i < sub_meshes.Length; ++i)
			{
				// Reset before every submesh so each starts from the caller's World rather than
				// from the previous submesh's product.
				effect.World = old;
				sub_meshes[i].render(device, effect);
			}
			effect.World = old;
		}


		public SubMesh getSubmeshByName(string name)
		{
			for (int i = 0; i < sub_meshes.Length; ++i)
			{
				for (int j = 0; j < sub_meshes[i].header.name.Length; ++j)
				{
					// At each zero char the prefix before it is compared, and the first zero
					// yields the real name. A name that fills all 64 chars with no zero is never
					// matched; the first submesh in array order that matches is returned.
					if (sub_meshes[i].header.name[j] == 0) //the end stands for the string end finish
					{
						string aux_name = new string(sub_meshes[i].header.name, 0, j);

						if (aux_name == name)
						{
							return sub_meshes[i];
						}
					}
				}
			}

			return null;
		}


		
	
	};


}
