// Test fixture: the scene as the engine would load it and examples/ builds it (a stick at the
// bottom left, a button at the bottom right, their atlas), then play mode and frames.
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

namespace FastControlsTests
{
	/// <summary>
	/// Each test builds one of these in a using block. The constructor resets the static
	/// Application, SystemInfo, Screen, Time, Input, Camera and Graphics values that the library
	/// reads, and Dispose releases input and tears the controls down. Because these values are
	/// shared by the whole process, test parallelization is switched off for the assembly.
	/// </summary>
	class Scene : IDisposable
	{
		// Sprite indices in the mesh: sticks first, then buttons, two sprites each
		internal const int StickBackground = 0, Stick = 1, ButtonBackground = 2, ButtonIcon = 3;

		internal FastControlsAtlasBase atlas;
		internal FastControls.ThumbStick stick;
		internal FastControls.Button button;
		internal FastControls controls;
		internal GameObject gameObject;

		internal Scene( FastControls controls = null )
		{
			Application.isPlaying = false;
			Application.isEditor = false;
			SystemInfo.deviceType = DeviceType.Desktop;
			Screen.width = 1920;
			Screen.height = 1080;
			Time.deltaTime = 1.0f / 60.0f;
			Input.touches = new Touch[ 0 ];
			Input.leftMouseButtonHeld = false;
			Camera.main = null;
			Graphics.lastMesh = null;

			// The atlas names are in a different order from the sprite indices, so lookup by name
			// is what sets the indices: ButtonIcon gets 0, StickBackground 1, ButtonBackground 2
			// and Stick 3.
			atlas = MakeAtlas( "ButtonIcon", "StickBackground", "ButtonBackground", "Stick" );
			stick = new FastControls.ThumbStick{ name = "Stick", backgroundAtlasSourceName = "StickBackground", thumbStickAtlasSourceName = "Stick" };
			button = new FastControls.Button{ name = "Button", origin = FastControls.Corner.BottomRight, backgroundAtlasSourceName = "ButtonBackground", iconAtlasSourceName = "ButtonIcon" };

			// A subclass instance such as HookedControls can be passed in and is configured the
			// same way; otherwise a plain FastControls is created on a new GameObject.
			this.controls = controls ?? new GameObject().AddComponent<FastControls>();
			this.controls.mThumbSticks = new FastControls.ThumbStick[]{ stick };
			this.controls.mButtons = new FastControls.Button[]{ button };
			this.controls.mAtlasOptions = new FastControls.AtlasOption[ 0 ];
			this.controls.shader = new Shader();
			this.controls.atlas = atlas;
			gameObject = this.controls.gameObject;
		}

		internal static FastControlsAtlasBase MakeAtlas( params string[] names )
		{
			Texture2D[] textures = new Texture2D[ names.Length ];
			for( int i = 0; i < names.Length; i++ ){
				textures[ i ] = new Texture2D( 64, 64 );
			}
			FastControlsAtlasBase result = new GameObject().AddComponent<FastControlsAtlasBase>();
			result.UpdateAtlas( textures, names );
			return result;
		}

		/// <summary>
		/// isPlaying is set before the lifecycle messages so that they run as they would in play
		/// mode.
		/// </summary>
		internal void Play()
		{
			Application.isPlaying = true;
			Send( "Awake", "OnEnable", "Start" );
		}

		internal void Send( params string[] messages )
		{
			foreach( string message in messages ){
				gameObject.SendMessage( message );
			}
		}

		/// <summary>
		/// One frame is Update followed by LateUpdate, and the input set by Mouse or MouseUp is
		/// read during it.
		/// </summary>
		internal void Frame( int count = 1 )
		{
			for( int i = 0; i < count; i++ ){
				Send( "Update", "LateUpdate" );
			}
		}

		internal void Mouse( float x, float y )
		{
			Input.leftMouseButtonHeld = true;
			Input.mousePosition = new Vector3( x, y, 0 );
			Frame();
		}

		internal void MouseUp()
		{
			Input.leftMouseButtonHeld = false;
			Frame();
		}

		/// <summary>
		/// Reads the centre from the controls' mesh object, so it works even in a test that has
		/// drawn no frame since the last change.
		/// </summary>
		internal Vector2 Center( int sprite )
		{
			Vector2 center;
			controls.mFastControlsMesh.GetSpriteCenter( sprite, out center );
			return center;
		}

		// The sprite's rect in the last mesh drawn
		internal static Rect Drawn( int sprite )
		{
			// Each sprite has four vertices, and the first and fourth are taken as opposite
			// corners; for example, a 256-pixel sprite at 64 yields x 64 and width 256.
			Vector3[] vertices = Graphics.lastMesh.vertices;
			Vector3 first = vertices[ sprite * 4 ], last = vertices[ sprite * 4 + 3 ];
			return new Rect( first.x, first.y, last.x - first.x, last.y - first.y );
		}

		internal static bool Shown( int sprite )
		{
			// Each sprite has six triangle indices. A sprite counts as shown when its first two
			// indices differ, because equal indices make a degenerate triangle.
			int[] triangles = Graphics.lastMesh.triangles;
			return triangles[ sprite * 6 ] != triangles[ sprite * 6 + 1 ];
		}

		/// <summary>
		/// Captures whatever the action writes to the console. The finally block restores the
		/// previous writer even if the action throws.
		/// </summary>
		internal static string Log( Action action )
		{
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut( log );
			try{
				action();
			} finally{
				Console.SetOut( console );
			}
			return log.ToString();
		}

		/// <summary>
		/// Clears touches and releases the mouse over two frames, then sends OnDisable and
		/// OnDestroy. The static event handlers are removed so that later tests start without this
		/// test's subscribers.
		/// </summary>
		public void Dispose()
		{
			SystemInfo.deviceType = DeviceType.Desktop;
			Input.touches = new Touch[ 0 ];
			MouseUp();
			MouseUp();
			Send( "OnDisable", "OnDestroy" );
			FastControls.RemoveAllEventHandlers();
			Application.isPlaying = false;
		}
	}
}
