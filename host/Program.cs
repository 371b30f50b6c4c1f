// The start: does what Unity's player does for this game and no more. It registers the scenes (each one the
// prefabs under Resources/Scenes/<scene>/ that the scene held), loads "Loader", runs frames on game time and
// takes the player's commands, one a line, from standard input (see README).
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Host
{
	public static class Program
	{
		// per scene, its root objects in the order the scene creates them
		static readonly string[][] scenes =
		{
			new[] { "Loader", "UIGameLoader" },
			new[] { "Main", "UI Root", "Tutorial", "GameManager" },
			new[] { "Menus", "UIstartMenuBackground", "UIMultiplayerLobbyScene" },
			new[] { "Race" },
		};

		public static void RegisterScenes()
		{
			foreach (string[] scene in scenes)
			{
				string name = scene[0];
				string[] roots = scene.Skip(1).ToArray();
				EngineHost.RegisterScene(name, () =>
				{
					foreach (string root in roots)
					{
						GameObject prefab = Resources.Load<GameObject>("Scenes/" + name + "/" + root);
						if (prefab == null)
						{
							Debug.LogError("Scene " + name + " has no object Resources/Scenes/" + name + "/" + root);
							continue;
						}
						GameObject go = (GameObject)Object.Instantiate(prefab);
						go.name = prefab.name;
					}
				});
			}
		}

		public static void Main()
		{
			RegisterScenes();
			Application.LoadLevel("Loader");
			EngineHost.Step();
			string line;
			while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
				if (words.Length == 0)
				{
					continue;
				}
				string arg = words.Length > 1 ? words[1].Trim() : "";
				if (words[0] == "quit")
				{
					break;
				}
				try
				{
					Run(words[0], arg);
				}
				catch (Exception e)
				{
					Console.WriteLine("! " + e.Message);
				}
			}
			EngineHost.SendApplicationMessage("OnApplicationQuit");
		}

		public static void Run(string command, string arg)
		{
			switch (command)
			{
				case "tap": UICamera.HostClick(Find(arg)); break;
				case "press": UICamera.HostPress(Find(arg), true); break;
				case "release": UICamera.HostPress(Find(arg), false); break;
				case "drag":
					int cut = arg.LastIndexOf(' ', arg.LastIndexOf(' ') - 1);
					string[] d = arg.Substring(cut + 1).Split(' ');
					Vector2 delta = new Vector2(Number(d[0]), Number(d[1]));
					UICamera.HostDrag(Find(arg.Substring(0, cut)), delta);
					Finger(UICamera.currentTouch.pos - delta, delta);
					return;
				case "key": Input.PressKey(Key(arg)); EngineHost.Step(); return;
				case "hold": Input.SetKey(Key(arg), true); break;
				case "free": Input.SetKey(Key(arg), false); break;
				case "tilt": Input.SetAcceleration(new Vector3(Number(arg), 0f, 0f)); break;
				case "wait": EngineHost.Run(Number(arg)); return;
				case "screen": Console.Write(Screen()); return;
				default: Console.WriteLine("! unknown command " + command); return;
			}
			EngineHost.Step();
		}

		// the same drag as a finger on the screen, for what reads Input's touches (TouchKit's gestures)
		static void Finger(Vector2 at, Vector2 delta)
		{
			TouchPhase[] phases = { TouchPhase.Began, TouchPhase.Moved, TouchPhase.Moved, TouchPhase.Ended };
			foreach (TouchPhase phase in phases)
			{
				Vector2 step = phase == TouchPhase.Moved ? delta / 2f : Vector2.zero;
				at += step;
				Input.SetTouches(new[] { new Touch { position = at, deltaPosition = step, deltaTime = Time.deltaTime, phase = phase } });
				EngineHost.Step();
			}
		}

		// a path from a scene root; "Name[2]" is the third of the children that share that name
		static GameObject Find(string path)
		{
			string[] parts = path.Split('/');
			GameObject root = EngineHost.RootObjects.FirstOrDefault(r => r.name == parts[0]);
			Transform t = root == null ? null : root.transform;
			for (int i = 1; t != null && i < parts.Length; i++)
			{
				string name = parts[i];
				int n = 0;
				int open = name.LastIndexOf('[');
				if (name.EndsWith("]") && open > 0)
				{
					n = int.Parse(name.Substring(open + 1, name.Length - open - 2));
					name = name.Substring(0, open);
				}
				t = Children(t).Where(c => c.name == name).ElementAtOrDefault(n);
			}
			if (t == null)
			{
				throw new ArgumentException("no object " + path);
			}
			return t.gameObject;
		}

		static Transform[] Children(Transform t)
		{
			return Enumerable.Range(0, t.childCount).Select(t.GetChild).ToArray();
		}

		static KeyCode Key(string name)
		{
			return Enum.Parse<KeyCode>(name, true);
		}

		static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		// the loaded scene and every active widget: path, label text, sprite, and whether a button is enabled;
		// and every animated model (drivers, karts): path, position and the clips playing
		public static string Screen()
		{
			StringBuilder text = new StringBuilder("scene " + Application.loadedLevelName + "\n");
			foreach (GameObject root in EngineHost.RootObjects.Where(r => r.activeInHierarchy))
			{
				foreach (Transform t in root.GetComponentsInChildren<Transform>())
				{
					Animation model = t.GetComponent<Animation>();
					if (model != null && model.enabled)
					{
						string[] playing = model.Cast<AnimationState>().Where(s => s.enabled).Select(s => s.clip.name).ToArray();
						text.Append("  " + Path(t) + " at " + t.position + (playing.Length > 0 ? " playing " + string.Join(", ", playing) : "") + "\n");
					}
					UIWidget widget = t.GetComponents<UIWidget>().FirstOrDefault(w => w.enabled);
					UIButton button = t.GetComponents<UIButton>().FirstOrDefault(b => b.enabled);
					if (widget == null && button == null)
					{
						continue;
					}
					text.Append("  " + Path(t));
					UILabel label = widget as UILabel;
					if (label != null && label.text != "")
					{
						text.Append(" \"" + label.text.Replace("\n", "\\n") + "\"");
					}
					UI2DSprite sprite = widget as UI2DSprite;
					if (sprite != null && sprite.sprite2D != null)
					{
						text.Append(" [" + sprite.sprite2D.name + "]");
					}
					if (button != null)
					{
						text.Append(button.isEnabled ? " (button)" : " (button, disabled)");
					}
					text.Append("\n");
				}
			}
			return text.ToString();
		}

		static string Path(Transform t)
		{
			if (t.parent == null)
			{
				return t.name;
			}
			Transform[] twins = Children(t.parent).Where(c => c.name == t.name).ToArray();
			return Path(t.parent) + "/" + t.name + (twins.Length > 1 ? "[" + Array.IndexOf(twins, t) + "]" : "");
		}
	}
}
