/*
 * Holds skeletal animation data as flat tables of bone matrices and per-mesh matrices for every
 * frame, and copies one frame into absolute_bones and absolute_mesh_transform on request.
 * AnimationReader builds it from content: it reads an environment matrix, decompresses or copies
 * the payload, parses the header and both tables, and applies optional corrections. It may then
 * append a reversed copy with createRevert, which doubles nframes, so anything sized by nframes
 * must be read afterwards.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Engine3D
{
	public class Animation
	{
		public class THeader
		{
			public char[] tag = new char[4];
			public uint version;
			public uint magic;
			public uint nframes;
			public uint framerate;
			public uint nbones;

			static private uint current_version = 1;
			static private uint magic_code = 0x0965EFCC;
			public bool isValid()
			{
				return (version == current_version && magic == magic_code);
			}
			
		}
		/// <summary>
		/// One bone matrix together with the index of its parent bone.
		/// </summary>
		public class TRawFrame
		{
			public Matrix mtx;
			public int parent_id;
		}
		public class TRawTransform
		{
			public Matrix mtx;
		}
		public THeader header = new THeader();
		public string Name { get; set; }

		public TRawFrame[] raw_frames;
		public int count_meshes;
		public TRawTransform[] raw_transforms;

		public Matrix[] absolute_bones;
		public Matrix[] absolute_mesh_transform;

		/// <summary>
		/// Bone matrices are frame-major and mesh matrices are mesh-major. For example, nbones 20,
		/// frame 3, bone 5 reads raw_frames[65], and nframes 40, mesh 2, frame 3 reads
		/// raw_transforms[83]. frame must be below nframes.
		/// </summary>
		public void updateFrame(int frame)
		{
			for (int n = 0; n < header.nbones; n++)
			{
				int raw_offset = frame * (int)header.nbones;
				TRawFrame raw_frame = raw_frames[raw_offset + n];
				absolute_bones[n] = raw_frame.mtx;

			}
			for (int n = 0; n < count_meshes; n++)
			{
				int raw_offset = n * (int)header.nframes;
				TRawTransform raw_transform = raw_transforms[raw_offset + frame];
				absolute_mesh_transform[n] = raw_transform.mtx;

			}
		}
		/// <summary>
		/// tohle jsou uplne rava data
		/// kazdy frame ma tolik matic kolik je kosti
		/// </summary>
		public void createRevert()
		{
			// Builds a forward-then-backward clip: with 3 frames, the bone table becomes frames 0,
			// 1, 2, 2, 1, 0, with the reversed frames appended as one block after the originals.
			TRawFrame[] new_raw_frames = new TRawFrame[header.nframes * header.nbones * 2];
			int off = (int)(header.nframes * header.nbones);
			for (int n = 0; n < off; n++)
			{
				new_raw_frames[n] = new TRawFrame();
				new_raw_frames[n].mtx = raw_frames[n].mtx;
				new_raw_frames[n].parent_id = raw_frames[n].parent_id;
			}
			int raw_idx = off;
			for (int n = 0; n < header.nframes; n++)
			{
				int reverse = (int)(header.nframes - n - 1);
				int off2 = reverse * (int)header.nbones;
				for (int m = 0; m < header.nbones; m++)
				{
					new_raw_frames[raw_idx] = new TRawFrame();
					new_raw_frames[raw_idx].mtx = raw_frames[off2 + m].mtx;
					new_raw_frames[raw_idx].parent_id = raw_frames[off2 + m].parent_id;
					raw_idx++;
				}
			}

			// Mesh transforms keep their mesh-major layout, so each mesh gets its forward frames
			// followed directly by its reversed ones.
			TRawTransform[] new_raw_transform = new Animation.TRawTransform[header.nframes * count_meshes * 2];
			raw_idx = 0;
			for (int n = 0; n < count_meshes; n++)
			{
				int off2 = n * (int)header.nframes;
				for (int m = 0; m < header.nframes; m++)
				{
					new_raw_transform[raw_idx] = new TRawTransform();
					new_raw_transform[raw_idx].mtx = raw_transforms[off2 + m].mtx;
					raw_idx++;
				}
				for (int m = 0; m < header.nframes; m++)
				{
					int index = (int)(header.nframes - m - 1);
					new_raw_transform[raw_idx] = new TRawTransform();
					new_raw_transform[raw_idx].mtx = raw_transforms[off2 + index].mtx;
					raw_idx++;
				}
			}
			raw_frames = new_raw_frames;
			raw_transforms = new_raw_transform;
			// Doubling nframes last makes updateFrame use the new stride for both tables.
			header.nframes *= 2;
		}
	}

	public class AnimationReader : ContentTypeReader<Animation>
	{
		protected override Animation Read(ContentReader reader, Animation existingInstance)
		{
			Animation anim = new Animation();
			// The name is the last segment of the asset path, split on backslashes or slashes.
			anim.Name = reader.AssetName.Split(new string[] { "\\", "/" }, StringSplitOptions.None).Last();
			// This matrix comes before the compression flag and is post-multiplied onto every
			// matrix below.
			Matrix env_mtx = reader.ReadMatrix();
			bool compressed = reader.ReadBoolean();
			int original_length = reader.ReadInt32();
			byte[] uncompressed = new byte[original_length];
			if (compressed == true)
			{
				int compressed_length = reader.ReadInt32();
				byte[] compressed_buffer = reader.ReadBytes(compressed_length);
				Lzf.LZF lzf = new Lzf.LZF();
				lzf.Decompress(compressed_buffer, compressed_length, uncompressed, original_length);
			}
			else
			{
				reader.ReadInt32();
				uncompressed = reader.ReadBytes(original_length);
			}
			System.IO.MemoryStream str = new System.IO.MemoryStream(uncompressed);
			System.IO.BinaryReader str_reader = new System.IO.BinaryReader(str);
			// The header is filled from the stream before the tables, since its nframes and nbones
			// size them.
			ReflexionClassReader<Animation.THeader>.readReflexion(ref anim.header, str_reader);

			anim.raw_frames = new Animation.TRawFrame[anim.header.nframes * anim.header.nbones];
			for (int n = 0; n < anim.header.nframes * anim.header.nbones; n++)
			{
				anim.raw_frames[n] = new Animation.TRawFrame();
				anim.raw_frames[n].mtx.M11 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M12 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M13 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M14 = str_reader.ReadSingle();

				anim.raw_frames[n].mtx.M21 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M22 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M23 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M24 = str_reader.ReadSingle();

				anim.raw_frames[n].mtx.M31 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M32 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M33 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M34 = str_reader.ReadSingle();

				anim.raw_frames[n].mtx.M41 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M42 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M43 = str_reader.ReadSingle();
				anim.raw_frames[n].mtx.M44 = str_reader.ReadSingle();
				anim.raw_frames[n].parent_id = str_reader.ReadInt32();
			}
			// The mesh count is stored after the bone table rather than in the header.
			int count_meshes = str_reader.ReadInt32();
			anim.count_meshes = count_meshes;
			anim.raw_transforms = new Animation.TRawTransform[anim.header.nframes * count_meshes];
			for (int n = 0; n < anim.header.nframes * count_meshes; n++)
			{
				anim.raw_transforms[n] = new Animation.TRawTransform();
				anim.raw_transforms[n].mtx.M11 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M12 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M13 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M14 = str_reader.ReadSingle();

				anim.raw_transforms[n].mtx.M21 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M22 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M23 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M24 = str_reader.ReadSingle();

				anim.raw_transforms[n].mtx.M31 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M32 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M33 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M34 = str_reader.ReadSingle();

				anim.raw_transforms[n].mtx.M41 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M42 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M43 = str_reader.ReadSingle();
				anim.raw_transforms[n].mtx.M44 = str_reader.ReadSingle();
			}
			// Working arrays sized for one frame; updateFrame overwrites them on each call.
			anim.absolute_bones = new Matrix[anim.header.nbones];
			anim.absolute_mesh_transform = new Matrix[anim.count_meshes];

			// For assets whose name contains "bunny", the matrix of mesh 6 at frame 0 is tested. A
			// Z translation above 1 rotates every matrix by -90 degrees about X, which sends
			// (0,0,2) to (0,2,0).
			if (reader.AssetName.Contains("bunny") && count_meshes > 6)
			{
				int off = 6 * (int)anim.header.nframes;
				Animation.TRawTransform m = anim.raw_transforms[off];
				if (m.mtx.Translation.Z > 1)
				{
					Matrix rotX_90 = Matrix.CreateRotationX(-(float)Math.PI / 2);
					for (int n = 0; n < anim.header.nframes * anim.header.nbones; n++)
						anim.raw_frames[n].mtx *= rotX_90;
					for (int n = 0; n < anim.header.nframes * count_meshes; n++)
						anim.raw_transforms[n].mtx *= rotX_90;
				}
			}
			// The rotation is applied before env_mtx, so env_mtx acts last on every matrix.
			for (int n = 0; n < anim.header.nframes * anim.header.nbones; n++)
				anim.raw_frames[n].mtx *= env_mtx;
			for (int n = 0; n < anim.header.nframes * count_meshes; n++)
				anim.raw_transforms[n].mtx *= env_mtx;
            // Only this exact asset path, with either separator, gets the reversed half appended.
            if (reader.AssetName.Replace('\\', '/') == "3DAssets/bunny/anims/Interactions/Tickle/Tickle_loop")
				anim.createRevert();
			return anim;
		}
	}
}
