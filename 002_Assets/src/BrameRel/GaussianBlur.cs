using System;
using UnityEngine;

namespace BrameRel
{
	// Gaussian blur approximated by three box blurs (each a horizontal then a vertical running-sum pass).
	public static class GaussianBlur
	{
		// Blurs src into dst; a pixel whose mask is non-zero is held at the mask's value, so it feeds its neighbours but never changes.
		public static void gaussBlur_masked(float[] src, float[] dst, float[] mask, int w, int h, int r)
		{
			float[] tmp = new float[src.Length];
			Array.Copy(src, dst, src.Length);
			ApplyMask(dst, mask);
			foreach (int box in BoxesForGauss(r, 3))
			{
				BoxBlur(dst, tmp, h, w, w, 1, box);
				BoxBlur(tmp, dst, w, h, 1, w, box);
				ApplyMask(dst, mask);
			}
		}

		public static void BlurTextureRGBA(Texture2D texture, int radius)
		{
			Color[] pixels = texture.GetPixels();
			float[] src = new float[pixels.Length];
			float[] dst = new float[pixels.Length];
			for (int c = 0; c < 4; c++)
			{
				for (int i = 0; i < pixels.Length; i++)
				{
					src[i] = pixels[i][c];
				}
				gaussBlur_masked(src, dst, null, texture.width, texture.height, radius);
				for (int i = 0; i < pixels.Length; i++)
				{
					pixels[i][c] = dst[i];
				}
			}
			texture.SetPixels(pixels);
		}

		static void ApplyMask(float[] values, float[] mask)
		{
			for (int i = 0; mask != null && i < values.Length; i++)
			{
				if (mask[i] != 0f)
				{
					values[i] = mask[i];
				}
			}
		}

		// box radii whose three passes give the variance of a Gaussian of deviation sigma
		static int[] BoxesForGauss(float sigma, int n)
		{
			float wIdeal = Mathf.Sqrt(12f * sigma * sigma / n + 1f);
			int wl = Mathf.FloorToInt(wIdeal);
			if (wl % 2 == 0)
			{
				wl--;
			}
			float mIdeal = (12f * sigma * sigma - n * wl * wl - 4f * n * wl - 3f * n) / (-4f * wl - 4f);
			int m = Mathf.RoundToInt(mIdeal);
			int[] radii = new int[n];
			for (int i = 0; i < n; i++)
			{
				radii[i] = ((i < m ? wl : wl + 2) - 1) / 2;
			}
			return radii;
		}

		// running-sum box blur along lines of len samples (step apart), lines lineStep apart; edges are clamped
		static void BoxBlur(float[] s, float[] t, int lines, int len, int lineStep, int step, int r)
		{
			float scale = 1f / (r + r + 1);
			for (int l = 0; l < lines; l++)
			{
				int o = l * lineStep;
				float sum = 0f;
				for (int i = -r - 1; i < r; i++)
				{
					sum += s[o + Mathf.Clamp(i, 0, len - 1) * step];
				}
				for (int i = 0; i < len; i++)
				{
					sum += s[o + Math.Min(i + r, len - 1) * step] - s[o + Math.Max(i - r - 1, 0) * step];
					t[o + i * step] = sum * scale;
				}
			}
		}
	}
}
