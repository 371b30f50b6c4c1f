using System.IO;
using UnityEngine;
using Xunit;

public class MenuTests
{
	static void Tap(string path) { Host.Program.Run("tap", path); }
	static void Dump(string name) { File.WriteAllText("/tmp/work/menus/out/" + name + ".txt", Host.Program.Screen()); }

	[Fact]
	public void Explore()
	{
		BootTests.Boot();
		GameManager.Instance.playerSettings.tutorialActive = false;
		Tap("UI Root/StartMenu/PlayButton");
		EngineHost.Run(1f);
		Dump("1dual");
		Tap("UI Root/Common/NextBtnContainer/NextBtn");
		Tap("UI Root/ModeMenu/SingleplayerMenu/HalfScreenGroup/SingleplayerBtn");
		EngineHost.Run(1f);
		Dump("2single");
		Tap("UI Root/ModeMenu/SingleplayerMenu/BottomAnchor/LevelMap/Nodes/001/LevelMapNode(Clone)");
		EngineHost.Run(1f);
		Dump("3prerace");
		Tap("UI Root/Common/BackAndLives/BackBtn");
		EngineHost.Run(1f);
		Dump("4back");
		Input.PressKey(KeyCode.Escape); EngineHost.Run(1f);
		Dump("5esc");
		Input.PressKey(KeyCode.Escape); EngineHost.Run(1f);
		Dump("6esc");
	}
}
