// Stand-in for Unity's engine (UnityEngine): the value types and attributes the game's scripts use.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color black {
			get { return new Color(0, 0, 0, 1); }
		}
	}

	public struct Color32 {
		public byte r, g, b, a;

		public static implicit operator Color32(Color c) {
			return new Color32 { r = channel(c.r), g = channel(c.g), b = channel(c.b), a = channel(c.a) };
		}

		private static byte channel(float value) {
			return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255);
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public override string ToString() {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	/// <summary>
	/// Only the entries of a 2D affine transform: scale and skew (m00 m01 m10 m11), translation (m03 m13).
	/// </summary>
	public struct Matrix4x4 {
		public float m00, m01, m03, m10, m11, m13;

		public static Matrix4x4 identity {
			get { return new Matrix4x4 { m00 = 1, m11 = 1 }; }
		}
	}

	public enum TextureFormat {
		ARGB32 = 5
	}

	/// <summary>
	/// Empty in this stub; Unity's Event holds the current GUI input event.
	/// </summary>
	public class Event {
	}

	public class UnityException : Exception {
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class SerializeField : Attribute {
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute {
		/// <summary>
		/// The bounds are dropped in this stub, whereas Unity's RangeAttribute keeps them in its
		/// public min and max fields.
		/// </summary>
		public RangeAttribute(float min, float max) {
		}
	}
}
