// Stand-in for the engine (UnityEngine): the value types and Mathf that FastControls calls.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Unity's Vector2 defines == and != to treat vectors within a small tolerance as equal; this
	/// stub has no such operators, so comparisons such as the tests' Assert.Equal use the struct's
	/// default field-by-field Equals.
	/// </summary>
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2( float x, float y )
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero
		{
			get{ return new Vector2( 0, 0 ); }
		}

		public static Vector2 one
		{
			get{ return new Vector2( 1, 1 ); }
		}

		public float magnitude
		{
			get{ return (float)Math.Sqrt( x * x + y * y ); }
		}

		public Vector2 normalized
		{
			get{
				float length = magnitude;
				return ( length > 1e-5f ) ? new Vector2( x / length, y / length ) : zero;
			}
		}

		public static Vector2 operator +( Vector2 a, Vector2 b )
		{
			return new Vector2( a.x + b.x, a.y + b.y );
		}

		public static Vector2 operator -( Vector2 a, Vector2 b )
		{
			return new Vector2( a.x - b.x, a.y - b.y );
		}

		public static Vector2 operator *( Vector2 a, float d )
		{
			return new Vector2( a.x * d, a.y * d );
		}

		public static Vector2 Lerp( Vector2 a, Vector2 b, float t )
		{
			t = Mathf.Clamp( t, 0.0f, 1.0f );
			return new Vector2( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t );
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3( float x, float y, float z )
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get{ return new Vector3( 0, 0, 0 ); }
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public static Quaternion identity
		{
			get{ return new Quaternion{ w = 1 }; }
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color( float r, float g, float b, float a )
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white
		{
			get{ return new Color( 1, 1, 1, 1 ); }
		}
	}

	public struct Color32
	{
		public byte r;
		public byte g;
		public byte b;
		public byte a;
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect( float x, float y, float width, float height )
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float xMin
		{
			get{ return x; }
		}

		public float yMin
		{
			get{ return y; }
		}

		public float xMax
		{
			get{ return x + width; }
		}

		public float yMax
		{
			get{ return y + height; }
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds( Vector3 center, Vector3 size )
		{
			this.center = center;
			this.size = size;
		}
	}

	public static class Mathf
	{
		public static int RoundToInt( float f )
		{
			return (int)Math.Round( f );
		}

		public static float Clamp( float value, float min, float max )
		{
			return ( value < min ) ? min : ( value > max ) ? max : value;
		}

		public static int Clamp( int value, int min, int max )
		{
			return ( value < min ) ? min : ( value > max ) ? max : value;
		}

		public static float Abs( float f )
		{
			return Math.Abs( f );
		}

		public static float Min( float a, float b )
		{
			return Math.Min( a, b );
		}

		public static int Min( int a, int b )
		{
			return Math.Min( a, b );
		}

		public static int Max( int a, int b )
		{
			return Math.Max( a, b );
		}

		public static float Lerp( float a, float b, float t )
		{
			return a + ( b - a ) * Clamp( t, 0.0f, 1.0f );
		}

		public static float SmoothStep( float from, float to, float t )
		{
			t = Clamp( t, 0.0f, 1.0f );
			t = -2.0f * t * t * t + 3.0f * t * t;
			return to * t + from * ( 1.0f - t );
		}
	}
}
