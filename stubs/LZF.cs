// Stand-in for the outside LZF library the Engine3D readers call (no registry serves it):
// decompression of the liblzf block format, the one member the project calls.
using System;

namespace Lzf
{
	public class LZF
	{
		/// <summary>Decompresses inputLength bytes of input into output; returns the number of bytes written, 0 when the output is too small.</summary>
		public int Decompress(byte[] input, int inputLength, byte[] output, int outputLength)
		{
			int ip = 0;
			int op = 0;

			while (ip < inputLength)
			{
				int ctrl = input[ip++];

				if (ctrl < 32)
				{
					// literal run of ctrl + 1 bytes
					ctrl++;
					if (op + ctrl > outputLength)
						return 0;
					Array.Copy(input, ip, output, op, ctrl);
					ip += ctrl;
					op += ctrl;
				}
				else
				{
					// back reference
					int len = ctrl >> 5;
					int reference = op - ((ctrl & 0x1f) << 8) - 1;

					if (len == 7)
						len += input[ip++];

					reference -= input[ip++];
					len += 2;

					if (op + len > outputLength || reference < 0)
						return 0;

					// byte by byte: the reference may overlap what is being written
					for (int i = 0; i < len; i++)
						output[op++] = output[reference++];
				}
			}

			return op;
		}
	}
}
