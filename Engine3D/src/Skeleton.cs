/*
 * Holds a bone hierarchy filled by SkeletonReader: a header, per-bone records with a parent index
 * and two matrices, the bind matrices and readable bone names, all sharing one index. getBoneID
 * maps a name to that index by a linear scan, returning the first match or -1, and it needs
 * bone_names to be filled first.
 */
using System;
using Microsoft.Xna.Framework;

namespace Engine3D
{
    public class Skeleton
    {
        public class THeader
        {
            static private uint current_version = 1; //last version
            static private uint magic_code = 0x93fd3726;
            public uint version;
            public uint magic;
            public uint nbones;
            public char[] tag = new char[4];

            public THeader()
            { }

            public bool isValid()
            {
                return this.version == Skeleton.THeader.current_version
                    && this.magic == Skeleton.THeader.magic_code;
            }
        };

        public class TBone
        {
            public int parent_id;
            public Matrix mtx;
            public char[] name = new char[32];
            public Matrix mtx_transform;

            public TBone()
            { }
        };

        public THeader header = new THeader();
        public Matrix[] bind_transform;
        public TBone[] bones;
		public String[] bone_names;

        public int getBoneID(string name)
        {
            for (int i = 0; i < bone_names.Length; ++i)
            {
                if (bone_names[i] == name)
                    return i;
            }

            return -1;
        }
    };
}
