/*
 * Builds a flat ribbon mesh along a Catmull-Rom spline through the points array. Rebuild splits
 * each span between neighbouring points into pieces of nearly equal length, at most about
 * segmentLength long, and then offsets each sample sideways by height in the XY plane. The
 * Segmented type builds separate quads, and the other type builds one strip that shares vertices.
 * needsRefresh compares the inspector values with the last ones it saw. The refresh flag is
 * cleared only through SetRefresh.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpaceLine : MonoBehaviour {
    /// <summary>
    /// Sample points rebuilt from scratch on every Rebuild call.
    /// </summary>
    private List<Vector3> 	theSplinePoints = new List<Vector3>();
	private bool 			theRefreshFlag = true;

	private float   		thePreviousStepSize;
	private float   		thePreviousSegmentLength;
	private int 			thePreviousPointCount;
	private float 			thePreviousHeight;

	public bool hasMesh
	{
		get { return GetComponent<MeshFilter>().sharedMesh != null; } 
	}

	/// <summary>
	/// This getter has side effects because it stores the current values. A change is detected
	/// once, but the flag stays true until SetRefresh(false) is called.
	/// </summary>
	public bool needsRefresh { get 
	{
		if (!Mathf.Approximately(stepSize, thePreviousStepSize))
		{
			theRefreshFlag = true;
			thePreviousStepSize = stepSize;
		}

		if (!Mathf.Approximately(segmentLength, thePreviousSegmentLength))
		{
			theRefreshFlag = true;
			thePreviousSegmentLength = segmentLength;
		}

		if (points.Length != thePreviousPointCount)
		{
			theRefreshFlag = true;
			thePreviousPointCount = points.Length;
		}

		if (!Mathf.Approximately(height, thePreviousHeight))
		{
			theRefreshFlag = true;
			thePreviousHeight = height;
		}

		return theRefreshFlag; 
	} }

	public SpaceLineType 	type;
	[Range(0.01f, 1.0f)]
	public float 			stepSize = 0.01f;
	[Range(0.1f, 50)]
	public float 			segmentLength = 6;
	[Range(0.1f, 10)]
	public float 			height = 1;

	public Vector3[] 		points; 

	/// <summary>
	/// Each call rebuilds the whole mesh at once, and the index is not range-checked.
	/// </summary>
	public void SetPointY(int index, float y)
	{
		points[index].y = y;
		Rebuild();
	}

	public void SetRefresh(bool flag)
	{
		theRefreshFlag = flag;
	}

	public void Rebuild () 
	{
		theSplinePoints.Clear();

		var component = GetComponent<MeshFilter>();
		Mesh mesh = null;

		// With fewer than two points the filter is given a null mesh, which clears it.
		if (points.Length > 1)
		{
			int last = points.Length - 1;
			for (int i = 0; i < points.Length - 1; ++i) 
			{
				// End points are repeated as their own neighbours. With 3 points, span 0 uses
				// points 0,0,1,2 and span 1 uses 0,1,2,2.
				int prevIndex = (i == 0) ? i : i - 1;
				int startIndex = i;
				int endIndex = (i == last) ? i : i + 1;
				int nextIndex = (endIndex == last) ? endIndex : endIndex + 1;

				float length = CalcLength(points[prevIndex], points[startIndex], points[endIndex], points[nextIndex]);
				// The span is divided evenly. A length of 10 with segmentLength 6 gives 2 pieces
				// of 5.
				int segmentAmount = (int)Mathf.Ceil(length / segmentLength);
				float targetSegmentLength = length / segmentAmount;

				// At t=0 the curve equals the span's start point, so each span adds its own start
				// point first.
				Vector3 currentPoint = CatmullRom(points[prevIndex], points[startIndex], points[endIndex], points[nextIndex], 0, 1);
				theSplinePoints.Add(currentPoint);

				float actualSegmentLength = 0;
				float p = stepSize;
				// Walks the span in stepSize steps, the last one ending at 1, and adds a point each time the accumulated
				// length reaches the target; the remainder carries over to keep the spacing even.
				while (p <= 1) 
				{
					Vector3 newPoint = CatmullRom(points[prevIndex], points[startIndex], points[endIndex], points[nextIndex], p, 1);
					actualSegmentLength += (newPoint - currentPoint).magnitude;
					// Reaching p=1 always adds the span's end point, whatever length has built up.
					if (Mathf.Approximately(p, 1) || actualSegmentLength >= targetSegmentLength)
					{
						theSplinePoints.Add(newPoint);
						actualSegmentLength -= targetSegmentLength;
					}

					currentPoint = newPoint;
					p = NextStep(p);
				}

				// If the end point lies less than half a piece from the point before it, that
				// earlier point is dropped. With a target of 5 and a last gap of 2, the point
				// before the end is removed, so no sliver is left.
				if (theSplinePoints.Count > 1)
				{
					actualSegmentLength = (theSplinePoints[theSplinePoints.Count-1] - theSplinePoints[theSplinePoints.Count-2]).magnitude;
					if (actualSegmentLength < targetSegmentLength/2)
					{
						theSplinePoints.RemoveAt(theSplinePoints.Count - 2);
					}
				}
			}
			mesh = new Mesh();

			var vertices = new List<Vector3>();
			var triangleIndexes = new List<int>();
			var uvs = new List<Vector2>();

			// U runs 0 to 1 along each quad, and V runs 1 to 0 across the ribbon.
			Vector2 	uv00 = new Vector2(0, 1);
			Vector2 	uv01 = new Vector2(0, 0);
			Vector2 	uv10 = new Vector2(1, 1);
			Vector2 	uv11 = new Vector2(1, 0);

			if (type == SpaceLineType.Segmented)
			{
				for (int i = 0; i < theSplinePoints.Count-1; ++i)
				{
					var direction = (theSplinePoints[i+1] - theSplinePoints[i]).normalized;
		
					// Crossing with forward and with back gives opposite sideways offsets in the
					// XY plane, perpendicular to the direction. This makes the ribbon 2·height
					// wide.
					var point1 = theSplinePoints[i] + Vector3.Cross(direction, Vector3.forward).normalized * height;
					var point2 = theSplinePoints[i] + Vector3.Cross(direction, Vector3.back).normalized * height;
					var point3 = theSplinePoints[i+1] + Vector3.Cross(direction, Vector3.forward).normalized * height;
					var point4 = theSplinePoints[i+1] + Vector3.Cross(direction, Vector3.back).normalized * height;
					vertices.Add(point1);
					vertices.Add(point2);
					vertices.Add(point3);
					vertices.Add(point4);

					uvs.Add(uv00);
					uvs.Add(uv01);
					uvs.Add(uv10);
					uvs.Add(uv11);

					// Two triangles cover the quad built from the four vertices just added.
					triangleIndexes.Add(vertices.Count - 4);
					triangleIndexes.Add(vertices.Count - 3);
					triangleIndexes.Add(vertices.Count - 2);

					triangleIndexes.Add(vertices.Count-2);
					triangleIndexes.Add(vertices.Count-3);
					triangleIndexes.Add(vertices.Count-1);
				}
			}
			else
			{
				// The first edge pair uses the first segment's direction. At least two samples
				// exist here because each span adds its start and end points.
				var previousDirection = (theSplinePoints[1] - theSplinePoints[0]).normalized;
				var potentialPoint1 = theSplinePoints[0] + Vector3.Cross(previousDirection, Vector3.forward).normalized * height;
				var potentialPoint2 = theSplinePoints[0] + Vector3.Cross(previousDirection, Vector3.back).normalized * height;
				vertices.Add(potentialPoint1);
				vertices.Add(potentialPoint2);

				for (int i = 0; i < theSplinePoints.Count-1; ++i)
				{
					// An inner sample uses the chord from the sample before it to the sample after
					// it. The last sample reuses the previous direction. The direction is stored
					// as a Vector2, so z is dropped before the cross products.
					Vector2 direction = (i < theSplinePoints.Count-2) ? (theSplinePoints[i+2] - theSplinePoints[i]).normalized : previousDirection;
		
					var point3 = theSplinePoints[i+1] + Vector3.Cross(direction, Vector3.forward).normalized * height;
					var point4 = theSplinePoints[i+1] + Vector3.Cross(direction, Vector3.back).normalized * height;
					vertices.Add(point3);
					vertices.Add(point4);

					// Each quad reuses the previous pair of edge vertices, so neighbouring quads
					// share an edge.
					triangleIndexes.Add(vertices.Count - 4);
					triangleIndexes.Add(vertices.Count - 3);
					triangleIndexes.Add(vertices.Count - 2);

					triangleIndexes.Add(vertices.Count-2);
					triangleIndexes.Add(vertices.Count-3);
					triangleIndexes.Add(vertices.Count-1);

					previousDirection = direction;
				}
			}

			mesh.SetVertices(vertices);
			mesh.SetTriangles(triangleIndexes, 0);
			mesh.SetUVs(0, uvs);
		}

		// The old mesh is destroyed before it is replaced, so a rebuild does not leave it behind.
		if (hasMesh)
			Destroy(component.sharedMesh);
		component.mesh = mesh;
	}

	private float CalcLength(Vector3 previous, Vector3 start, Vector3 end, Vector3 next)
	{
        float distance = 0;

        // The length is estimated by summing chords between samples taken stepSize apart, with the
        // same sampling that Rebuild uses.
        Vector3 previousPoint = CatmullRom(previous, start, end, next, 0, 1);

        float p = 0;
        while (p <= 1) 
		{
            Vector3 newPoint = CatmullRom(previous, start, end, next, p, 1);
            distance += (newPoint - previousPoint).magnitude;

            previousPoint = newPoint;
            p = NextStep(p);
        }

        return distance;
	}

	// The next sample along a span: stepSize further, the last one ending at exactly 1; past 1 the walk ends.
	private float NextStep(float p)
	{
		// With stepSize 0.3 the samples are 0.3, 0.6, 0.9 and 1.0, and the next value, 1.3, ends
		// the loop.
		return (p < 1 && !Mathf.Approximately(p, 1)) ? Mathf.Min(p + stepSize, 1) : p + stepSize;
	}

	private Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float t, float duration)
	{
        // Catmull-Rom basis with tension 0.5. At t=0 the weights give only start, and at t=1 only
        // end, so neighbouring spans join.
        float t01 = t / duration;
        float t02 = t01 * t01;
        float t03 = t02 * t01;
        return previous * (-0.5f * t03 + 1.0f * t02 - 0.5f * t01 + 0.0f) +
					start * (1.5f * t03 + -2.5f * t02 + 0.0f * t01 + 1.0f) +
					end * (-1.5f * t03 + 2.0f * t02 + 0.5f * t01 + 0.0f) +
					next * (0.5f * t03 - 0.5f * t02 + 0.0f * t01 + 0.0f);
	}
}
