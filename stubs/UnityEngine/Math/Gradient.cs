// Stand-in for Unity's UnityEngine.Gradient, GradientColorKey and GradientAlphaKey (engine stand-in; see README).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])m_ColorKeys.Clone(); }
			set { m_ColorKeys = Sorted(value, k => k.time); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
			set { m_AlphaKeys = Sorted(value, k => k.time); }
		}

		static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			T[] a = (T[])(keys ?? new T[0]).Clone();
			Array.Sort(a, (p, q) => time(p).CompareTo(time(q)));
			return a;
		}

		/// <summary>
		/// This always blends linearly between neighbouring keys; Unity's Gradient also has a mode
		/// property, whose Fixed setting steps from key to key instead.
		/// </summary>
		public Color Evaluate(float time)
		{
			Color c = Color.white;
			int n = m_ColorKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_ColorKeys[i].time < time) i++;
				if (i == 0) c = m_ColorKeys[0].color;
				else if (i == n) c = m_ColorKeys[n - 1].color;
				else
				{
					GradientColorKey a = m_ColorKeys[i - 1], b = m_ColorKeys[i];
					c = Color.Lerp(a.color, b.color, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
				}
			}
			n = m_AlphaKeys.Length;
			if (n > 0)
			{
				int i = 0;
				while (i < n && m_AlphaKeys[i].time < time) i++;
				if (i == 0) c.a = m_AlphaKeys[0].alpha;
				else if (i == n) c.a = m_AlphaKeys[n - 1].alpha;
				else
				{
					GradientAlphaKey a = m_AlphaKeys[i - 1], b = m_AlphaKeys[i];
					c.a = Mathf.Lerp(a.alpha, b.alpha, b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f);
				}
			}
			else c.a = 1f;
			return c;
		}
	}
}
