// Stand-in for the Unity engine: textures (Texture, Texture2D with a small PNG reader, RenderTexture) and texture enums.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	/// <summary>
	/// Pixel layout of a texture; kept as a value.
	/// </summary>
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	/// <summary>
	/// How a texture is sampled; kept as a value.
	/// </summary>
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	/// <summary>
	/// Base of every texture: its size and sampling settings.
	/// </summary>
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	/// <summary>
	/// A texture held as pixels in memory. Rows run bottom to top as in the engine. LoadImage reads PNG
	/// (8/16-bit, every colour type, not interlaced); for JPG only the size is read and the pixels stay grey.
	/// </summary>
	public class Texture2D : Texture
	{
		private Color[] pixels;
		public TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		/// <summary>
		/// The mipmap argument is ignored and no mip levels are kept; Unity builds a mip chain when
		/// it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.format = format;
			Resize(width, height);
		}

		private void Resize(int w, int h)
		{
			base.width = w;
			base.height = h;
			pixels = new Color[Math.Max(0, w * h)];
		}

		/// <summary>
		/// Out-of-range coordinates are always clamped here, whatever the wrap mode; Unity clamps
		/// or repeats them according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0)
				return new Color(0f, 0f, 0f, 0f);
			x = Math.Min(Math.Max(x, 0), width - 1);
			y = Math.Min(Math.Max(y, 0), height - 1);
			return pixels[y * width + x];
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				pixels[y * width + x] = color;
		}

		/// <summary>
		/// Empty here: Unity uploads the changed pixels to the GPU, while in this stub SetPixel
		/// already changes what GetPixel returns.
		/// </summary>
		public void Apply()
		{
		}

		/// <summary>
		/// Leaves the format field as it was; Unity switches the texture to ARGB32 for PNG and
		/// RGB24 for JPG when it loads one.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 8)
				return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
				return ReadPng(data);
			if (data[0] == 0xFF && data[1] == 0xD8)
				return ReadJpegSize(data);
			return false;
		}

		private static int BigEndian(byte[] d, int i)
		{
			return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
		}

		private bool ReadPng(byte[] data)
		{
			int w = 0, h = 0, depth = 8, colorType = 0, interlace = 0;
			byte[] palette = null, paletteAlpha = null;
			MemoryStream idat = new MemoryStream();
			int pos = 8;
			while (pos + 8 <= data.Length)
			{
				int length = BigEndian(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				int body = pos + 8;
				if (type == "IHDR")
				{
					w = BigEndian(data, body);
					h = BigEndian(data, body + 4);
					depth = data[body + 8];
					colorType = data[body + 9];
					interlace = data[body + 12];
				}
				else if (type == "PLTE")
				{
					palette = new byte[length];
					Array.Copy(data, body, palette, 0, length);
				}
				else if (type == "tRNS")
				{
					paletteAlpha = new byte[length];
					Array.Copy(data, body, paletteAlpha, 0, length);
				}
				else if (type == "IDAT")
					idat.Write(data, body, length);
				else if (type == "IEND")
					break;
				pos = body + length + 4;
			}
			Resize(w, h);
			if (interlace != 0 || w == 0 || h == 0)
				return w > 0;

			// zlib stream: a 2-byte header, then raw deflate.
			byte[] raw;
			using (MemoryStream packed = new MemoryStream(idat.ToArray(), 2, (int)idat.Length - 2))
			using (DeflateStream inflate = new DeflateStream(packed, CompressionMode.Decompress))
			using (MemoryStream unpacked = new MemoryStream())
			{
				inflate.CopyTo(unpacked);
				raw = unpacked.ToArray();
			}

			int channels = colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 1;
			int bitsPerPixel = channels * depth;
			int stride = (w * bitsPerPixel + 7) / 8;
			int bpp = Math.Max(1, bitsPerPixel / 8);
			byte[] prev = new byte[stride];
			byte[] line = new byte[stride];
			int maxValue = (1 << Math.Min(depth, 8)) - 1;
			for (int row = 0; row < h; row++)
			{
				int start = row * (stride + 1);
				if (start + stride >= raw.Length + 1)
					break;
				byte filter = raw[start];
				for (int i = 0; i < stride; i++)
				{
					int a = i >= bpp ? line[i - bpp] : 0;
					int b = prev[i];
					int c = i >= bpp ? prev[i - bpp] : 0;
					int x = raw[start + 1 + i];
					switch (filter)
					{
						case 1: x += a; break;
						case 2: x += b; break;
						case 3: x += (a + b) / 2; break;
						case 4:
							int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
							x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
							break;
					}
					line[i] = (byte)x;
				}
				int y = h - 1 - row;
				for (int col = 0; col < w; col++)
					pixels[y * w + col] = PngPixel(line, col, depth, channels, colorType, maxValue, palette, paletteAlpha);
				byte[] t = prev; prev = line; line = t;
			}
			return true;
		}

		private static int Sample(byte[] line, int index, int depth)
		{
			if (depth == 8)
				return line[index];
			if (depth == 16)
				return line[index * 2];
			int bitPos = index * depth;
			return (line[bitPos / 8] >> (8 - depth - bitPos % 8)) & ((1 << depth) - 1);
		}

		private static Color PngPixel(byte[] line, int col, int depth, int channels, int colorType, int maxValue, byte[] palette, byte[] paletteAlpha)
		{
			int i = col * channels;
			float m = maxValue;
			switch (colorType)
			{
				case 2:
					return new Color(Sample(line, i, depth) / m, Sample(line, i + 1, depth) / m, Sample(line, i + 2, depth) / m, 1f);
				case 3:
					int index = Sample(line, col, depth);
					if (palette == null || index * 3 + 2 >= palette.Length)
						return new Color(0f, 0f, 0f, 1f);
					float alpha = paletteAlpha != null && index < paletteAlpha.Length ? paletteAlpha[index] / 255f : 1f;
					return new Color(palette[index * 3] / 255f, palette[index * 3 + 1] / 255f, palette[index * 3 + 2] / 255f, alpha);
				case 4:
					float g = Sample(line, i, depth) / m;
					return new Color(g, g, g, Sample(line, i + 1, depth) / m);
				case 6:
					return new Color(Sample(line, i, depth) / m, Sample(line, i + 1, depth) / m, Sample(line, i + 2, depth) / m, Sample(line, i + 3, depth) / m);
				default:
					float v = Sample(line, i, depth) / m;
					return new Color(v, v, v, 1f);
			}
		}

		private bool ReadJpegSize(byte[] data)
		{
			int pos = 2;
			while (pos + 9 < data.Length)
			{
				if (data[pos] != 0xFF)
				{
					pos++;
					continue;
				}
				byte marker = data[pos + 1];
				int length = (data[pos + 2] << 8) | data[pos + 3];
				if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
				{
					Resize((data[pos + 7] << 8) | data[pos + 8], (data[pos + 5] << 8) | data[pos + 6]);
					for (int i = 0; i < pixels.Length; i++)
						pixels[i] = Color.gray;
					return true;
				}
				pos += 2 + length;
			}
			return false;
		}
	}

	/// <summary>
	/// A texture a camera renders into (nothing is rendered here).
	/// </summary>
	public class RenderTexture : Texture
	{
		public int depth;

		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}
	}
}
