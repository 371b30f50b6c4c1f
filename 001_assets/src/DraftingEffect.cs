using UnityEngine;
using System.Collections.Generic;
 
/// <summary>
/// Drops a trail of timed points behind the object. Other racers query it for a draft bonus that is
/// stronger near younger points.
/// </summary>
public class DraftingEffect : MonoBehaviour
{
    private const int MaxPoints = 16;
	
    private struct DraftPoint
	{
		public Vector3 pos;
		public float dropTime;
		public float Age { get { return Time.time - dropTime; } }
	}
    private List<DraftPoint> points;
    private int numPoints;
    private float masterRadius;
	
    public float PointInterval = 0.08f;
    public float MaxLifetime = 0.8f;
    public float forwardOffset = -1f;
    public float wakeWidth = 4f;
	
    // Use this for initialization
    void Start () 
	{
        points = new List<DraftPoint>(MaxPoints);
        numPoints = 0;
        masterRadius = 0f;
	}
	
	void Update () 
	{
        // A new point is dropped when the trail is empty or the newest point is older than
        // PointInterval. With 0.08 s and a 0.8 s lifetime, about ten points are alive at once.
        // MaxPoints only sets the starting capacity.
        if (numPoints == 0 || points[numPoints - 1].Age > PointInterval)
		{
			DraftPoint point = new DraftPoint();
			point.pos = transform.position + transform.forward * forwardOffset;
			point.dropTime = Time.time;
            points.Add(point);
            numPoints ++;
		}
        if (numPoints > 0)
        {
			// At most one expired point is removed per frame.
			if (points[0].Age > MaxLifetime)
			{
		        // The area-of-effect radius grows to the furthest distance an expiring point
		        // reached and never shrinks.
		        masterRadius = Mathf.Max (masterRadius, Vector3.Distance(points[0].pos, transform.position));
				points.RemoveAt (0);
		        numPoints --;
			}
		}
	}
	
	// View debug shapes
	void OnDrawGizmos()
	{
		if (points == null)
			return;
		foreach (DraftPoint point in points)
		{
			Gizmos.color = new Color(0f, 0.3f, 1f, 1f - (point.Age / MaxLifetime));
			Gizmos.DrawSphere(point.pos, wakeWidth / 2f);
		}
	}
	
	// Get normalised amount of draft bonus you are receiving from being in this wake
	public float GetNormalizedDraftAmount(Vector3 position)
	{
		// Check we have enough points to check
		if (numPoints < 2)
			return 0f;
		
		// Area of effect check
        if (Vector3.Distance(position, transform.position) > masterRadius)
            return 0f;
	
		// Find the two wake points we're closest to (indices a and b)
		int a = -1, b = -1;
		// Starting at 10 ignores points more than 10 units away. Fewer than two nearer points
		// gives no draft.
		float t1 = 10f, t2 = 10f;
		for (int i = 0; i < numPoints; i ++)
		{
			float dist = Vector3.Distance(position, points[i].pos);
			if (dist < t1)
			{
				t2 = t1;
				b = a;
				
				t1 = dist;
				a = i;
			}
			else if (dist < t2)
			{
				t2 = dist;
				b = i;
			}
		}
		if (a == -1 || b == -1)
			return 0f;
		
		// Find the closest point on the line a,b to our argument position
		DraftPoint p1 = points[a];
		DraftPoint p2 = points[b];
		Vector3 resultPos = Math3d.ProjectPointOnLineSegment(p1.pos, p2.pos, position);
		
		// Calculate normalised displacement along the front wall of the wake line
		Vector2 fp1 = new Vector2(p1.pos.x, p1.pos.z);
		Vector2 fp2 = new Vector2(p2.pos.x, p2.pos.z);
		Vector2 fResult = new Vector2(resultPos.x, resultPos.z);
		Vector2 fPosition = new Vector2(position.x, position.z);
		float sideDist = Vector2.Distance (fResult, fPosition);
		float frontLength = Vector2.Distance (fp2, fp1);
		// frontNorm is 0 at point a and 1 at point b. Example: ages 0.2 and 0.28 with lifetime 0.8
		// give 0.75 and 0.65, so halfway returns 0.7.
		float frontNorm = frontLength > 0f ? Vector2.Distance (fp1, fResult) / frontLength : 0f;	// Normalized distance measure 0 -> 1 along the front wall
		
		// Check if we are within the wall of the wake
		if (sideDist > wakeWidth / 2f)
			return 0f;
		
		// Get our draft amount using normalised age of the towpoints on the front wall
		return Mathf.Lerp(1 - p1.Age / MaxLifetime, 1 - p2.Age / MaxLifetime, frontNorm);
	}
}
