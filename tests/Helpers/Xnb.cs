/*
 * Writes the .xnb files the tests load and supplies the byte helpers every asset writer uses.
 * Bytes collects a BinaryWriter's output, and Block frames a payload as raw or LZF bytes the way
 * Engine3D readers expect. Write wraps the payload in the XNB header and a single type reader.
 * Compress is the liblzf encoder that Block calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Bunny.Tests
{
    /// <summary>Writes the .xnb files the tests load: XNB header, one reader, then the payload.</summary>
    public static class Xnb
    {
        public static readonly string Root = Path.Combine(AppContext.BaseDirectory, "Content");

        public static void Write(string asset, string reader, byte[] payload)
        {
            var body = Bytes(w =>
            {
                // One type reader: its name as a length-prefixed string and reader version 0. Then
                // come no shared resources and object type id 1, which is the first reader in the
                // 1-based list.
                w.Write7BitEncodedInt(1);
                w.Write(reader);
                w.Write(0);
                w.Write7BitEncodedInt(0);
                w.Write7BitEncodedInt(1);
                w.Write(payload);
            });
            var path = Path.Combine(Root, asset + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Bytes(w =>
            {
                w.Write("XNBd".ToCharArray());
                w.Write((byte)5);
                w.Write((byte)0);
                // The total file size includes the 10-byte header: 3 magic bytes, the platform
                // letter, version, flags and this 4-byte size.
                w.Write(10 + body.Length);
                w.Write(body);
            }));
        }

        /// <summary>The block every Engine3D reader reads: compressed flag, lengths, then the raw or LZF-compressed bytes.</summary>
        public static byte[] Block(byte[] raw, bool compressed) => Bytes(w =>
        {
            var data = compressed ? Compress(raw) : raw;
            w.Write(compressed);
            w.Write(raw.Length);
            w.Write(data.Length);
            w.Write(data);
        });

        public static byte[] Bytes(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
                write(w);
            // ToArray still works after disposing the writer has closed the stream, and by then
            // every byte has been flushed.
            return ms.ToArray();
        }

        public static void Write(this BinaryWriter w, Matrix m)
        {
            // Writes sixteen floats, M11 through M44 in row order.
            foreach (var f in Matrix.ToFloatArray(m))
                w.Write(f);
        }

        public static void WriteName(this BinaryWriter w, string name, int size)
        {
            // This is a fixed-size field: each char is cut to one byte and the rest stays zero, so
            // the name may be no longer than size.
            var bytes = new byte[size];
            for (int i = 0; i < name.Length; i++)
                bytes[i] = (byte)name[i];
            w.Write(bytes);
        }

        /// <summary>A flat texture, as MonoGame's Texture2DReader reads it: pixel i takes colors[i % colors.Length].</summary>
        public static void Texture(string asset, int width, int height, params Color[] colors)
        {
            Write(asset, "Microsoft.Xna.Framework.Content.Texture2DReader", Bytes(w =>
            {
                w.Write((int)SurfaceFormat.Color);
                w.Write(width);
                w.Write(height);
                w.Write(1);
                w.Write(width * height * 4);
                for (int i = 0; i < width * height; i++)
                    w.Write(colors[i % colors.Length].PackedValue);
            }));
        }

        /// <summary>liblzf-format compression: literal runs and back references found by a plain search.</summary>
        public static byte[] Compress(byte[] input)
        {
            var output = new List<byte>();
            var literals = new List<byte>();
            void Flush()
            {
                // A liblzf literal run holds at most 32 bytes, led by a control byte of length
                // minus one (0 to 31), so longer runs are split.
                for (int i = 0; i < literals.Count; i += 32)
                {
                    int n = Math.Min(32, literals.Count - i);
                    output.Add((byte)(n - 1));
                    output.AddRange(literals.GetRange(i, n));
                }
                literals.Clear();
            }
            int ip = 0;
            while (ip < input.Length)
            {
                int bestLen = 0, bestOff = 0;
                // Tries every start up to 8192 bytes back, the reach of a 13-bit offset. A match
                // may run past ip into its own bytes, which encodes repeats.
                for (int r = Math.Max(0, ip - 8192); r < ip; r++)
                {
                    int len = 0;
                    while (ip + len < input.Length && len < 264 && input[r + len] == input[ip + len])
                        len++;
                    // The stored offset is the distance minus one, 0 to 8191. Only a strictly
                    // longer match replaces an earlier one, so ties keep the farthest.
                    if (len > bestLen) { bestLen = len; bestOff = ip - r - 1; }
                }
                if (bestLen < 3)
                {
                    literals.Add(input[ip++]);
                    continue;
                }
                // Pending literals go out before the reference so the decoder sees the bytes in
                // order.
                Flush();
                int l = bestLen - 2;
                // Length minus two fits the top three bits when it is under 7; otherwise those
                // bits hold 7 and an extra byte holds the rest. For example, length 5 at distance
                // 300 gives offset 299 and l = 3, written as 0x61 then 0x2B.
                if (l < 7)
                    output.Add((byte)((l << 5) | (bestOff >> 8)));
                else
                {
                    output.Add((byte)((7 << 5) | (bestOff >> 8)));
                    output.Add((byte)(l - 7));
                }
                output.Add((byte)bestOff);
                ip += bestLen;
            }
            Flush();
            return output.ToArray();
        }
    }
}
