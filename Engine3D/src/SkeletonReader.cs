/*
 * Content-pipeline reader that builds a Skeleton from the same container layout MeshReader uses: a
 * compressed flag and an uncompressed size, then LZF data or raw bytes. After the header, a first
 * pass reads each bone's 32-byte name, parent index and two 4x4 matrices. A second pass turns the
 * zero-padded names into strings for bone_names, logs each bone's translation, rotation and parent
 * to the console, and copies mtx into bind_transform.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Engine3D
{
    public class SkeletonReader : ContentTypeReader<Skeleton>
    {
        protected override Skeleton Read(ContentReader reader, Skeleton existingInstance)
        {
            Skeleton skeleton = new Skeleton();            

			bool compressed = reader.ReadBoolean();

			int uncompressedSize = reader.ReadInt32();
		    byte[] uncompressedBuffer = new byte[uncompressedSize];

			if (compressed)
			{
				int compressedSize = reader.ReadInt32();
				byte[] compressedBuffer = reader.ReadBytes(compressedSize);

				////decompress
				Lzf.LZF lzf = new Lzf.LZF();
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

			skeleton.header.tag = br.ReadChars(4);
			skeleton.header.version = br.ReadUInt32();
			skeleton.header.magic = br.ReadUInt32();
			skeleton.header.nbones = br.ReadUInt32();

            // All three arrays share the bone index, and their length nbones comes straight from
            // the payload.
            skeleton.bind_transform = new Matrix[skeleton.header.nbones];
			skeleton.bones = new Skeleton.TBone [ skeleton.header.nbones ];
            skeleton.bone_names = new string[skeleton.header.nbones];

			for (int i = 0; i < skeleton.header.nbones; ++i)
			{
				skeleton.bones[i] = new Skeleton.TBone();

				byte[] aux = br.ReadBytes(32);
				for (int q = 0; q < 32; ++q)
					skeleton.bones[i].name[q] = (char)aux[q];

				// Stored as read; nothing in this reader checks it against nbones.
				skeleton.bones[i].parent_id = br.ReadInt32();
				
				// Sixteen floats fill mtx row by row, M11 through M44, and mtx_transform follows
				// in the same layout. Each bone record is therefore 164 bytes: 32 for the name, 4
				// for the parent and 64 per matrix.
				skeleton.bones[i].mtx.M11 = br.ReadSingle();
			    skeleton.bones[i].mtx.M12 = br.ReadSingle();
			    skeleton.bones[i].mtx.M13 = br.ReadSingle();
			    skeleton.bones[i].mtx.M14 = br.ReadSingle();
    			
			    skeleton.bones[i].mtx.M21 = br.ReadSingle();
			    skeleton.bones[i].mtx.M22 = br.ReadSingle();
			    skeleton.bones[i].mtx.M23 = br.ReadSingle();
			    skeleton.bones[i].mtx.M24 = br.ReadSingle();
    			
			    skeleton.bones[i].mtx.M31 = br.ReadSingle();
			    skeleton.bones[i].mtx.M32 = br.ReadSingle();
			    skeleton.bones[i].mtx.M33 = br.ReadSingle();
			    skeleton.bones[i].mtx.M34 = br.ReadSingle();
    			
			    skeleton.bones[i].mtx.M41 = br.ReadSingle();
			    skeleton.bones[i].mtx.M42 = br.ReadSingle();
			    skeleton.bones[i].mtx.M43 = br.ReadSingle();
			    skeleton.bones[i].mtx.M44 = br.ReadSingle();
				
				skeleton.bones[i].mtx_transform.M11 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M12 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M13 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M14 = br.ReadSingle();

			    skeleton.bones[i].mtx_transform.M21 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M22 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M23 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M24 = br.ReadSingle();

			    skeleton.bones[i].mtx_transform.M31 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M32 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M33 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M34 = br.ReadSingle();

			    skeleton.bones[i].mtx_transform.M41 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M42 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M43 = br.ReadSingle();
			    skeleton.bones[i].mtx_transform.M44 = br.ReadSingle();
			}

            for (int i = 0; i < skeleton.header.nbones; ++i)
            {
                string aux = "";
                // The name stops at the first zero byte, and a 32-char name with no zero is kept
                // whole.
                for (int q = 0; q < 32; ++q)
                {
                    if (skeleton.bones[i].name[q] == 0)
                        break;
                    aux += skeleton.bones[i].name[q];
                }

                skeleton.bone_names[i] = aux;


                Quaternion rot;
                Vector3 s, p;
                // Only rot is used, for the log line; s and p are discarded, and the printed
                // position comes from mtx.Translation.
                skeleton.bones[i].mtx.Decompose(out s, out rot, out p);

                System.Console.WriteLine("Matrix " + i + " pos " + skeleton.bones[i].mtx.Translation.ToString() + " rot "
                    + rot.ToString() + " parent " + skeleton.bones[i].parent_id+ " bone " + aux);

                // Matrix is a value type, so bind_transform holds a copy, and later changes to
                // bones[i].mtx do not affect it.
                skeleton.bind_transform[i] = skeleton.bones[i].mtx;
            }

			return skeleton;
        }
    }
}
