/*
 * Drives the thumb stick with mouse presses through Scene.Mouse and Scene.MouseUp, then checks the
 * stick sprite's centre in the mesh and the order of the stick events. With the default layout,
 * the stick background spans 64 to 320 with its centre at 192, and the 64-pixel stick rests at
 * that centre. The tests cover distance limits, unlimited and background drags, orientation lock
 * with a curve, centering after release, touch-area sticks and background visibility. Together
 * they show that the static OnTouchDown is recorded only for presses that no stick takes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	public class ThumbStickTests
	{
		/// <summary>
		/// Subscribes to every stick event and to the static FastControls.OnTouchDown, which
		/// Scene.Dispose clears. A values entry records direction x, direction y and magnitude.
		/// </summary>
		static List<string> Record( FastControls.ThumbStick stick )
		{
			List<string> events = new List<string>();
			stick.OnStickDown += e => events.Add( "down" );
			stick.OnStickDragged += e => events.Add( "dragged" );
			stick.OnValuesChanged += e => events.Add( "values " + e.eventSender.direction.x + " " + e.eventSender.direction.y + " " + e.eventSender.magnitude );
			stick.OnStickUp += e => events.Add( "up" );
			FastControls.OnTouchDown += e => events.Add( "touch down" );
			return events;
		}

		[Fact]
		public void DragMovesTheStickWithinMaxDistanceAndReportsValues()
		{
			using Scene scene = new Scene();
			scene.Play();
			scene.Frame();
			List<string> events = Record( scene.stick );

			// The press at the centre leaves the values at zero, so only the drag to 400 adds a
			// values entry. That drag of 208 pixels is limited to 96, which places the stick at
			// 192 + 96 = 288 with direction (1, 0) and magnitude 1.
			scene.Mouse( 192, 192 );
			scene.Mouse( 400, 192 );
			Assert.Equal( new Vector2( 288, 192 ), scene.Center( Scene.Stick ) );
			Assert.Equal( new[]{ "down", "dragged", "dragged", "values 1 0 1" }, events );
		}

		/// <summary>
		/// Inside gives 128 - 32 = 96 (background radius minus stick radius), Center gives the 128
		/// radius, and Outside with offset 10 gives 128 + 32 + 10 = 170.
		/// </summary>
		[Theory]
		[InlineData( FastControls.ThumbStickMaxDistanceType.Inside, 0, 96 )]
		[InlineData( FastControls.ThumbStickMaxDistanceType.Center, 0, 128 )]
		[InlineData( FastControls.ThumbStickMaxDistanceType.Outside, 10, 170 )]
		public void MaxDistanceFollowsItsTypeAndOffset( FastControls.ThumbStickMaxDistanceType type, int offset, float distance )
		{
			using Scene scene = new Scene();
			scene.stick.stickMaxDistance = type;
			scene.stick.stickMaxDistanceOffset = offset;
			scene.Play();
			scene.Mouse( 192, 192 );
			scene.Mouse( 192, 600 );
			Assert.Equal( new Vector2( 192, 192 + distance ), scene.Center( Scene.Stick ) );
		}

		[Fact]
		public void UnlimitedDragFollowsTheFingerOrDragsTheBackground()
		{
			using Scene scene = new Scene();
			// Without a limit, the stick follows the finger to 400, while the magnitude still
			// stays at 1.
			scene.stick.limitStickDragDistance = false;
			scene.Play();
			scene.Mouse( 192, 192 );
			scene.Mouse( 400, 192 );
			Assert.Equal( new Vector2( 400, 192 ), scene.Center( Scene.Stick ) );
			Assert.Equal( 1, scene.stick.magnitude );
			scene.MouseUp();

			scene.stick.dragBackground = true;
			scene.Mouse( 192, 192 );
			scene.Mouse( 400, 192 );
			// With dragBackground set, the whole stick moves by the 208-pixel drag instead, which
			// adds it to the 64-pixel margin.
			Assert.Equal( 64 + 208, scene.stick.horizontalMargin );
		}

		[Fact]
		public void OrientationLockAndCurveShapeTheValues()
		{
			using Scene scene = new Scene();
			scene.stick.orientationLock = FastControls.OrientationLock.Vertical;
			scene.stick.useCurve = true;
			// The curve maps 0 to 0 and 1 to 0.5, which halves the magnitude.
			scene.stick.curve = new AnimationCurve( new Keyframe( 0, 0 ), new Keyframe( 1, 0.5f ) );
			scene.Play();
			scene.Mouse( 192, 192 );
			scene.Mouse( 250, 250 );
			// The vertical lock drops the 58-pixel x movement and keeps only the y movement, so
			// the direction is (0, 1) and the magnitude is 0.5 × (58 + 0.5) / 96.
			Assert.Equal( new Vector2( 192, 250 ), scene.Center( Scene.Stick ) );
			Assert.Equal( new Vector2( 0, 1 ), scene.stick.direction );
			Assert.Equal( 0.5f * ( 58 + 0.5f ) / 96, scene.stick.magnitude, 0.0001f );
		}

		[Fact]
		public void ReleaseCentersTheStickAtOnce()
		{
			using Scene scene = new Scene();
			scene.Play();
			List<string> events = Record( scene.stick );
			scene.Mouse( 192, 192 );
			scene.Mouse( 400, 192 );
			scene.MouseUp();
			Assert.Equal( new Vector2( 192, 192 ), scene.Center( Scene.Stick ) );
			// On release, "up" is followed by one values entry that resets to zero, and with the
			// default centering the stick is back at 192 in the same frame.
			Assert.Equal( new[]{ "down", "dragged", "dragged", "values 1 0 1", "up", "values 0 0 0" }, events );
		}

		/// <summary>
		/// Drags the stick to 288, releases it and runs the given number of extra frames, then
		/// returns the stick's x.
		/// </summary>
		static float ReleasedStickX( FastControls.ThumbStickCentering centering, float duration, int framesAfterRelease )
		{
			using Scene scene = new Scene();
			scene.stick.centeringType = centering;
			scene.stick.centeringAnimationDuration = duration;
			scene.Play();
			scene.Mouse( 192, 192 );
			scene.Mouse( 400, 192 );
			scene.MouseUp();
			scene.Frame( framesAfterRelease );
			return scene.Center( Scene.Stick ).x;
		}

		[Fact]
		public void CenteringAnimatesOverItsDurationOrNotAtAll()
		{
			float linear = ReleasedStickX( FastControls.ThumbStickCentering.LinearAnimation, 0.25f, 0 );
			float smooth = ReleasedStickX( FastControls.ThumbStickCentering.SmoothStepAnimation, 0.25f, 0 );
			// On the release frame, linear centering is partway between 192 and 288. Smooth step
			// has moved less, so it stays at least one pixel farther out.
			Assert.InRange( linear, 193, 287 );
			Assert.InRange( smooth, linear + 1, 287 );
			// Fifteen frames at 1/60 s equal the 0.25 s duration, so both animations end at the
			// centre. A duration of 0 centres the stick at once, and None leaves it at 288.
			Assert.Equal( 192, ReleasedStickX( FastControls.ThumbStickCentering.LinearAnimation, 0.25f, 15 ) );
			Assert.Equal( 192, ReleasedStickX( FastControls.ThumbStickCentering.SmoothStepAnimation, 0.25f, 15 ) );
			Assert.Equal( 192, ReleasedStickX( FastControls.ThumbStickCentering.LinearAnimation, 0, 0 ) );
			Assert.Equal( 288, ReleasedStickX( FastControls.ThumbStickCentering.None, 0.25f, 15 ) );
		}

		[Fact]
		public void TouchAreaStickAppearsUnderThePressAndHidesOnRelease()
		{
			using Scene scene = new Scene();
			scene.stick.mode = FastControls.ThumbStickMode.TouchArea;
			scene.stick.hidden = true;
			scene.stick.hideTransitionType = FastControls.HideTransitionType.Instant;
			// The hit area covers the left half of the screen, 960×1080 from the bottom left.
			scene.stick.hitAreaHorizontalMargin = 0;
			scene.stick.hitAreaVerticalMargin = 0;
			scene.stick.hitAreaWidth = 960;
			scene.stick.hitAreaHeight = 1080;
			scene.Play();
			scene.Frame();
			Assert.False( Scene.Shown( Scene.Stick ) );
			List<string> events = Record( scene.stick );

			scene.Mouse( 500, 600 );
			scene.Frame();
			// The press at 500, 600 centres the stick there: the background sits at 500 - 128 and
			// 600 - 128, and the stick at 500 - 32 and 600 - 32.
			Assert.Equal( new Rect( 372, 472, 256, 256 ), Scene.Drawn( Scene.StickBackground ) );
			Assert.Equal( new Rect( 468, 568, 64, 64 ), Scene.Drawn( Scene.Stick ) );
			Assert.True( Scene.Shown( Scene.StickBackground ) && Scene.Shown( Scene.Stick ) );

			scene.MouseUp();
			scene.Frame();
			// After release with an instant hide, the background's alpha is 0 and the stick is
			// hidden.
			Assert.Equal( 0, Graphics.lastMesh.colors32[ Scene.StickBackground * 4 ].a );
			Assert.False( Scene.Shown( Scene.Stick ) );

			// A press at 1500 lies outside the hit area, so only the global touch down event
			// fires.
			scene.Mouse( 1500, 600 );
			Assert.Equal( new[]{ "down", "dragged", "up", "touch down" }, events );
		}

		[Fact]
		public void BackgroundOnlyOnTouchAndRequiredStickHit()
		{
			using Scene scene = new Scene();
			scene.stick.showBackgroundOnlyOnTouch = true;
			scene.stick.requireStickHit = true;
			scene.Play();
			scene.Frame();
			List<string> events = Record( scene.stick );
			Assert.False( Scene.Shown( Scene.StickBackground ) );

			// The press at 100, 100 is on the background but misses the stick sprite at 160 to
			// 224, so with requireStickHit set it only raises touch down.
			scene.Mouse( 100, 100 );
			scene.MouseUp();
			scene.Mouse( 192, 192 );
			Assert.True( Scene.Shown( Scene.StickBackground ) );
			scene.MouseUp();
			Assert.False( Scene.Shown( Scene.StickBackground ) );
			Assert.Equal( new[]{ "touch down", "down", "dragged", "up" }, events );
		}
	}
}
