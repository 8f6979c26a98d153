// Stand-in for the engine (UnityEngine): logging, the values that the engine owns (play mode,
// screen, time, input, device type), set here by the host side, and AnimationCurve.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild{ get; set; } = true;

		public static void Log( object message )
		{
			Console.WriteLine( message );
		}
	}

	public static class Application
	{
		public static bool isPlaying{ get; set; }
		public static bool isEditor{ get; set; }
	}

	public static class Screen
	{
		public static int width{ get; set; }
		public static int height{ get; set; }
	}

	public static class Time
	{
		public static float deltaTime{ get; set; }
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public TouchPhase phase;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int fingerId;
		public int tapCount;
	}

	public static class Input
	{
		public static Touch[] touches{ get; set; } = new Touch[ 0 ];
		public static Vector3 mousePosition{ get; set; }

		/// <summary>
		/// Whether the left mouse button is held, as GetMouseButton( 0 ) answers it.
		/// </summary>
		public static bool leftMouseButtonHeld{ get; set; }

		public static bool GetMouseButton( int button )
		{
			return button == 0 && leftMouseButtonHeld;
		}
	}

	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}

	public static class SystemInfo
	{
		public static DeviceType deviceType{ get; set; }
	}

	public struct Keyframe
	{
		public float time;
		public float value;

		public Keyframe( float time, float value )
		{
			this.time = time;
			this.value = value;
		}
	}

	/// <summary>
	/// Evaluate interpolates linearly between the keys, which are in time order, and holds the
	/// first and last values outside them; 0 without keys.
	/// </summary>
	public class AnimationCurve
	{
		private Keyframe[] mKeys;

		public AnimationCurve( params Keyframe[] keys )
		{
			mKeys = keys;
		}

		public float Evaluate( float time )
		{
			if( mKeys.Length == 0 ){
				return 0.0f;
			}
			if( time <= mKeys[ 0 ].time ){
				return mKeys[ 0 ].value;
			}
			for( int i = 1; i < mKeys.Length; i++ ){
				if( time <= mKeys[ i ].time ){
					float t = ( time - mKeys[ i - 1 ].time ) / ( mKeys[ i ].time - mKeys[ i - 1 ].time );
					return Mathf.Lerp( mKeys[ i - 1 ].value, mKeys[ i ].value, t );
				}
			}
			return mKeys[ mKeys.Length - 1 ].value;
		}
	}
}
