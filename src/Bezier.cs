/*
 * Evaluates quadratic and cubic Bézier curves in Bernstein form, giving points, first derivatives
 * and an approximate cubic length, all in the same space as the control points passed in.
 */
using UnityEngine;

public static class Bezier {

	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			oneMinusT * oneMinusT * p0 +
			2f * oneMinusT * t * p1 +
			t * t * p2;
	}

	/// <summary>
	/// Unlike the other methods, t is not clamped here, so values outside 0..1 extend the
	/// derivative linearly.
	/// </summary>
	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
		return
			2f * (1f - t) * (p1 - p0) +
			2f * t * (p2 - p1);
	}
	
	
	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			oneMinusT * oneMinusT * oneMinusT * p0 +
			3f * oneMinusT * oneMinusT * t * p1 +
			3f * oneMinusT * t * t * p2 +
			t * t * t * p3;
	}

	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			3f * oneMinusT * oneMinusT * (p1 - p0) +
			6f * oneMinusT * t * (p2 - p1) +
			3f * t * t * (p3 - p2);
	}

	/// <summary>
	/// Sums 100 chords between samples at t = (i - 1) / 100 and i / 100, which spans t from 0 to
	/// 1.
	/// </summary>
	public static float DistanceOfCurve (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
		float distance = 0;
		int samples = 100;
		
		for (int i = 1; i <= samples; i++) {
			Vector3 p = GetPoint(p0, p1, p2, p3, (float)(i - 1) / (float)samples);
			Vector3 n = GetPoint(p0, p1, p2, p3, (float)(i) / (float)samples);
			distance = distance + Vector3.Distance(p, n);
		}

		return distance;
	}
}
