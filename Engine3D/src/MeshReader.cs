/*
 * Content-pipeline reader that turns a packed binary asset into a Mesh. The stream starts with a
 * compressed flag and an uncompressed size, followed either by a compressed size and LZF data or
 * by an ignored size field and raw bytes. Either way the payload ends up in uncompressedBuffer and
 * is parsed with a BinaryReader: the mesh header, then for each submesh its header, a nine-float
 * transform and its vertices.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Engine3D
{
    public class MeshReader : ContentTypeReader<Mesh>
    {
		protected override Mesh Read(ContentReader reader, Mesh existingInstance)
		{
			Mesh mesh = new Mesh();

			bool compressed = reader.ReadBoolean();

			int uncompressedSize = reader.ReadInt32();
		    byte[] uncompressedBuffer = new byte[uncompressedSize];

			if (compressed)
			{
				int compressedSize = reader.ReadInt32();
				byte[] compressedBuffer = reader.ReadBytes(compressedSize);

				////decompress
				Lzf.LZF lzf = new Lzf.LZF();
		        // The output size is fixed by the stored uncompressedSize, and the buffer was
		        // allocated before this branch.
		        lzf.Decompress(compressedBuffer, compressedSize, uncompressedBuffer, uncompressedSize);
			}
			else
			{
				//sizes are the same so continue
				reader.ReadInt32();
				uncompressedBuffer = reader.ReadBytes(uncompressedSize);
			}

			//decompressed
			MemoryStream ms = new MemoryStream( uncompressedBuffer );
			BinaryReader br = new BinaryReader(ms);


			mesh.header.tag = br.ReadChars(4);
			mesh.header.version = br.ReadUInt32();
			mesh.header.magic = br.ReadUInt32();
			mesh.header.nmeshes = br.ReadUInt32();
			
			mesh.sub_meshes = new Mesh.SubMesh[mesh.header.nmeshes];
			// Submeshes are read back to back with no seeking, so every field must be consumed in
			// file order or all later submeshes misparse.
			for (int i = 0; i < mesh.header.nmeshes; i++)
			{
				mesh.sub_meshes[i] = new Mesh.SubMesh();
				
				mesh.sub_meshes[i].header.tag = br.ReadChars(4);
				
				// Each name byte becomes one char directly, so names are single-byte text padded
				// with zeros.
				byte [] aux = br.ReadBytes(64);
				for (int q=0; q < 64; ++q)
					mesh.sub_meshes[i].header.name[q] = (char)aux[q];
				
				mesh.sub_meshes[i].header.total_size = br.ReadUInt32();
				mesh.sub_meshes[i].header.version = br.ReadUInt32();
				mesh.sub_meshes[i].header.magic = br.ReadUInt32();
				mesh.sub_meshes[i].header.primitive = br.ReadInt32();
				mesh.sub_meshes[i].header.vertex_format = br.ReadInt32();
				mesh.sub_meshes[i].header.numvtxs = br.ReadUInt32();
				mesh.sub_meshes[i].header.size_of_vtx = br.ReadUInt32();
				
				mesh.sub_meshes[i].transform.x = br.ReadSingle();
                              mesh.sub_meshes[i].transform.y = br.ReadSingle();
                              mesh.sub_meshes[i].transform.z = br.ReadSingle();
                              mesh.sub_meshes[i].transform.sx = br.ReadSingle();
                              mesh.sub_meshes[i].transform.sy = br.ReadSingle();
                              mesh.sub_meshes[i].transform.sz = br.ReadSingle();
                              mesh.sub_meshes[i].transform.rx = br.ReadSingle();
                              mesh.sub_meshes[i].transform.ry = br.ReadSingle();
                              mesh.sub_meshes[i].transform.rz = br.ReadSingle();
				
				Matrix mt = Matrix.CreateTranslation( new Vector3( mesh.sub_meshes[i].transform.x, mesh.sub_meshes[i].transform.y, mesh.sub_meshes[i].transform.z) );
				Matrix mscale = Matrix.CreateScale( new Vector3( mesh.sub_meshes[i].transform.sx, mesh.sub_meshes[i].transform.sy, mesh.sub_meshes[i].transform.sz) );

				Matrix rotX = Matrix.CreateRotationX(mesh.sub_meshes[i].transform.rx);
                Matrix rotY = Matrix.CreateRotationY(mesh.sub_meshes[i].transform.ry);
                Matrix rotZ = Matrix.CreateRotationZ(mesh.sub_meshes[i].transform.rz);
				Matrix mr = rotX * rotY * rotZ;
                


				// A vertex is scaled first, then rotated about X, Y and Z in that order, then
				// translated; for example, with no rotation, scale 2 and translation (1,0,0) send
				// (1,0,0) to (3,0,0).
				mesh.sub_meshes[i].local_world = mscale * mr * mt;
				
				//Now read the whole stuff of the vertices and faces
				mesh.sub_meshes[i].vertices = new Mesh.SubMesh.TVertex [ mesh.sub_meshes[i].header.numvtxs ];

				// order cycles 0, 1, 2 so that file vertices a, b, c land in slots j, j+2, j+1,
				// which stores each group of three as a, c, b. Setting order to -1 lets the
				// increment at the loop end bring it back to 0. A trailing vertex at order 1 with
				// no slot after it stays in place.
				int order = 0;
				for (int j = 0; j < mesh.sub_meshes[i].header.numvtxs; ++j)
				{
					int jj = j;
					if (order == 1 && j + 1 < mesh.sub_meshes[i].header.numvtxs)
						jj = j + 1;
					else if (order == 2) 
					{
						jj = j - 1;
						order = -1;
					}
					// Each vertex is read as eight floats, whatever size_of_vtx holds.
					mesh.sub_meshes[i].vertices[jj] = new Mesh.SubMesh.TVertex();
					mesh.sub_meshes[i].vertices[jj].x = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].y = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].z = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].nx = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].ny = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].nz = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].u = br.ReadSingle();
					mesh.sub_meshes[i].vertices[jj].v = br.ReadSingle();

					// Flips V; for example, 0.25 becomes 0.75.
					mesh.sub_meshes[i].vertices[jj].v = 1-mesh.sub_meshes[i].vertices[jj].v;

					order++;
				}
			}
			return mesh;
        }
    }
}
