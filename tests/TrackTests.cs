using System.Linq;
using BrameRel.RaceTrack;
using UnityEngine;
using Xunit;
using BrameRel.Environment;
using Environment = BrameRel.Environment.Environment;

public class TrackTests
{
	// the coins of Tracks/Oval: t 0.4-0.6 on the first straight, and t 4.5 three metres either side on the back straight
	static readonly Vector3[] coins = { new Vector3(-43, 1, -30), new Vector3(-37, 1, -30), new Vector3(40, 1, 24), new Vector3(40, 1, 30), new Vector3(40, 1, 36) };

	class Kart : MonoBehaviour, IDynamicTrackObject, ITrackCollidable
	{
		public float t;
		public Vector3 correction;
		public TrackMaterial wall;
		public float SplineTime { get { return t; } }
		public TrackSpline.Transform TrackMarker { get { return RaceTrack.Instance.centreSpline.Interpolate(t); } }
		public Vector3 Position { get { return transform.position; } }
		public Transform Transform { get { return transform; } }

		public void OnCollideWithWall(Vector3 c, Vector3 at, TrackMaterial m)
		{
			correction = c;
			wall = m;
		}
	}

	static RaceTrack NewTrack()
	{
		// The world is reset before the oval is cloned, so each test works on a fresh copy.
		EngineHost.Reset();
		return ((GameObject)Object.Instantiate(Resources.Load<RaceTrack>("Tracks/Oval").gameObject)).GetComponent<RaceTrack>();
	}

	// (across, up) of a point from the nearest point of the spline, found as a kart finds it: a coarse pass, then the search
	static Vector2 Offset(TrackSpline spline, Vector3 p)
	{
		float t = spline.GetInitialWarmUpTimeAccurate(p);
		float step = 0f;
		spline.GetNearestPointOnSpline(p, ref t, ref step, 0f, Mathf.Infinity);
		TrackSpline.Transform m = spline.Interpolate(t);
		return new Vector2(Vector3.Dot(p - m.pos, m.right), Vector3.Dot(p - m.pos, m.up));
	}

	static void AssertCoinsInPlace(RaceTrack track, float tolerance)
	{
		// x is rounded so coins on the same straight sort together despite float noise, then by z.
		Vector3[] at = track.transform.Find("TrackItems").GetComponentsInChildren<TrackItem>().Select(i => i.transform.position).OrderBy(p => Mathf.Round(p.x)).ThenBy(p => p.z).ToArray();
		Assert.Equal(coins.Length, at.Length);
		for (int i = 0; i < at.Length; i++)
		{
			Assert.True(Vector3.Distance(coins[i], at[i]) < tolerance, "coin " + at[i]);
		}
	}

	[Fact]
	public void BuildTrack()
	{
		RaceTrack track = NewTrack();
		Environment environment = Resources.Load<Environment>("Environments/Meadow");
		TrackItemManager items = track.GetComponent<TrackItemManager>();
		items.trackItems.EnvironmentName = environment.name;
		foreach (ITrackEditorUpdatable et in track.gameObject.GetComponentsInChildren<ITrackEditorUpdatable>())
		{
			et.OnGenerateMesh(environment);
		}
		environment.OnGenerateMesh();
		TrackSpline spline = track.centreSpline;

		// road, kerbs, runoffs and walls, lofted along every segment at their offsets from the centre line
		MeshFilter[] strips = track.transform.Find("TrackModel").GetComponentsInChildren<MeshFilter>();
		Assert.Equal(new[] { "Armco 1", "Asphalt 1", "Red Line", "Red White Stripes" }, strips.Select(s => s.name.Substring(0, s.name.LastIndexOf('_'))).Distinct().OrderBy(n => n));
		// 8 segments with 7 strips each; the skirt below also has 8 children, one per segment.
		Assert.Equal(8 * 7, strips.Length);
		foreach (MeshFilter strip in strips)
		{
			Assert.NotEmpty(strip.sharedMesh.triangles);
			foreach (Vector3 v in strip.sharedMesh.vertices)
			{
				Vector2 o = Offset(spline, strip.transform.position + v);
				if (strip.name.StartsWith("Asphalt"))
				{
					// The road spans 6 either side of the centre with 0.05 of tolerance, and it is
					// flat.
					Assert.True(Mathf.Abs(o.x) < 6.05f && Mathf.Abs(o.y) < 0.01f, strip.name + " " + o);
				}
				else if (strip.name.StartsWith("Red Line"))
				{
					// The red line lies between 6 and 7 out and rises up to 0.07.
					Assert.True(Mathf.Abs(o.x) > 5.95f && Mathf.Abs(o.x) < 7.05f && o.y > -0.01f && o.y < 0.07f, strip.name + " " + o);
				}
				else if (strip.name.StartsWith("Armco"))
				{
					// The armco stands at -9 and +11 from the centre and rises up to 0.8.
					Assert.True((Mathf.Abs(o.x + 9f) < 0.05f || Mathf.Abs(o.x - 11f) < 0.05f) && o.y > -0.01f && o.y < 0.81f, strip.name + " " + o);
				}
			}
		}

		// with no environment the skirt still hangs from the edges of every segment
		track.GetComponent<TrackEdgeSkirt>().OnGenerateMesh(null);
		Assert.Equal(8, track.transform.Find("EdgeModel").childCount);

		// a vertex half a metre in from the left wall and 0.8 up, put back from where it stands on the bend, keeps that place
		TrackSpline.Transform bend = spline.Interpolate(1.5f);
		TrackCrossSection.Vert post = new TrackCrossSection.Vert { pos = new Vector2(0.5f, 0.8f), anchor = TrackCrossSection.Anchor.LeftWall };
		TrackCrossSection.SetVertPos(post, TrackCrossSection.GetVertWorldPos(post, bend), bend.right, bend.up, bend.at, bend.pos, 1f, 1f, bend.LeftWall, bend.RightWall);
		Assert.True(Vector2.Distance(new Vector2(0.5f, 0.8f), post.pos) < 0.001f, "post " + post.pos);

		// the start line and 12 grid boxes on the road, behind the line
		Transform grid = track.transform.Find("StartingGrid");
		Assert.Equal(13, grid.childCount);
		for (int n = 1; n <= 12; n++)
		{
			Vector2 o = Offset(spline, grid.GetChild(n).position);
			// The boxes lie within 5 of the centre (the road's 6 less 1) and 0.025 above it.
			Assert.True(Mathf.Abs(o.x) < 6f - 1f && Mathf.Abs(o.y - 0.025f) < 0.01f, "grid " + n + " " + o);
			// Grid slots fall in the last 1.25 of t before MaxT, behind the line.
			Assert.InRange(track.GetStartingGridPosition(n, 12).t, spline.MaxT - 1.25f, spline.MaxT);
		}
		AssertCoinsInPlace(track, 0.01f);
		Assert.Equal(-0.5f, GameObject.Find("Infield").transform.position.y, 3);

		// a base height map rising to the east raises the terrain east of the track, not north of it
		Texture2D rise = new Texture2D(512, 512);
		// The red channel is x / 512, so the map rises from 0 in the west to almost 1 in the east.
		rise.SetPixels(Enumerable.Range(0, 512 * 512).Select(i => new Color(i % 512 / 512f, 0f, 0f)).ToArray());
		Heightfield field = new GameObject("Heightfield").AddComponent<Heightfield>();
		field.GenerateTerrain(track, environment, rise, track.GetComponent<TrackEdgeSkirt>(), 0f, 1f);
		Assert.True(field.GetHeightAtWorldPosUsingHeightmap(new Vector3(150f, 0f, 0f)).y - field.GetHeightAtWorldPosUsingHeightmap(new Vector3(-150f, 0f, 0f)).y > 10f);

		// a set as the manager makes it for a track with no items has empty buckets, and clones as a round's set does
		TrackItemManager.TrackItemSet none = new TrackItemManager.TrackItemSet(spline.nodes.Count) { EnvironmentName = environment.name };
		Assert.Equal(environment.name, none.Clone().EnvironmentName);

		// reversed, the track runs the other way from the same start and the coins stay where they were
		Vector3 forward = spline.Interpolate(0.5f).at;
		Vector3 lastNode = spline.nodes[7].pos;
		track.ReverseTrack();
		// The items are reversed separately against the same MaxT and then regenerated.
		items.ReverseTrack(spline.MaxT);
		items.OnGenerateMesh(environment);
		Assert.Equal(new Vector3(40, 0, 0), spline.nodes[0].pos);
		Assert.Equal(lastNode, spline.nodes[1].pos);
		// The direction at MaxT - 0.5 must be nearly the opposite of the old direction at t 0.5.
		Assert.True(Vector3.Dot(forward, spline.Interpolate(spline.MaxT - 0.5f).at) < -0.99f);
		Assert.Equal(5f, spline.nodes[0].leftWall);
		AssertCoinsInPlace(track, 0.1f);
	}

	[Fact]
	public void NearestPointOnSplineAndWrap()
	{
		TrackSpline spline = Resources.Load<RaceTrack>("Tracks/Oval").centreSpline;
		foreach (float t0 in new[] { 0.3f, 2.5f, 5.75f })
		{
			TrackSpline.Transform m = spline.Interpolate(t0);
			float t;
			Vector3 nearest = spline.GetNearestPointOnSpline(m.pos + m.right * 4f + m.up * 0.5f, out t);
			Assert.InRange(t, t0 - 0.01f, t0 + 0.01f);
			Assert.True(Vector3.Distance(nearest, m.pos) < 0.1f);
		}

		// a kart crossing the start line: the search runs on past MaxT and WrapT brings t back to the start of the lap
		float warm = spline.MaxT - 0.02f;
		float step = 0.02f;
		spline.GetNearestPointOnSpline(spline.Interpolate(0.03f).pos, ref warm, ref step, 0f, Mathf.Infinity);
		Assert.True(warm > spline.MaxT);
		Assert.InRange(spline.WrapT(warm), 0.025f, 0.035f);
		Assert.Equal(spline.MaxT - 0.5f, spline.WrapT(-0.5f), 4);
		// 10 back from t 0 is MaxT - 0.1, so here 0.1 of t spans 10.
		Assert.Equal(spline.MaxT - 0.1f, spline.DecrementAlongMetres(0f, 10f), 4);
	}

	[Fact]
	public void WallPushesKartBackOntoTrack()
	{
		NewTrack();
		Kart kart = new GameObject("Kart").AddComponent<Kart>();
		kart.t = 2.5f;
		TrackCollider collider = kart.gameObject.AddComponent<TrackCollider>();
		TrackSpline.Transform m = kart.TrackMarker;

		// half a metre beyond the left wall: pushed back by that plus half the kart's width, and told the wall is armco
		kart.transform.position = m.pos + m.right * (m.LeftWall - 0.5f);
		EngineHost.Step();
		Assert.True(Vector3.Distance(m.right * (0.5f + collider.vehicleWidth / 2f), kart.correction) < 0.001f, "correction " + kart.correction);
		Assert.Equal("Armco", kart.wall.name);

		// on the right runoff, clear of the wall
		kart.correction = Vector3.zero;
		// 9 out lies between the road edge and the armco at 11, so no correction is expected.
		kart.transform.position = m.pos + m.right * 9f;
		EngineHost.Step();
		Assert.Equal(Vector3.zero, kart.correction);
	}
}
