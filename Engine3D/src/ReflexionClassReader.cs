/*
 * Fills the public fields of an existing object from a binary stream by reflection, one field at a
 * time, in the order Type.GetFields returns them, so that order must match the byte layout of the
 * stream. Fields of type int, uint, float, char[] and XNA Matrix are read. Any other field type is
 * reported on the console and skipped without reading any bytes, which moves the read position of
 * every field after it.
 */
using System.Reflection;
using System.IO;
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Engine3D
{
    class ReflexionClassReader<T>
    {
        public static void readReflexion(ref T item, BinaryReader b)
        {
            // GetType reads the runtime type, so a derived class's fields are read even when T is
            // a base type, and item must not be null.
            System.Type type = item.GetType();
      
            if (type.IsArray)
            {
                return;
            }

            FieldInfo[] infos = type.GetFields();
            foreach (FieldInfo info in infos)
            {
                if (info.FieldType == typeof(int))
                {
                    int t = b.ReadInt32();
                    info.SetValue(item, t);
                }
                else if (info.FieldType == typeof(char[]))
                {
                    // The char[] field must already be allocated, because its current length sets
                    // how many bytes are read: a 4-element array reads 4 bytes, and each byte
                    // value becomes one char.
                    char[] ar = (char[])info.GetValue(item);
                    char[] ar2 = new char[ar.Length];
                
                    byte[] ba = b.ReadBytes(ar.Length);
                    for (int i = 0; i < ar.Length; ++i)
                    {
                        ar2[i] = (char)ba[i];
                    }
                
                    info.SetValue(item, ar2);
                }
                else if (info.FieldType == typeof(uint))
                {
                    uint t = b.ReadUInt32();
                    info.SetValue(item, t);
                }
                else if (info.FieldType == typeof(float))
                {
                    float f = b.ReadSingle();
                    info.SetValue(item, f);
                }
                else if (info.FieldType == typeof(Matrix))
                {
                    // Sixteen little-endian floats are read row by row, M11 through M44.
                    Matrix m = new Matrix();
                    m.M11 = b.ReadSingle();
                    m.M12 = b.ReadSingle();
                    m.M13 = b.ReadSingle();
                    m.M14 = b.ReadSingle();
                    m.M21 = b.ReadSingle();
                    m.M22 = b.ReadSingle();
                    m.M23 = b.ReadSingle();
                    m.M24 = b.ReadSingle();
                    m.M31 = b.ReadSingle();
                    m.M32 = b.ReadSingle();
                    m.M33 = b.ReadSingle();
                    m.M34 = b.ReadSingle();
                    m.M41 = b.ReadSingle();
                    m.M42 = b.ReadSingle();
                    m.M43 = b.ReadSingle();
                    m.M44 = b.ReadSingle();
                    info.SetValue(item, m);
                }
                else
                {
                    System.Console.WriteLine("Type " + info.Name + " not implemented!");
                }
            }
        }
    }
}
