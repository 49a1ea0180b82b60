// UnityEngine stand-in: the rotation arithmetic the Transform tree and Camera need (quaternion products, Euler angles), on plain floats.
using System;

namespace UnityEngine
{
	internal static class EngineMath
	{
		internal static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			float x = q.x * 2f, y = q.y * 2f, z = q.z * 2f;
			float xx = q.x * x, yy = q.y * y, zz = q.z * z;
			float xy = q.x * y, xz = q.x * z, yz = q.y * z;
			float wx = q.w * x, wy = q.w * y, wz = q.w * z;
			return new Vector3(
				(1f - (yy + zz)) * v.x + (xy - wz) * v.y + (xz + wy) * v.z,
				(xy + wz) * v.x + (1f - (xx + zz)) * v.y + (yz - wx) * v.z,
				(xz - wy) * v.x + (yz + wx) * v.y + (1f - (xx + yy)) * v.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n <= 0f) {
				return Identity;
			}
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Quaternion Identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		static Quaternion Axis(float x, float y, float z, float degrees)
		{
			double half = degrees * Math.PI / 360.0;
			float s = (float)Math.Sin(half);
			return new Quaternion(x * s, y * s, z * s, (float)Math.Cos(half));
		}

		// Unity's order: around z, then x, then y.
		internal static Quaternion Euler(Vector3 degrees)
		{
			return Mul(Axis(0f, 1f, 0f, degrees.y), Mul(Axis(1f, 0f, 0f, degrees.x), Axis(0f, 0f, 1f, degrees.z)));
		}

		internal static Quaternion AngleAxis(float degrees, Vector3 axis)
		{
			float len = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			if (len <= 0f) {
				return Identity;
			}
			return Axis(axis.x / len, axis.y / len, axis.z / len, degrees);
		}

		internal static Vector3 ToEuler(Quaternion q)
		{
			double sinX = 2.0 * (q.w * q.x - q.y * q.z);
			double x, y, z;
			if (Math.Abs(sinX) >= 0.99999) {
				x = Math.PI / 2 * Math.Sign(sinX);
				y = Math.Atan2(2.0 * (q.w * q.y - q.x * q.z), 1.0 - 2.0 * (q.y * q.y + q.z * q.z));
				z = 0;
			} else {
				x = Math.Asin(sinX);
				y = Math.Atan2(2.0 * (q.x * q.z + q.w * q.y), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
				z = Math.Atan2(2.0 * (q.x * q.y + q.w * q.z), 1.0 - 2.0 * (q.x * q.x + q.z * q.z));
			}
			return new Vector3(Wrap(x), Wrap(y), Wrap(z));
		}

		static float Wrap(double radians)
		{
			double d = radians * 180.0 / Math.PI;
			d %= 360.0;
			if (d < 0) {
				d += 360.0;
			}
			return (float)d;
		}

		internal static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		internal static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x != 0f ? a.x / b.x : 0f, b.y != 0f ? a.y / b.y : 0f, b.z != 0f ? a.z / b.z : 0f);
		}

		internal static Vector3 Add(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		internal static Vector3 Sub(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		internal static Vector3 Mul(Vector3 a, float f)
		{
			return new Vector3(a.x * f, a.y * f, a.z * f);
		}

		internal static float Dot(Vector3 a, Vector3 b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		internal static float Length(Vector3 a)
		{
			return (float)Math.Sqrt(Dot(a, a));
		}

		internal static Vector3 Normalize(Vector3 a)
		{
			float len = Length(a);
			return len > 1e-5f ? Mul(a, 1f / len) : new Vector3(0f, 0f, 0f);
		}
	}
}
