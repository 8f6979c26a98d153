/*
 * Checks how the controls start up and draw. Entering play mode adds an orthographic camera on
 * layer 31, resolves the atlas indices, builds the mesh and logs one line, while a camera already
 * on the object is used as it is. LateUpdate then places each sprite from its corner, margins and
 * size in screen pixels and draws the mesh with that camera. Lookups and getters initialize the
 * controls on demand, and a subclass sees the mesh exactly once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	/// <summary>
	/// Records every mesh passed to the hook so that the test can count how many times it was
	/// called.
	/// </summary>
	public class HookedControls : FastControls
	{
		internal List<Mesh> meshes = new List<Mesh>();

		protected override void MeshInstanceCreated( Mesh mesh )
		{
			meshes.Add( mesh );
		}
	}

	public class StartAndDrawTests
	{
		[Fact]
		public void PlayModeInitializesOnceWithCameraIndicesMeshMaterialAndLog()
		{
			using Scene scene = new Scene();
			// A main camera exists, yet the controls still add their own camera to their object,
			// as asserted below.
			Camera.main = new GameObject().AddComponent<Camera>();
			string log = Scene.Log( scene.Play );

			Camera camera = scene.gameObject.GetComponent<Camera>();
			Assert.Equal( 100, camera.depth );
			Assert.True( camera.orthographic );
			Assert.Equal( 31, scene.gameObject.layer );
			// A culling mask of 1 << 31 matches layer 31, so the added camera renders only the
			// controls' layer.
			Assert.Equal( 1 << 31, camera.cullingMask );
			Assert.Equal( CameraClearFlags.Nothing, camera.clearFlags );
			Assert.Equal( new[]{ 1, 3, 2, 0 }, new[]{ scene.stick.backgroundAtlasSourceIndex, scene.stick.thumbStickAtlasSourceIndex, scene.button.backgroundAtlasSourceIndex, scene.button.iconAtlasSourceIndex } );
			// Four sprites with four vertices each give 16 vertices.
			Assert.Equal( 16, scene.controls.mFastControlsMesh.mesh.vertices.Length );
			Assert.Equal( "FastControls 1.0.0.0 instance initialized." + Environment.NewLine, log );
			// A second Initialize call logs nothing, which shows that initialization runs only
			// once.
			Assert.Equal( "", Scene.Log( scene.controls.Initialize ) );

			scene.Frame();
			Assert.Same( scene.atlas.atlasTexture, Graphics.lastMaterial.mainTexture );
		}

		[Fact]
		public void CameraOnTheObjectIsUsedAsItIsAndMessagesCanBeSuppressed()
		{
			using Scene scene = new Scene();
			// Because the object already has a camera, no second one is added, its SolidColor
			// clear flags are kept and the layer stays 0.
			Camera own = scene.gameObject.AddComponent<Camera>();
			own.clearFlags = CameraClearFlags.SolidColor;
			own.orthographic = true;
			Camera.main = new GameObject().AddComponent<Camera>();
			scene.controls.suppressDebugMessages = true;

			Assert.Equal( "", Scene.Log( scene.Play ) );
			Assert.Single( scene.gameObject.GetComponents<Camera>() );
			Assert.Equal( CameraClearFlags.SolidColor, own.clearFlags );
			Assert.Equal( 0, scene.gameObject.layer );
			// 540 is half of the 1080-pixel screen height.
			Assert.Equal( 540, own.orthographicSize );
		}

		[Fact]
		public void LateUpdateLaysOutAndDrawsAndFollowsScreenAndSetters()
		{
			using Scene scene = new Scene();
			scene.Play();
			scene.Frame();

			// The stick centre is 64 + (256 - 64) / 2 = 160. The button background x is 1920 - 64
			// - 256 = 1600, and its icon is 1600 + 96 = 1696.
			Assert.Equal( new Rect( 64, 64, 256, 256 ), Scene.Drawn( Scene.StickBackground ) );
			Assert.Equal( new Rect( 160, 160, 64, 64 ), Scene.Drawn( Scene.Stick ) );
			Assert.Equal( new Rect( 1600, 64, 256, 256 ), Scene.Drawn( Scene.ButtonBackground ) );
			Assert.Equal( new Rect( 1696, 160, 64, 64 ), Scene.Drawn( Scene.ButtonIcon ) );
			Assert.True( Scene.Shown( Scene.ButtonIcon ) );
			// -960 and -540 are minus half of the 1920×1080 screen.
			Assert.Equal( new Vector3( -960, -540, 1 ), Graphics.lastPosition );
			Assert.Equal( 31, Graphics.lastLayer );
			Assert.Same( scene.gameObject.GetComponent<Camera>(), Graphics.lastCamera );

			Screen.width = 1280;
			scene.Frame();
			// 1280 - 64 - 256 = 960.
			Assert.Equal( 960, Scene.Drawn( Scene.ButtonBackground ).x );

			scene.button.origin = FastControls.Corner.TopRight;
			scene.button.verticalMargin = 10;
			scene.button.iconOffsetX = 10;
			scene.button.iconOffsetY = 20;
			scene.button.iconTint = new Color( 1, 0, 0, 1 );
			scene.stick.Move( 10, 20 );
			scene.Frame( 2 );
			// At the top right with a vertical margin of 10, y = 1080 - 10 - 256 = 814. The icon
			// lands at 960 + 96 + 10 = 1066 and 814 + 96 - 20 = 890, so its Y offset moves it down
			// here. Move(10, 20) shifts the stick background to 74, 84.
			Assert.Equal( new Rect( 960, 814, 256, 256 ), Scene.Drawn( Scene.ButtonBackground ) );
			Assert.Equal( new Rect( 1066, 890, 64, 64 ), Scene.Drawn( Scene.ButtonIcon ) );
			Assert.Equal( new Rect( 74, 84, 256, 256 ), Scene.Drawn( Scene.StickBackground ) );
			// The colour is read from the icon's first vertex, which sits at four vertices per
			// sprite.
			Color32 tint = Graphics.lastMesh.colors32[ Scene.ButtonIcon * 4 ];
			Assert.Equal( new byte[]{ 255, 0, 0, 255 }, new[]{ tint.r, tint.g, tint.b, tint.a } );
		}

		[Theory]
		[InlineData( FastControls.Corner.BottomLeft, 10, 20 )]
		[InlineData( FastControls.Corner.BottomRight, 1810, 20 )]
		[InlineData( FastControls.Corner.TopLeft, 10, 1010 )]
		[InlineData( FastControls.Corner.TopRight, 1810, 1010 )]
		public void SpritePositionIsMeasuredFromItsCorner( FastControls.Corner corner, int x, int y )
		{
			using Scene scene = new Scene();
			scene.Play();
			int spriteX, spriteY;
			// The call uses margins 10, 20 and a size of 100×50. From the right, x = 1920 - 10 -
			// 100 = 1810, and from the top, y = 1080 - 20 - 50 = 1010.
			scene.controls.GetSpritePosition( corner, 10, 20, 100, 50, out spriteX, out spriteY );
			Assert.Equal( ( x, y ), ( spriteX, spriteY ) );
		}

		[Fact]
		public void LookupsAndGettersInitializeFirst()
		{
			// Each lookup runs on a fresh scene that is in play mode but has received no Awake or
			// Start, so the lookup itself must create the mesh.
			Func<FastControls, object>[] lookups = {
				c => c.GetThumbStickByName( "Stick" ),
				c => c.GetButtonByName( "Button" ),
				c => c.thumbSticks[ 0 ],
				c => c.buttons[ 0 ],
				c => c.atlasOptions
			};
			foreach( Func<FastControls, object> lookup in lookups ){
				using Scene scene = new Scene();
				Application.isPlaying = true;
				Assert.NotNull( lookup( scene.controls ) );
				Assert.NotNull( scene.controls.mFastControlsMesh );
			}

			using Scene named = new Scene();
			Application.isPlaying = true;
			Assert.Same( named.stick, named.controls.GetThumbStickByName( "Stick" ) );
			Assert.Same( named.button, named.controls.GetButtonByName( "Button" ) );
			// Name lookup is per control type, so a stick's name does not find a button.
			Assert.Null( named.controls.GetButtonByName( "Stick" ) );
		}

		[Fact]
		public void SubclassGetsTheMeshOnceAtInitialization()
		{
			HookedControls hooked = new GameObject().AddComponent<HookedControls>();
			using Scene scene = new Scene( hooked );
			scene.Play();
			// The extra Initialize after Play must not create a second mesh, and the single mesh
			// is also the one that gets drawn.
			scene.controls.Initialize();
			scene.Frame();

			Assert.Single( hooked.meshes );
			Assert.Same( Graphics.lastMesh, hooked.meshes[ 0 ] );
		}
	}
}
