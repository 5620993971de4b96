// Stand-in for the Unity engine: Mathf, Random, AnimationCurve and Keyframe.
using System;

namespace UnityEngine
{
	public struct Mathf
	{
		public const float PI = 3.14159274f;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static int Abs(int v) { return Math.Abs(v); }
		public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
		public static int FloorToInt(float f) { return (int)Math.Floor(f); }
		// Halves go to the even number, as Unity's.
		public static int RoundToInt(float f) { return (int)Math.Round(f); }
		public static float Round(float f) { return (float)Math.Round(f); }
		public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
		public static float Clamp01(float v) { return Clamp(v, 0f, 1f); }
		public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
		public static float MoveTowards(float current, float target, float maxDelta)
		{
			return Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;
		}
		public static float Repeat(float t, float length) { return t - (float)Math.Floor(t / length) * length; }
		public static float Sign(float f) { return f >= 0f ? 1f : -1f; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static int Max(params int[] values) { int r = values.Length > 0 ? values[0] : 0; foreach (int v in values) r = Math.Max(r, v); return r; }
		public static float Min(float a, float b) { return a < b ? a : b; }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static int Min(params int[] values) { int r = values.Length > 0 ? values[0] : 0; foreach (int v in values) r = Math.Min(r, v); return r; }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
		public static float Pow(float f, float p) { return (float)Math.Pow(f, p); }

		// 2D gradient noise on the integer lattice (diagonal gradients from a hash), mapped to [0, 1].
		public static float PerlinNoise(float x, float y)
		{
			int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
			float fx = x - ix, fy = y - iy;
			float u = Fade(fx), v = Fade(fy);
			float a = Lerp(Grad(ix, iy, fx, fy), Grad(ix + 1, iy, fx - 1, fy), u);
			float b = Lerp(Grad(ix, iy + 1, fx, fy - 1), Grad(ix + 1, iy + 1, fx - 1, fy - 1), u);
			return 0.5f + 0.5f * Lerp(a, b, v);
		}
		static float Fade(float t) { return t * t * t * (t * (t * 6f - 15f) + 10f); }
		static float Grad(int ix, int iy, float dx, float dy)
		{
			uint h = (uint)(ix * 374761393 + iy * 668265263);
			h = (h ^ (h >> 13)) * 1274126177u;
			h ^= h >> 16;
			return ((h & 1) == 0 ? dx : -dx) + ((h & 2) == 0 ? dy : -dy);
		}
	}

	// Deterministic xorshift generator; setting seed restarts the sequence.
	public static class Random
	{
		static int s_Seed;
		static uint s_State;
		static Random() { seed = 0; }

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				uint h = (uint)value;
				h = (h ^ (h >> 16)) * 0x7feb352du;
				h = (h ^ (h >> 15)) * 0x846ca68bu;
				h ^= h >> 16;
				s_State = h != 0 ? h : 0x9E3779B9u;
			}
		}

		static uint Next()
		{
			s_State ^= s_State << 13;
			s_State ^= s_State >> 17;
			s_State ^= s_State << 5;
			return s_State;
		}

		// In [0, 1], both ends included.
		public static float value { get { return (Next() & 0xFFFFFF) / 16777215f; } }
		public static float Range(float min, float max) { return min + (max - min) * value; }
		// max excluded; min when max <= min.
		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return (int)(min + (long)(Next() % (ulong)((long)max - min)));
		}
	}

	[Serializable]
	public struct Keyframe
	{
		/// <summary>
		/// The stub gives Keyframe no constructors, so its fields are set one by one, while Unity's
		/// Keyframe can be built from a time and a value, with or without tangents.
		/// </summary>
		public float time, value, inTangent, outTangent;
	}

	// Hermite curve through its keys; clamped to the end values outside them.
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;
		public AnimationCurve() { keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			Keyframe last = keys[keys.Length - 1];
			if (time <= keys[0].time) return keys[0].value;
			if (time >= last.time) return last.value;
			int i = 0;
			while (time >= keys[i + 1].time) i++;
			Keyframe k0 = keys[i], k1 = keys[i + 1];
			float dt = k1.time - k0.time, s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
		}
	}
}
