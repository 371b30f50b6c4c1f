using System.Linq;
using BrameRel.RaceTrack;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class DemoTests
{
	readonly ITestOutputHelper o;
	public DemoTests(ITestOutputHelper o) { this.o = o; }

	void Dump(Transform t, string ind)
	{
		o.WriteLine(ind + t.name + (t.gameObject.activeSelf ? "" : " (off)") + " " + t.position + " [" + string.Join(",", t.GetComponents<Component>().Select(c => c.GetType().Name)) + "]");
		if (ind.Length < 8) for (int i = 0; i < t.childCount; i++) Dump(t.GetChild(i), ind + "  ");
	}

	[Fact]
	public void Explore()
	{
		BootTests.Boot();
		var bg = Object.FindObjectOfType<UIstartMenuBackground>();
		Dump(bg.transform, "");
		EngineHost.Run(2f);
		var kart = GameObject.Find("Racer_demo");
		o.WriteLine("kart " + (kart == null ? "null" : kart.transform.position.ToString()));
		Dump(bg.transform, "");
	}
}
