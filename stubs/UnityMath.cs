// Stand-in for the Unity engine's math types (Vector3, Vector2, Quaternion, Color, Random, Time):
// the Unity engine cannot run here and is not rebuilt; this holds only what the project calls.
// Rotations hand on to System.Numerics, whose yaw-pitch-roll is Unity's Euler order (Z, X, then Y).
using System;
using N = System.Numerics;

namespace UnityEngine {
	/// <summary>
	/// Equality here is exact, field by field, where Unity's == on Vector3 counts vectors within a
	/// tiny distance as equal.
	/// </summary>
	public record struct Vector3(float x, float y, float z) {
		public static Vector3 zero => new(0, 0, 0);
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 down => new(0, -1, 0);
		public static Vector3 left => new(-1, 0, 0);
		public static Vector3 right => new(1, 0, 0);
		public static Vector3 back => new(0, 0, -1);
		public static Vector3 forward => new(0, 0, 1);
		/// <summary>
		/// Any index but 0 or 1 gives z here, where Unity throws for an index outside 0 to 2.
		/// </summary>
		public float this[int i] => i == 0 ? x : i == 1 ? y : z;
		public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Normalize(Vector3 v) { float m = v.magnitude; return m > 1e-5f ? v * (1 / m) : zero; }
		public void Normalize() { this = Normalize(this); }
		// Turns a toward b by the fraction t of the angle between them, blending their lengths.
		public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
			t = Math.Clamp(t, 0, 1);
			float ma = a.magnitude, mb = b.magnitude;
			if(ma < 1e-5f || mb < 1e-5f) return a + (b - a) * t;
			Vector3 na = a * (1 / ma), nb = b * (1 / mb);
			float d = Math.Clamp(Dot(na, nb), -1, 1), angle = MathF.Acos(d) * t;
			Vector3 side = nb - na * d;
			if(side.magnitude < 1e-5f) side = d > 0 ? zero : Cross(na, Math.Abs(na.y) < 0.9f ? up : right);
			return (na * MathF.Cos(angle) + Normalize(side) * MathF.Sin(angle)) * (ma + (mb - ma) * t);
		}
		internal N.Vector3 Num => new(x, y, z);
		internal static Vector3 From(N.Vector3 v) => new(v.X, v.Y, v.Z);
	}

	public record struct Vector2(float x, float y) {
		public static Vector2 zero => new(0, 0);
	}

	public record struct Quaternion(float x, float y, float z, float w) {
		const float Deg = 180 / MathF.PI;
		public static Quaternion identity => new(0, 0, 0, 1);
		N.Quaternion Num => new(x, y, z, w);
		static Quaternion From(N.Quaternion q) => new(q.X, q.Y, q.Z, q.W);
		public static Quaternion Euler(float x, float y, float z) => From(N.Quaternion.CreateFromYawPitchRoll(y / Deg, x / Deg, z / Deg));
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public static Quaternion Inverse(Quaternion q) => From(N.Quaternion.Inverse(q.Num));
		public static Quaternion operator *(Quaternion a, Quaternion b) => From(a.Num * b.Num);
		public static Vector3 operator *(Quaternion q, Vector3 v) => Vector3.From(N.Vector3.Transform(v.Num, q.Num));
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => From(N.Quaternion.Lerp(a.Num, b.Num, Math.Clamp(t, 0, 1)));
		public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
			Vector3 a = Vector3.Normalize(from), b = Vector3.Normalize(to), axis = Vector3.Cross(a, b);
			float d = Math.Clamp(Vector3.Dot(a, b), -1, 1);
			if(axis.magnitude < 1e-5f) return d > 0 ? identity : Euler(0, 180, 0);
			return From(N.Quaternion.CreateFromAxisAngle(Vector3.Normalize(axis).Num, MathF.Acos(d)));
		}
		// With up kept on the world's up, as Unity's one-argument form does.
		public static Quaternion LookRotation(Vector3 forward) {
			Vector3 f = Vector3.Normalize(forward);
			return f == Vector3.zero ? identity : Euler(MathF.Asin(-f.y) * Deg, MathF.Atan2(f.x, f.z) * Deg, 0);
		}
		public Vector3 eulerAngles {
			get {
				Vector3 f = this * Vector3.forward, r = this * Vector3.right, u = this * Vector3.up;
				return new Vector3(Angle(MathF.Asin(Math.Clamp(-f.y, -1, 1))), Angle(MathF.Atan2(f.x, f.z)), Angle(MathF.Atan2(r.y, u.y)));
			}
			set { this = Euler(value.x, value.y, value.z); }
		}
		static float Angle(float radians) => (radians * Deg + 360) % 360;
	}

	public record struct Color(float r, float g, float b, float a) {
		public static Color red => new(1, 0, 0, 1);
		public static Color green => new(0, 1, 0, 1);
	}

	public static class Random {
		static readonly System.Random random = new System.Random();
		// The upper bound is excluded, as in Unity's integer form.
		public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
	}

	public static class Time {
		/// <summary>
		/// A fixed 0.02 s per frame, where Unity's deltaTime varies from frame to frame.
		/// </summary>
		public static float deltaTime = 0.02f;
		public static float time;
	}
}
