// Stand-in for Unity's legacy Animation: remembers which clips play, their time (game time) and length; poses nothing (engine stand-in; see README).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum QueueMode { CompleteOthers, PlayNow = 2 }

	public enum AnimationBlendMode { Blend }

	public class AnimationClip : Object
	{
		/// <summary>
		/// This is a settable field with a default of 1 here; in Unity, length is read-only and
		/// comes from the clip's animation data.
		/// </summary>
		public float length = 1f;
		public WrapMode wrapMode;
	}

	public class AnimationState
	{
		readonly Animation owner;
		internal float t;
		internal bool on;
		public float speed = 1f;
		public float weight;
		public int layer;
		public AnimationBlendMode blendMode;
		public WrapMode wrapMode;

		internal AnimationState(Animation owner, AnimationClip clip)
		{
			this.owner = owner;
			this.clip = clip;
			wrapMode = clip.wrapMode;
		}

		public AnimationClip clip { get; }
		public float length { get { return clip.length; } }
		public float time { get { owner.Sync(); return t; } set { owner.Sync(); t = value; } }
		public bool enabled { get { owner.Sync(); return on; } set { owner.Sync(); on = value; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		public float normalizedSpeed { get { return length > 0f ? speed / length : 0f; } set { speed = value * length; } }
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		[SerializeField] AnimationClip[] clips = new AnimationClip[0];
		Dictionary<string, AnimationState> states;
		readonly List<string> queue = new List<string>();
		float last;

		Dictionary<string, AnimationState> States
		{
			get
			{
				if (states == null)
				{
					states = new Dictionary<string, AnimationState>();
					foreach (var c in (clips ?? new AnimationClip[0]).Append(clip))
						if (c != null && !states.ContainsKey(c.name)) states[c.name] = new AnimationState(this, c);
					last = Time.time;
				}
				return states;
			}
		}

		internal void Sync()
		{
			var all = States;
			float dt = Time.time - last, spare = 0f;
			last = Time.time;
			if (dt <= 0f) return;
			foreach (var s in all.Values)
			{
				if (!s.on) continue;
				s.t += s.speed * dt;
				var w = s.wrapMode == WrapMode.Default ? WrapMode.Once : s.wrapMode;
				if (w == WrapMode.Once && s.speed > 0f && s.t >= s.clip.length)
				{
					spare = System.Math.Max(spare, (s.t - s.clip.length) / s.speed);
					s.on = false;
					s.t = 0f;
				}
			}
			Dequeue(spare);
		}

		void Dequeue(float spare)
		{
			if (queue.Count > 0 && !States.Values.Any(s => s.on))
			{
				var n = queue[0];
				queue.RemoveAt(0);
				Begin(n, true);
				States[n].t = spare * States[n].speed;
			}
		}

		bool Begin(string name, bool rewind)
		{
			AnimationState s;
			if (!States.TryGetValue(name, out s)) return false;
			foreach (var o in States.Values)
			{
				if (o != s && o.layer == s.layer && o.on)
				{
					o.on = false;
					o.t = 0f;
				}
			}
			s.on = true;
			s.weight = 1f;
			if (rewind) s.t = 0f;
			return true;
		}

		public AnimationState this[string name]
		{
			get { AnimationState s; return States.TryGetValue(name, out s) ? s : null; }
		}

		public bool IsPlaying(string name)
		{
			var s = this[name];
			return s != null && s.enabled;
		}

		public bool Play(string name)
		{
			Sync();
			return Begin(name, false);
		}

		public void CrossFade(string name, float fadeLength = 0.3f)
		{
			// This switches at once and ignores fadeLength; Unity's CrossFade fades the new
			// state's weight in, and the others out, over fadeLength seconds.
			Play(name);
		}

		public AnimationState CrossFadeQueued(string name, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers)
		{
			Sync();
			if (queue == QueueMode.PlayNow) Begin(name, true);
			else if (this[name] != null)
			{
				this.queue.Add(name);
				Dequeue(0f);
			}
			return this[name];
		}

		public IEnumerator GetEnumerator()
		{
			return States.Values.ToList().GetEnumerator();
		}
	}
}
