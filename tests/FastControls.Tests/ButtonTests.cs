/*
 * Drives one button through the shared Scene with the mouse held at given points. It covers press,
 * drag and release inside or outside, the highlight tint and sprite while pressed, and hit areas
 * extended on chosen sides. The mouse reports as touch 99, and a press that misses the button
 * shows up only as a free touch.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	public class ButtonTests
	{
		static List<string> Record( FastControls.Button button )
		{
			List<string> events = new List<string>();
			button.OnButtonDown += e => events.Add( "down " + e.touchId );
			button.OnButtonDragged += e => events.Add( "dragged" );
			button.OnButtonUpInside += e => events.Add( "up inside" );
			button.OnButtonUpOutside += e => events.Add( "up outside" );
			FastControls.OnTouchDown += e => events.Add( "touch down" );
			return events;
		}

		[Fact]
		public void PressDragAndReleaseInsideOrOutsideWithHighlight()
		{
			using Scene scene = new Scene();
			scene.button.backgroundHighlightTint = new Color( 1, 0, 0, 1 );
			scene.button.highlightBackgroundAtlasSourceName = "ButtonIcon";
			scene.Play();
			scene.Frame();
			List<string> events = Record( scene.button );
			// Kept so the check after release can show the normal background sprite is back.
			Vector2 backgroundUv = Graphics.lastMesh.uv[ Scene.ButtonBackground * 4 ];

			scene.Mouse( 1728, 192 );
			Assert.True( scene.button.isDown );
			Color32 tint = Graphics.lastMesh.colors32[ Scene.ButtonBackground * 4 ];
			Assert.Equal( new byte[]{ 255, 0, 0, 255 }, new[]{ tint.r, tint.g, tint.b, tint.a } );
			// Since highlightBackgroundAtlasSourceName names the icon sprite, the pressed
			// background takes the icon's UV.
			Assert.Equal( Graphics.lastMesh.uv[ Scene.ButtonIcon * 4 ], Graphics.lastMesh.uv[ Scene.ButtonBackground * 4 ] );

			// Moving while held raises OnButtonDragged even inside the button; 1700, 200 is still
			// on it, so the release is up inside.
			scene.Mouse( 1700, 200 );
			scene.MouseUp();
			Assert.False( scene.button.isDown );
			Assert.Equal( 255, Graphics.lastMesh.colors32[ Scene.ButtonBackground * 4 ].g );
			Assert.Equal( backgroundUv, Graphics.lastMesh.uv[ Scene.ButtonBackground * 4 ] );

			scene.Mouse( 1728, 192 );
			scene.Mouse( 1000, 500 );
			scene.MouseUp();
			Assert.Equal( new[]{ "down 99", "dragged", "up inside", "down 99", "dragged", "up outside" }, events );
		}

		[Fact]
		public void ExtendedHitAreaWidensTheSidesItNames()
		{
			using Scene scene = new Scene();
			scene.button.extendedHitAreaOnLeft = 20;
			scene.button.extendedHitAreaOnBottom = 30;
			scene.Play();
			scene.Frame();
			List<string> events = Record( scene.button );

			// Widening the left side by 20 admits x 1585 but not 1575, and widening the bottom by
			// 30 admits y 40 but not 30. The point at y 340, above the button, misses because the
			// top is not extended.
			float[,] presses = { { 1585, 192 }, { 1575, 192 }, { 1728, 40 }, { 1728, 30 }, { 1728, 340 } };
			for( int i = 0; i < presses.GetLength( 0 ); i++ ){
				scene.Mouse( presses[ i, 0 ], presses[ i, 1 ] );
				scene.MouseUp();
			}
			Assert.Equal( new[]{ "down 99", "up inside", "touch down", "down 99", "up inside", "touch down", "touch down" }, events );
		}
	}
}
