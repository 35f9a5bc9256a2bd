// Curvy spline replacement: the Curvy package is not served, so this is a small spline written from
// its callers in src/. The control points are the spline's child transforms, joined into a closed
// Catmull-Rom loop; TF runs 0..1 over the whole loop, and distances go by an arc-length table.
using System;
using System.Linq;
using UnityEngine;
using N = System.Numerics;

public enum CurvyClamping { Loop }

public class CurvySpline : MonoBehaviour {
	const int SamplesPerSegment = 64;
	Vector3[] points;
	// Arc length from TF 0 to each of the evenly spaced TF samples.
	float[] lengths;

	public bool IsInitialized { get; private set; }
	float Length => lengths[lengths.Length - 1];

	void Start() {
		points = transform.Cast<Transform>().Select(t => t.position).ToArray();
		lengths = new float[points.Length * SamplesPerSegment + 1];
		int last = lengths.Length - 1;
		for (int i = 1; i <= last; i++)
			lengths[i] = lengths[i - 1] + Vector3.Distance(Interpolate((i - 1f) / last), Interpolate((float)i / last));
		IsInitialized = true;
	}

	public Vector3 Interpolate(float tf) {
		float f = Wrap(tf, 1) * points.Length;
		int i = (int)f;
		float t = f - i;
		N.Vector3 p0 = Point(i - 1), p1 = Point(i), p2 = Point(i + 1), p3 = Point(i + 2);
		return 0.5f * (2 * p1 + (p2 - p0) * t + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t * t + (3 * p1 - p0 - 3 * p2 + p3) * t * t * t);
	}

	public float DistanceToTF(float distance) {
		float d = Wrap(distance, Length);
		int i = Array.BinarySearch(lengths, d);
		i = Math.Min(i < 0 ? ~i - 1 : i, lengths.Length - 2);
		return (i + (d - lengths[i]) / (lengths[i + 1] - lengths[i])) / (lengths.Length - 1);
	}

	public Vector3 InterpolateByDistance(float distance) => Interpolate(DistanceToTF(distance));

	/// <summary>Looks along the tangent, with world up.</summary>
	public Quaternion GetOrientationFast(float tf) {
		N.Vector3 forward = N.Vector3.Normalize((N.Vector3)Interpolate(tf + 1e-4f) - (N.Vector3)Interpolate(tf - 1e-4f));
		N.Vector3 right = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, forward));
		N.Vector3 up = N.Vector3.Cross(forward, right);
		return N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(
			right.X, right.Y, right.Z, 0, up.X, up.Y, up.Z, 0, forward.X, forward.Y, forward.Z, 0, 0, 0, 0, 1));
	}

	/// <summary>Moves distance world units in direction dir; Loop, the one clamping, wraps past either end.</summary>
	public Vector3 MoveBy(ref float tf, ref int dir, float distance, CurvyClamping clamping, float stepSize) {
		tf = DistanceToTF(TFToDistance(tf) + dir * distance);
		return Interpolate(tf);
	}

	float TFToDistance(float tf) {
		float f = Wrap(tf, 1) * (lengths.Length - 1);
		int i = Math.Min((int)f, lengths.Length - 2);
		return lengths[i] + (f - i) * (lengths[i + 1] - lengths[i]);
	}

	N.Vector3 Point(int i) => points[(i % points.Length + points.Length) % points.Length];

	static float Wrap(float value, float range) {
		value %= range;
		return value < 0 ? value + range : value;
	}
}
