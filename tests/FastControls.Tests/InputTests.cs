/*
 * Tests where FastControls reads input and how each touch is routed. The source is the mouse or
 * the touch list, by device type and editor setting. Touches that hit no control become free
 * touches, hidden controls take none, and one instance reads input for all instances. Record logs
 * the button, stick and static touch events into one list.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	public class InputTests
	{
		static List<string> Record( Scene scene )
		{
			List<string> events = new List<string>();
			scene.button.OnButtonDown += e => events.Add( "down " + e.touchId );
			scene.button.OnButtonUpInside += e => events.Add( "up inside" );
			scene.button.OnButtonUpOutside += e => events.Add( "up outside" );
			scene.stick.OnStickDown += e => events.Add( "stick down " + e.touchId );
			FastControls.OnTouchDown += e => events.Add( "touch down " + e.touchId + " " + e.touchPosition.x );
			FastControls.OnTouchDragged += e => events.Add( "touch dragged " + e.touchDeltaPosition.x + " " + e.touchDeltaPosition.y );
			FastControls.OnTouchUp += e => events.Add( "touch up " + e.touchId );
			return events;
		}

		static Touch At( TouchPhase phase, int fingerId, float x, float y )
		{
			return new Touch{ phase = phase, fingerId = fingerId, position = new Vector2( x, y ), tapCount = 1 };
		}

		[Fact]
		public void TouchesOffTheControlsAreFreeTouches()
		{
			using Scene scene = new Scene();
			scene.Play();
			List<string> events = Record( scene );

			scene.Mouse( 960, 700 );
			scene.Mouse( 970, 710 );
			scene.MouseUp();
			// The mouse is touch 99, and the drag from 960, 700 to 970, 710 reports a delta of 10
			// by 10.
			Assert.Equal( new[]{ "touch down 99 960", "touch dragged 10 10", "touch up 99" }, events );
		}

		[Fact]
		public void HandheldReadsTouchesAndAnEmptyListEndsWhatIsDown()
		{
			using Scene scene = new Scene();
			scene.Play();
			List<string> events = Record( scene );
			SystemInfo.deviceType = DeviceType.Handheld;
			Input.leftMouseButtonHeld = true;
			// The mouse held over the stick raises nothing, because on a handheld only
			// Input.touches is read.
			Input.mousePosition = new Vector3( 192, 192, 0 );

			Input.touches = new[]{ At( TouchPhase.Began, 3, 1728, 192 ) };
			scene.Frame();
			// Finger 4 begins on the already pressed button, so it becomes a free touch while
			// finger 3 keeps the button.
			Input.touches = new[]{ At( TouchPhase.Stationary, 3, 1728, 192 ), At( TouchPhase.Began, 4, 1728, 192 ) };
			scene.Frame();
			// The empty list ends both touches, and the button reports up outside, although finger
			// 3 was last inside it.
			Input.touches = new Touch[ 0 ];
			scene.Frame();
			Assert.Equal( new[]{ "down 3", "touch down 4 1728", "up outside", "touch up 4" }, events );
		}

		[Fact]
		public void EditorReadsTouchesOnlyWithUnityRemote()
		{
			using Scene scene = new Scene();
			scene.Play();
			List<string> events = Record( scene );
			Application.isEditor = true;
			// In the editor with UnityRemote, finger 5 on the stick counts and the mouse on the
			// button is ignored; after switching to Mouse, only the mouse presses the button.
			scene.controls.editorInputType = FastControls.EditorInputType.UnityRemote;
			Input.touches = new[]{ At( TouchPhase.Began, 5, 192, 192 ) };
			scene.Mouse( 1728, 192 );

			scene.controls.editorInputType = FastControls.EditorInputType.Mouse;
			Input.touches = new Touch[ 0 ];
			scene.MouseUp();
			scene.Mouse( 1728, 192 );
			Assert.Equal( new[]{ "stick down 5", "down 99" }, events );
		}

		[Fact]
		public void HiddenControlsFadeAndTakeNoTouch()
		{
			using Scene scene = new Scene();
			scene.Play();
			List<string> events = Record( scene );

			scene.controls.hidden = true;
			scene.Frame();
			// One frame after hiding, the fade has begun but not ended; 30 more frames bring alpha
			// to 0, and then nothing is drawn.
			Assert.InRange( scene.controls.alpha, 0.01f, 0.99f );
			scene.Mouse( 1728, 192 );
			scene.MouseUp();
			scene.Frame( 30 );
			Assert.Equal( 0, scene.controls.alpha );
			Graphics.lastMesh = null;
			scene.Frame();
			Assert.Null( Graphics.lastMesh );

			scene.controls.hidden = false;
			scene.Frame( 31 );
			Assert.Equal( 1, scene.controls.alpha );

			scene.button.hideTransitionType = FastControls.HideTransitionType.Instant;
			scene.button.hidden = true;
			scene.Frame( 2 );
			// With Instant, two frames hide both button sprites, and a tap there becomes a free
			// touch, as during the fade.
			Assert.False( Scene.Shown( Scene.ButtonBackground ) || Scene.Shown( Scene.ButtonIcon ) );
			scene.Mouse( 1728, 192 );
			Assert.Equal( new[]{ "touch down 99 1728", "touch up 99", "touch down 99 1728" }, events );
		}

		[Fact]
		public void OnlyTheLastEnabledInstanceReadsInputForAllInstances()
		{
			using Scene first = new Scene();
			using Scene second = new Scene();
			second.button.origin = FastControls.Corner.TopRight;
			first.Play();
			second.Play();
			List<string> events = Record( first );

			// The second scene played last, so the first instance reads no input, and the second's
			// frame handles the first's button.
			first.Mouse( 1728, 192 );
			Assert.Empty( events );
			second.Frame();
			Assert.Equal( new[]{ "down 99" }, events );
			second.MouseUp();

			second.Send( "OnDisable" );
			first.Mouse( 1728, 192 );
			first.MouseUp();
			// Enabled again, the second instance takes input back; destroying it hands input to
			// the first.
			second.Send( "OnEnable", "OnDestroy" );
			first.Mouse( 1728, 192 );
			Assert.Equal( new[]{ "down 99", "up inside", "down 99", "up inside", "down 99" }, events );
		}
	}
}
