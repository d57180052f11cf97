// Stand-in for the Unity engine: Texture, Texture2D (pixels in memory, PNG encode and decode), RenderTexture and Sprite (blank unless pixels are written).
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	/// <summary>
	/// A texture's size and pixels (a clear image until written); nothing goes to a GPU.
	/// </summary>
	public class Texture : Object
	{
		protected int width_;
		protected int height_;
		protected Color[] pixels_ = new Color[0];

		public virtual int width { get { return width_; } }
		public virtual int height { get { return height_; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; }

		protected void Resize(int w, int h)
		{
			width_ = Math.Max(0, w);
			height_ = Math.Max(0, h);
			pixels_ = new Color[width_ * height_];
		}

		internal Color PixelAt(int x, int y)
		{
			if (width_ == 0 || height_ == 0)
			{
				return Color.clear;
			}
			if (wrapMode == TextureWrapMode.Repeat)
			{
				x = ((x % width_) + width_) % width_;
				y = ((y % height_) + height_) % height_;
			}
			else
			{
				x = Mathf.Clamp(x, 0, width_ - 1);
				y = Mathf.Clamp(y, 0, height_ - 1);
			}
			return pixels_[y * width_ + x];
		}
	}

	public class Texture2D : Texture
	{
		/// <summary>
		/// A blank 0x0 texture (what Resources gives for missing art).
		/// </summary>
		public Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height);
		}

		/// <summary>
		/// The pixel at x, y (0,0 bottom left); outside the texture it wraps or clamps as
		/// wrapMode says.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			return PixelAt(x, y);
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= width_ || y >= height_)
			{
				return;
			}
			pixels_[y * width_ + x] = color;
		}

		/// <summary>
		/// The engine uploads the pixels here; this stand-in keeps them in memory already.
		/// </summary>
		public void Apply()
		{
		}

		/// <summary>
		/// Copies the rect of RenderTexture.active (the screen, blank, when none) to destX, destY.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var from = RenderTexture.active;
			int sx = (int)source.x;
			int sy = (int)source.y;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					Color c = Color.clear;
					if (from != null && sx + x < from.width && sy + y < from.height)
					{
						c = from.PixelAt(sx + x, sy + y);
					}
					SetPixel(destX + x, destY + y, c);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			var rgba = new byte[width_ * height_ * 4];
			for (int y = 0; y < height_; y++)
			{
				// PNG rows run top to bottom, the texture's bottom to top
				int row = height_ - 1 - y;
				for (int x = 0; x < width_; x++)
				{
					Color32 c = pixels_[y * width_ + x];
					int i = (row * width_ + x) * 4;
					rgba[i] = c.r;
					rgba[i + 1] = c.g;
					rgba[i + 2] = c.b;
					rgba[i + 3] = c.a;
				}
			}
			return Png.Encode(width_, height_, rgba);
		}

		/// <summary>
		/// Reads a PNG, taking its size; false (texture unchanged) when the bytes are no PNG it
		/// can read.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			int w, h;
			var rgba = Png.Decode(data, out w, out h);
			if (rgba == null)
			{
				return false;
			}
			Resize(w, h);
			for (int y = 0; y < h; y++)
			{
				int row = h - 1 - y;
				for (int x = 0; x < w; x++)
				{
					int i = (row * w + x) * 4;
					pixels_[y * w + x] = new Color32(rgba[i], rgba[i + 1], rgba[i + 2], rgba[i + 3]);
				}
			}
			return true;
		}
	}

	public class RenderTexture : Texture
	{
		/// <summary>
		/// The texture ReadPixels reads from; null is the screen.
		/// </summary>
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			Resize(width, height);
		}

		/// <summary>
		/// Frees the texture's GPU copy; this stand-in keeps none, so nothing is freed.
		/// </summary>
		public void Release()
		{
		}

		internal void Fill(Color color)
		{
			for (int i = 0; i < pixels_.Length; i++)
			{
				pixels_[i] = color;
			}
		}
	}

	/// <summary>
	/// A part of a texture to draw.
	/// </summary>
	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			var sprite = new Sprite();
			sprite.texture = texture;
			sprite.rect = rect;
			// the engine gives the pivot in pixels from the rect's corner
			sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			return sprite;
		}
	}
}
