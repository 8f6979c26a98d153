// Does the engine's part for FastControls: loads a scene, enters play mode, then runs one frame of
// Update and LateUpdate for each line of standard input ("X Y": left mouse button held there, in
// screen pixels from the bottom left; "-": button up), and prints what the last frame drew.
using System;
using System.Globalization;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Formats with the invariant culture, so coordinates always print with a point as the decimal
	/// separator, whatever the machine's locale.
	/// </summary>
	static string Format( Vector2 v )
	{
		return string.Format( CultureInfo.InvariantCulture, "({0}, {1})", v.x, v.y );
	}

	static void Main()
	{
		// Scene load, before play mode
		Application.isPlaying = false;
		// Device type and screen size are set before any component is created; the 1920 by 1080
		// screen is the pixel space in which the input lines give their coordinates.
		SystemInfo.deviceType = DeviceType.Desktop;
		Screen.width = 1920;
		Screen.height = 1080;

		// Names and sizes go pairwise: each placeholder texture gets the size at its index and its
		// atlas item the name at that index, and the source names set on the stick and the button
		// below must match these names.
		string[] spriteNames = { "StickBackground", "Stick", "ButtonBackground", "ButtonIcon" };
		int[] spriteSizes = { 256, 64, 256, 64 };
		Texture2D[] placeholders = new Texture2D[ spriteNames.Length ];
		for( int i = 0; i < placeholders.Length; i++ ){
			placeholders[ i ] = new Texture2D( spriteSizes[ i ], spriteSizes[ i ] );
		}
		FastControlsAtlasBase atlas = new GameObject().AddComponent<FastControlsAtlasBase>();
		atlas.UpdateAtlas( placeholders, spriteNames );

		// The stick keeps its default origin, while the button is moved to the bottom right
		// corner.
		FastControls.ThumbStick stick = new FastControls.ThumbStick();
		stick.name = "Stick";
		stick.backgroundAtlasSourceName = "StickBackground";
		stick.thumbStickAtlasSourceName = "Stick";

		FastControls.Button button = new FastControls.Button();
		button.name = "Button";
		button.origin = FastControls.Corner.BottomRight;
		button.backgroundAtlasSourceName = "ButtonBackground";
		button.iconAtlasSourceName = "ButtonIcon";

		GameObject controlsObject = new GameObject();
		FastControls controls = controlsObject.AddComponent<FastControls>();
		controls.mThumbSticks = new FastControls.ThumbStick[]{ stick };
		controls.mButtons = new FastControls.Button[]{ button };
		// No atlas options are given; the one atlas is assigned two lines below.
		controls.mAtlasOptions = new FastControls.AtlasOption[ 0 ];
		controls.shader = new Shader();
		controls.atlas = atlas;

		// Play mode
		Application.isPlaying = true;
		// Sent in the engine's order, Awake, OnEnable, then Start, and only after isPlaying is
		// true; SendMessage in this stub reaches private methods too.
		controlsObject.SendMessage( "Awake" );
		controlsObject.SendMessage( "OnEnable" );
		controlsObject.SendMessage( "Start" );

		stick.OnStickDown += e => Console.WriteLine( "stick down at " + Format( e.touchPosition ) );
		stick.OnValuesChanged += e => Console.WriteLine( "stick direction " + Format( e.eventSender.direction ) + " magnitude " + e.eventSender.magnitude.ToString( CultureInfo.InvariantCulture ) );
		stick.OnStickUp += e => Console.WriteLine( "stick up at " + Format( e.touchPosition ) );
		button.OnButtonDown += e => Console.WriteLine( "button down at " + Format( e.touchPosition ) );
		button.OnButtonUpInside += e => Console.WriteLine( "button up inside at " + Format( e.touchPosition ) );
		button.OnButtonUpOutside += e => Console.WriteLine( "button up outside at " + Format( e.touchPosition ) );
		// These static events report touches that land on no control; in the tests a press on the
		// button raises only the button's events.
		FastControls.OnTouchDown += e => Console.WriteLine( "touch " + e.touchId + " down at " + Format( e.touchPosition ) );
		FastControls.OnTouchUp += e => Console.WriteLine( "touch " + e.touchId + " up at " + Format( e.touchPosition ) );

		// One frame a line
		string line;
		while( ( line = Console.ReadLine() ) != null ){
			// RemoveEmptyEntries lets repeated spaces pass. Any line that doesn't split into
			// exactly two parts, such as "-" or an empty line, releases the button. Two parts that
			// aren't numbers make float.Parse throw, which ends the program.
			string[] xy = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
			Input.leftMouseButtonHeld = ( xy.Length == 2 );
			if( Input.leftMouseButtonHeld ){
				// On release the position is left as it was, so the last held point stays in
				// Input.mousePosition.
				Input.mousePosition = new Vector3( float.Parse( xy[ 0 ], CultureInfo.InvariantCulture ), float.Parse( xy[ 1 ], CultureInfo.InvariantCulture ), 0 );
			}
			// Each line counts as one frame of 1/60 second, however much time passes between
			// lines.
			Time.deltaTime = 1.0f / 60.0f;
			controlsObject.SendMessage( "Update" );
			controlsObject.SendMessage( "LateUpdate" );
		}

		// What the last Graphics.DrawMesh drew
		string[] sprites = { "stick background", "stick", "button background", "button icon" };
		Vector3[] vertices = Graphics.lastMesh.vertices;
		int[] triangles = Graphics.lastMesh.triangles;
		// The mesh holds four vertices and six triangle indices per sprite, in this order, and
		// vertices 0 and 3 of a sprite are taken as opposite corners. A hidden sprite is
		// recognized by its first two triangle indices being equal, which leaves its triangle
		// empty.
		for( int i = 0; i < sprites.Length; i++ ){
			Vector3 corner = vertices[ i * 4 ];
			Vector3 opposite = vertices[ i * 4 + 3 ];
			bool shown = triangles[ i * 6 ] != triangles[ i * 6 + 1 ];
			Console.WriteLine( string.Format( CultureInfo.InvariantCulture, "{0}: ({1}, {2}) to ({3}, {4}), {5}", sprites[ i ], corner.x, corner.y, opposite.x, opposite.y, shown ? "shown" : "hidden" ) );
		}
	}
}
