// Stand-in for Unity's Texture, Texture2D, RenderTexture and Sprite (engine stand-in; see README).
using System;

namespace UnityEngine
{
	/// <summary>
	/// Keeps texture sizes and settings as fields, and stores Texture2D pixels in a lazily made
	/// white buffer that is indexed with wrap or clamp.
	/// </summary>
	public enum TextureFormat { RGB24 = 3, RGBA32, ARGB32 }

	public enum FilterMode { Point, Bilinear, Trilinear }

	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object
	{
		public int width = 4;
		public int height = 4;
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		int pw, ph;

		public Texture2D()
		{
		}

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
		}

		Color[] Pixels
		{
			get
			{
				if (pixels == null)
				{
					pw = width;
					ph = height;
					pixels = new Color[pw * ph];
					Array.Fill(pixels, Color.white);
				}
				return pixels;
			}
		}

		int Index(int x, int y)
		{
			var p = Pixels;
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Math.Clamp(x, 0, pw - 1);
				y = Math.Clamp(y, 0, ph - 1);
			}
			else
			{
				x = ((x % pw) + pw) % pw;
				y = ((y % ph) + ph) % ph;
			}
			return y * pw + x;
		}

		public Color GetPixel(int x, int y) { return Pixels[Index(x, y)]; }

		public void SetPixel(int x, int y, Color c)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) Pixels[Index(x, y)] = c;
		}

		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			var r = new Color[blockWidth * blockHeight];
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					r[j * blockWidth + i] = GetPixel(x + i, y + j);
			return r;
		}

		public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int j = 0; j < blockHeight; j++)
				for (int i = 0; i < blockWidth; i++)
					SetPixel(x + i, y + j, colors[j * blockWidth + i]);
		}

		/// <summary>
		/// Does nothing here, unlike Unity, which copies pixels from the active render target.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply()
		{
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public bool isPowerOfTwo;

		/// <summary>
		/// Makes a new texture on each call, and ReleaseTemporary does nothing, where Unity reuses
		/// pooled textures.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
		{
			return new RenderTexture { width = width, height = height };
		}

		public static void ReleaseTemporary(RenderTexture t)
		{
		}

		public void DiscardContents()
		{
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture };
		}
	}
}
