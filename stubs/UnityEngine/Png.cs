// Stand-in for the Unity engine: the PNG reading and writing behind Texture2D.EncodeToPNG and LoadImage.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	internal static class Png
	{
		private static readonly byte[] SIGNATURE = { 137, 80, 78, 71, 13, 10, 26, 10 };

		/// <summary>
		/// An 8-bit RGBA PNG of rows top to bottom.
		/// </summary>
		public static byte[] Encode(int width, int height, byte[] rgba)
		{
			var raw = new MemoryStream();
			for (int y = 0; y < height; y++)
			{
				raw.WriteByte(0);
				raw.Write(rgba, y * width * 4, width * 4);
			}
			var packed = new MemoryStream();
			using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}

			var output = new MemoryStream();
			output.Write(SIGNATURE, 0, SIGNATURE.Length);
			var header = new byte[13];
			PutInt(header, 0, width);
			PutInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(output, "IHDR", header);
			WriteChunk(output, "IDAT", packed.ToArray());
			WriteChunk(output, "IEND", new byte[0]);
			return output.ToArray();
		}

		/// <summary>
		/// RGBA rows top to bottom of an 8-bit, non-interlaced grey, RGB, palette or RGBA PNG; null
		/// for anything else.
		/// </summary>
		public static byte[] Decode(byte[] data, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (data == null || data.Length < 8)
			{
				return null;
			}
			for (int i = 0; i < SIGNATURE.Length; i++)
			{
				if (data[i] != SIGNATURE[i])
				{
					return null;
				}
			}

			int color_type = -1;
			byte[] palette = null;
			byte[] alpha = null;
			var packed = new MemoryStream();
			int pos = 8;
			try
			{
				while (pos + 8 <= data.Length)
				{
					int length = GetInt(data, pos);
					string type = Encoding.ASCII.GetString(data, pos + 4, 4);
					int body = pos + 8;
					if (type == "IHDR")
					{
						width = GetInt(data, body);
						height = GetInt(data, body + 4);
						if (data[body + 8] != 8 || data[body + 12] != 0)
						{
							return null;
						}
						color_type = data[body + 9];
					}
					else if (type == "PLTE")
					{
						palette = new byte[length];
						Array.Copy(data, body, palette, 0, length);
					}
					else if (type == "tRNS")
					{
						alpha = new byte[length];
						Array.Copy(data, body, alpha, 0, length);
					}
					else if (type == "IDAT")
					{
						packed.Write(data, body, length);
					}
					else if (type == "IEND")
					{
						break;
					}
					pos = body + length + 4;
				}

				int channels;
				switch (color_type)
				{
					case 0:
						channels = 1;
						break;
					case 2:
						channels = 3;
						break;
					case 3:
						channels = 1;
						break;
					case 4:
						channels = 2;
						break;
					case 6:
						channels = 4;
						break;
					default:
						return null;
				}

				var raw = new MemoryStream();
				packed.Position = 0;
				using (var z = new ZLibStream(packed, CompressionMode.Decompress))
				{
					z.CopyTo(raw);
				}
				byte[] bytes = raw.ToArray();
				int stride = width * channels;
				var rows = new byte[height * stride];
				var prev = new byte[stride];
				int src = 0;
				for (int y = 0; y < height; y++)
				{
					int filter = bytes[src++];
					var line = new byte[stride];
					for (int x = 0; x < stride; x++)
					{
						int a = x >= channels ? line[x - channels] : 0;
						int b = prev[x];
						int c = x >= channels ? prev[x - channels] : 0;
						int v = bytes[src++];
						switch (filter)
						{
							case 1:
								v += a;
								break;
							case 2:
								v += b;
								break;
							case 3:
								v += (a + b) / 2;
								break;
							case 4:
								v += Paeth(a, b, c);
								break;
						}
						line[x] = (byte)v;
					}
					Array.Copy(line, 0, rows, y * stride, stride);
					prev = line;
				}

				var rgba = new byte[width * height * 4];
				for (int i = 0; i < width * height; i++)
				{
					int s = i * channels;
					int d = i * 4;
					switch (color_type)
					{
						case 0:
							rgba[d] = rgba[d + 1] = rgba[d + 2] = rows[s];
							rgba[d + 3] = 255;
							break;
						case 2:
							rgba[d] = rows[s];
							rgba[d + 1] = rows[s + 1];
							rgba[d + 2] = rows[s + 2];
							rgba[d + 3] = 255;
							break;
						case 3:
							int p = rows[s];
							rgba[d] = palette[p * 3];
							rgba[d + 1] = palette[p * 3 + 1];
							rgba[d + 2] = palette[p * 3 + 2];
							rgba[d + 3] = alpha != null && p < alpha.Length ? alpha[p] : (byte)255;
							break;
						case 4:
							rgba[d] = rgba[d + 1] = rgba[d + 2] = rows[s];
							rgba[d + 3] = rows[s + 1];
							break;
						default:
							Array.Copy(rows, s, rgba, d, 4);
							break;
					}
				}
				return rgba;
			}
			catch (Exception)
			{
				// cut short or damaged data
				return null;
			}
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a);
			int pb = Math.Abs(p - b);
			int pc = Math.Abs(p - c);
			if (pa <= pb && pa <= pc)
			{
				return a;
			}
			return pb <= pc ? b : c;
		}

		private static void WriteChunk(Stream output, string type, byte[] body)
		{
			var head = new byte[8];
			PutInt(head, 0, body.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			output.Write(head, 0, 8);
			output.Write(body, 0, body.Length);
			uint crc = Crc(Crc(0xffffffffu, head, 4, 4), body, 0, body.Length) ^ 0xffffffffu;
			var tail = new byte[4];
			PutInt(tail, 0, unchecked((int)crc));
			output.Write(tail, 0, 4);
		}

		private static uint Crc(uint crc, byte[] bytes, int offset, int count)
		{
			for (int i = offset; i < offset + count; i++)
			{
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320u : crc >> 1;
				}
			}
			return crc;
		}

		private static void PutInt(byte[] bytes, int offset, int value)
		{
			bytes[offset] = (byte)(value >> 24);
			bytes[offset + 1] = (byte)(value >> 16);
			bytes[offset + 2] = (byte)(value >> 8);
			bytes[offset + 3] = (byte)value;
		}

		private static int GetInt(byte[] bytes, int offset)
		{
			return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
		}
	}
}
