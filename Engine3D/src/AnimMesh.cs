/*
 * Holds a mesh split into sub-meshes and plays them in step. Each sub-mesh has its own vertices
 * and one transform matrix per animation frame, and every AnimMesh call passes on to each SubMesh
 * in array order. A SubMesh must be started with play before nextFrame, update or render do
 * anything, since all three return early while it is disabled. Each frame, either nextFrame (one
 * step) or update (elapsed seconds) picks the frame matrix, and render combines it with yaw and
 * the world matrix.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine3D
{
	public class AnimMesh
	{
		public class THeader
		{
			public char[] tag = new char[4];
			public uint version;
			public uint magic;
			public uint nmeshes;
			public uint nframes;

			static private uint current_version = 1;
			static private uint magic_code = 0xFF858F0B;
			public bool isValid()
			{
				return (version == current_version && magic == magic_code);
			}

		}
		public class SubMesh
		{
			public class THeader
			{
				public enum SPrimitive
				{
					TRIANGLE=0,
					TRIANGLE_STRIP=1
				};
				public enum SVertexFormat
				{
					NONE=0,
					POSITION_NORMAL_TEXCOORD=1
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

				static private uint current_version = 1;
				static private uint magic_code = 0x1689F2AB;
				public bool isValid()
				{
					return (version == current_version && magic == magic_code);
				}
				public bool isTriangleStrip()
				{
					return (primitive == (int)SPrimitive.TRIANGLE_STRIP);
				}
			}


			/// <summary>
			/// Eight floats in the same order as VertexPositionNormalTexture (position, normal,
			/// texture coordinate), which lets prepareVertexBuffer copy the array straight into a
			/// buffer declared with that type.
			/// </summary>
			public struct TVertex
			{
				public float x, y, z;
				public float nx, ny, nz;
				public float u, v;
			}
			public class TTransform
			{
				public Matrix mtx;
			}
			public THeader header = new THeader();
			public TTransform[] raw_transforms;
			public TTransform transform = new TTransform();
			/// <summary>
			/// Matrix of the current frame, copied from raw_transforms; it stays identity until
			/// play or a frame step sets it.
			/// </summary>
			public Matrix curr_mtx_frame = Matrix.Identity;
			/// <summary>
			/// World matrix applied last; the reader fills it from the file's base transform and
			/// setWorld replaces it.
			/// </summary>
			public Matrix local_world;

			public TVertex[] vertices;
			public Texture2D texture;
			private float time = 0.0f;
			private bool enable = false;
			private bool loop = true;
			private bool finish = false;
			public int curr_frame = 0;
			public uint nframes;

			private static Color ambient_color = Color.DarkGray;

			private float yaw = 0;
			public float Yaw
			{
				get { return yaw; }
				set { yaw = value;}
			}
			private VertexBuffer vb = null;

			/// <summary>
			/// render calls this the first time it draws; vertices is copied only here, and since
			/// render builds the buffer only while vb is null, later changes to the array are not
			/// uploaded.
			/// </summary>
			public void prepareVertexBuffer(GraphicsDevice device)
			{
				vb = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
				vb.SetData<TVertex>(vertices);
			}

			public void render(GraphicsDevice device, BasicEffect effect)
			{
				if (!enable)
					return;
				if (vb == null)
					prepareVertexBuffer(device);
				PrimitiveType primitive_type = header.isTriangleStrip() ? PrimitiveType.TriangleStrip : PrimitiveType.TriangleList;


				// The texture is optional; without one, texturing is switched off and the effect
				// draws untextured.
				if (texture != null)
				{
                    effect.Texture = texture;
					effect.TextureEnabled = true;
				}
				else
					effect.TextureEnabled = false;
				effect.AmbientLightColor = ambient_color.ToVector3();
				Matrix curr_yaw = Matrix.CreateRotationY(yaw);
				// XNA uses row vectors, so the frame matrix applies first, then the yaw about Y,
				// then local_world.
				effect.World = curr_mtx_frame*curr_yaw*local_world;
				effect.CurrentTechnique.Passes[0].Apply();
				device.SetVertexBuffer(vb);
				// A list takes three vertices per triangle (36 vertices give 12 triangles), a strip
				// one more per triangle after the first two (36 give 34).
				device.DrawPrimitives(primitive_type, 0, header.isTriangleStrip() ? vertices.Length - 2 : vertices.Length / 3);
			}

			/// <summary>
			/// Advances exactly one frame. With nframes 10, a step from frame 9 gives 10, which
			/// wraps to 0 when looping, or is clamped to 9 with finish set when not looping.
			/// </summary>
			public void nextFrame()
			{
				if (!enable)
					return;
				curr_frame++;
				if (curr_frame < 0)
				{
					if (loop == true)
						curr_frame += (int)this.nframes;
					else
					{
						curr_frame = 0;
						finish = true;
					}
				}
				else if (curr_frame >= nframes)
				{
					if (loop == true)
						curr_frame -= (int)this.nframes;
					else
					{
						curr_frame = (int)(this.nframes - 1);
						finish = true;
					}
				}
				updateFrame(curr_frame);
			}
			private void updateFrame(int frame)
			{
				curr_frame = frame;
				curr_mtx_frame = raw_transforms[curr_frame].mtx;
			}
			private float life;
			public void update(float elapsed)
			{
				if (!enable)
					return;
				life += elapsed;
				// Playback runs at a fixed 30 frames per second, so total is the clip length in
				// seconds.
				float total = (float)nframes / 30.0f;
				// When looping, one clip length is subtracted; non-looping playback holds at the
				// end and sets finish, as nextFrame does.
				if (life > total)
				{
					if (!loop)
					{
						life = total;
						finish = true;
					}
					else
						life -= total;
				}
				// Maps life onto 0..nframes-1; for example, nframes 60 gives total 2 s, and life
				// 1.5 s gives (int)(59 * 0.75) = 44.
				int frame = (int)((float)(nframes - 1) * (life / total));
				updateFrame(frame);
			}
			public bool isFinish()
			{
				return finish;
			}
			/// <summary>
			/// Restarts from frame 0 and clears finish; life is not reset here, so update carries
			/// on from its earlier time unless ResetLife is called.
			/// </summary>
			public void play(bool looping)
			{
				this.loop = looping;
				finish = false;
				enable = true;
				time = 0.0f;
				curr_frame = 0;
				curr_mtx_frame = raw_transforms[curr_frame].mtx;
			}
			public void stop()
			{
				finish = true;
				enable = false;
			}
			public void ResetLife()
			{
				life = 0;
			}
		};

		/// <summary>
		/// ReverseTriangles switches culling to clockwise and NoneZTest turns off depth testing
		/// while render runs; both states are put back afterwards.
		/// </summary>
		public bool ReverseTriangles { get; set; }
		public bool NoneZTest { get; set; }
		public THeader header = new THeader();
		private float yaw = 0;
		/// <summary>
		/// Setting the mesh yaw copies it into every sub-mesh, overwriting any yaw set on a
		/// sub-mesh directly.
		/// </summary>
		public float Yaw
		{
			get { return yaw; }
			set 
			{ 
				yaw = value;
				if (sub_meshes != null)
				{
					for (int n = 0; n < sub_meshes.Length;n++)
						sub_meshes[n].Yaw = yaw;
				}
			}
		}
		public SubMesh[] sub_meshes;

		public AnimMesh()
		{
			ReverseTriangles = false;
			NoneZTest = false;
		}
		/// <summary>
		/// Names are zero-padded char arrays. Each zero ends a candidate prefix, and the first
		/// sub-mesh whose name up to a zero equals name is returned. A name with no zero never
		/// matches.
		/// </summary>
		public SubMesh getSubmeshByName(string name)
		{
			for (int n = 0; n < sub_meshes.Length; n++)
			{
				for (int k = 0; k < sub_meshes[n].header.name.Length; k++)
					if (sub_meshes[n].header.name[k] == 0)
					{
						string lname = new string(sub_meshes[n].header.name, 0, k);
						if (lname == name)
							return sub_meshes[n];
					}
			}
			return null;
		}
		/// <summary>
		/// Returns the text before the first zero, or an empty string when idx is past the end or
		/// the name has no zero.
		/// </summary>
		public string getNameSubmeshByID(int idx)
		{
			if (idx < sub_meshes.Length)
			{
				for (int k = 0; k < sub_meshes[idx].header.name.Length; k++)
					if (sub_meshes[idx].header.name[k] == 0)
					{
						string lname = new string(sub_meshes[idx].header.name, 0, k);
						return lname;
					}
			}
			return "";
		}
		public void setWorld(Microsoft.Xna.Framework.Matrix world)
		{
			for (int n = 0; n < sub_meshes.Length; n++)
				sub_meshes[n].local_world = world;
		}
		/// <summary>
		/// Each device state is saved before it is changed and restored only if it was changed.
		/// </summary>
		public void render(GraphicsDevice device, BasicEffect effect)
		{
			RasterizerState prev_rast = device.RasterizerState;
			if (ReverseTriangles)
				device.RasterizerState = RasterizerState.CullClockwise;
			DepthStencilState prev_depth = device.DepthStencilState;
			if (NoneZTest)
                device.DepthStencilState = DepthStencilState.None;
            var prev_world = effect.World;
			for (int n = 0; n < sub_meshes.Length; n++)
            {
                effect.World = prev_world;
				sub_meshes[n].render(device, effect);
			}
            effect.World = prev_world;
			if (ReverseTriangles == true)
				device.RasterizerState = prev_rast;
			if (NoneZTest == true)
				device.DepthStencilState = prev_depth;
		}
		public void update(float elapsed)
		{
			for (int n = 0; n < sub_meshes.Length; n++)
				sub_meshes[n].update(elapsed);

		}
		public void nextFrame()
		{
			for (int n = 0; n < sub_meshes.Length; n++)
				sub_meshes[n].nextFrame();

		}
		/// <summary>
		/// True only when every sub-mesh has finished; an empty array yields true.
		/// </summary>
		public bool isFinish()
		{
			for (int n = 0; n < sub_meshes.Length; n++)
				if (sub_meshes[n].isFinish() == false)
					return false;
			return true;
		}
		public void play(bool loop)
		{
			for (int n = 0; n < sub_meshes.Length; n++)
				sub_meshes[n].play(loop);

		}
		public void stop()
		{
			for (int n = 0; n < sub_meshes.Length; n++)
				sub_meshes[n].stop();

		}

		public void ResetSubMeshLife()
		{
			foreach (SubMesh submesh in sub_meshes)
				submesh.ResetLife();
		}
	}
}
