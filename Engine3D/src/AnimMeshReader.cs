/*
 * Reads an animated mesh from content. The stream holds a flag, lengths and a payload that is
 * either LZF-decompressed or taken as is, and the payload is then parsed from memory with a
 * BinaryReader. It holds a mesh header, then for each sub-mesh its header, a 64-byte name, a base
 * transform, its vertices and one matrix per frame. Every field is read strictly in stream order,
 * so the parse sequence must match the writer exactly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Engine3D
{
	public class AnimMeshReader : ContentTypeReader<AnimMesh>
	{
		protected override AnimMesh Read(ContentReader reader, AnimMesh existingInstance)
		{
			AnimMesh mesh = new AnimMesh();
			// The stream starts with the compressed flag, then the uncompressed length, then a
			// length field; the payload follows.
			bool compressed = reader.ReadBoolean();
			int original_length = reader.ReadInt32();
			byte[] uncompressed = new byte[original_length];
			if (compressed == true)
			{
				int compressed_length = reader.ReadInt32();
				byte[] compressed_buffer = reader.ReadBytes(compressed_length);
				Lzf.LZF lzf = new Lzf.LZF();
				// Decompress writes into the buffer sized by original_length above.
				lzf.Decompress(compressed_buffer, compressed_length, uncompressed, original_length);
			}
			else
			{
				// This length is read only to step past the field; the raw payload is
				// original_length bytes.
				reader.ReadInt32();
				uncompressed = reader.ReadBytes(original_length);
			}
			System.IO.MemoryStream str = new MemoryStream(uncompressed);
			BinaryReader str_reader = new BinaryReader(str);
			mesh.header.tag = str_reader.ReadChars(4);
			mesh.header.version = str_reader.ReadUInt32();
			mesh.header.magic = str_reader.ReadUInt32();
			mesh.header.nmeshes = str_reader.ReadUInt32();
			// Every sub-mesh shares this frame count for its raw_transforms.
			mesh.header.nframes = str_reader.ReadUInt32();

			mesh.sub_meshes = new AnimMesh.SubMesh[mesh.header.nmeshes];
			for (int n = 0; n < mesh.header.nmeshes; n++)
			{
				mesh.sub_meshes[n] = new AnimMesh.SubMesh();
				mesh.sub_meshes[n].nframes = mesh.header.nframes;
				mesh.sub_meshes[n].header.tag = str_reader.ReadChars(4);
				// Each name byte is widened to a char, keeping the zero padding that the name
				// lookups depend on.
				byte[] name = str_reader.ReadBytes(64);
				for (int k = 0; k < 64; k++)
					mesh.sub_meshes[n].header.name[k] = (char)name[k];
				mesh.sub_meshes[n].header.total_size = str_reader.ReadUInt32();
				mesh.sub_meshes[n].header.version = str_reader.ReadUInt32();
				mesh.sub_meshes[n].header.magic = str_reader.ReadUInt32();
				mesh.sub_meshes[n].header.primitive = str_reader.ReadInt32();
				mesh.sub_meshes[n].header.vertex_format = str_reader.ReadInt32();
				mesh.sub_meshes[n].header.numvtxs = str_reader.ReadUInt32();
				mesh.sub_meshes[n].header.size_of_vtx = str_reader.ReadUInt32();
				// Matrices are stored as 16 floats in M11 to M44 order.
				mesh.sub_meshes[n].transform.mtx.M11 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M12 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M13 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M14 = str_reader.ReadSingle();

				mesh.sub_meshes[n].transform.mtx.M21 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M22 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M23 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M24 = str_reader.ReadSingle();

				mesh.sub_meshes[n].transform.mtx.M31 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M32 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M33 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M34 = str_reader.ReadSingle();

				mesh.sub_meshes[n].transform.mtx.M41 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M42 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M43 = str_reader.ReadSingle();
				mesh.sub_meshes[n].transform.mtx.M44 = str_reader.ReadSingle();

				// Matrix is a struct, so local_world gets its own copy of the base transform, and
				// setWorld can replace it without touching transform.
				mesh.sub_meshes[n].local_world = mesh.sub_meshes[n].transform.mtx;

				mesh.sub_meshes[n].vertices = new AnimMesh.SubMesh.TVertex[mesh.sub_meshes[n].header.numvtxs];
				for (int k = 0; k < mesh.sub_meshes[n].header.numvtxs; k++)
				{
					AnimMesh.SubMesh.TVertex v = new AnimMesh.SubMesh.TVertex();
					v.x = str_reader.ReadSingle();
					v.y = str_reader.ReadSingle();
					v.z = str_reader.ReadSingle();
					v.nx = str_reader.ReadSingle();
					v.ny = str_reader.ReadSingle();
					v.nz = str_reader.ReadSingle();
					v.u = str_reader.ReadSingle();
					v.v = str_reader.ReadSingle();
					// Flips the vertical texture coordinate; for example, 0.25 becomes 0.75.
					v.v = 1 - v.v;
					mesh.sub_meshes[n].vertices[k]=v;
				}
				// One matrix per frame, indexed directly by frame number during playback.
				mesh.sub_meshes[n].raw_transforms = new AnimMesh.SubMesh.TTransform[mesh.header.nframes];
				for (int k = 0; k < mesh.header.nframes; k++)
				{
					mesh.sub_meshes[n].raw_transforms[k] = new AnimMesh.SubMesh.TTransform();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M11 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M12 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M13 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M14 = str_reader.ReadSingle();

					mesh.sub_meshes[n].raw_transforms[k].mtx.M21 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M22 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M23 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M24 = str_reader.ReadSingle();

					mesh.sub_meshes[n].raw_transforms[k].mtx.M31 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M32 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M33 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M34 = str_reader.ReadSingle();

					mesh.sub_meshes[n].raw_transforms[k].mtx.M41 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M42 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M43 = str_reader.ReadSingle();
					mesh.sub_meshes[n].raw_transforms[k].mtx.M44 = str_reader.ReadSingle();
				}
			}
			return mesh;
		}
	}
}
