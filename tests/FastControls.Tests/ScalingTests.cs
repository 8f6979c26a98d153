/*
 * Tests how FastControls chooses its scale and atlas. Automatic scaling compares a screen
 * dimension with a base value, and an atlas option is picked for that factor. Sprite indices are
 * then resolved again by name in whichever atlas was chosen.
 */
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	public class ScalingTests
	{
		static FastControls.AtlasOption Option( FastControlsAtlasBase atlas, float scale )
		{
			return new FastControls.AtlasOption{ atlas = atlas, scale = scale };
		}

		static (int, int, int, int) HighlightIndices( Scene scene )
		{
			return ( scene.stick.highlightBackgroundAtlasSourceIndex, scene.stick.highlightThumbStickAtlasSourceIndex,
				scene.button.highlightBackgroundAtlasSourceIndex, scene.button.highlightIconAtlasSourceIndex );
		}

		[Fact]
		public void ScaleChoosesTheAtlasAndResolvesNamesAgain()
		{
			using Scene scene = new Scene();
			FastControlsAtlasBase small = Scene.MakeAtlas( "Stick", "StickBackground", "ButtonIcon", "ButtonBackground" );
			// Both atlases hold the same sprites in different orders, so each index shows which
			// atlas the names were resolved in.
			FastControlsAtlasBase large = Scene.MakeAtlas( "StickBackground", "ButtonBackground", "Stick", "ButtonIcon" );
			scene.controls.atlasOptions = new[]{ Option( large, 1.0f ), Option( small, 0.5f ) };
			scene.controls.scalingType = FastControls.ScalingType.AutomaticScaling;
			scene.stick.highlightBackgroundAtlasSourceName = "ButtonIcon";
			scene.stick.highlightThumbStickAtlasSourceName = "Stick";
			scene.button.highlightBackgroundAtlasSourceName = "StickBackground";
			scene.button.highlightIconAtlasSourceName = "ButtonBackground";
			scene.Play();
			scene.Frame();
			Assert.Same( large, scene.controls.atlas );
			Assert.Equal( 0, scene.stick.backgroundAtlasSourceIndex );
			// In the large atlas, ButtonIcon is 3, Stick 2, StickBackground 0 and ButtonBackground
			// 1.
			Assert.Equal( ( 3, 2, 0, 1 ), HighlightIndices( scene ) );
			// 128 pixels at scale 0.5 below implies a 256-pixel background, so 180 is a factor of
			// about 0.70. The large atlas (1.0) is the smallest option at or above it, and the
			// background is drawn at the factor itself.
			Assert.Equal( new Rect( 45, 45, 180, 180 ), Scene.Drawn( Scene.StickBackground ) );

			scene.controls.automaticScalingForcePixelPerfect = true;
			// Pixel-perfect takes the nearest option, 0.5 (0.20 away against 0.30 for 1.0), and
			// draws at exactly that scale.
			scene.Frame();
			Assert.Same( small, scene.controls.atlas );
			Assert.Equal( 1, scene.stick.backgroundAtlasSourceIndex );
			// In the small atlas, ButtonIcon is 2, Stick 0, StickBackground 1 and ButtonBackground
			// 3.
			Assert.Equal( ( 2, 0, 1, 3 ), HighlightIndices( scene ) );
			Assert.Equal( new Rect( 32, 32, 128, 128 ), Scene.Drawn( Scene.StickBackground ) );

			scene.controls.scalingType = FastControls.ScalingType.ManualScaling;
			scene.controls.scale = 2;
			scene.Frame();
			Assert.Same( small, scene.controls.atlas );
			// Manual scale 2 keeps the small atlas and draws 256 × 2 = 512, offset 64 × 2 = 128.
			Assert.Equal( new Rect( 128, 128, 512, 512 ), Scene.Drawn( Scene.StickBackground ) );
		}

		[Theory]
		[InlineData( FastControls.ScalingDimension.Width, 1, 2 )]
		[InlineData( FastControls.ScalingDimension.Height, 2, 1 )]
		[InlineData( FastControls.ScalingDimension.MinDimension, 1, 1 )]
		[InlineData( FastControls.ScalingDimension.MaxDimension, 2, 2 )]
		public void AutomaticScalingComparesItsDimensionWithTheBaseValue( FastControls.ScalingDimension dimension, float portrait, float landscape )
		{
			using Scene scene = new Scene();
			scene.controls.scalingType = FastControls.ScalingType.AutomaticScaling;
			scene.controls.automaticScalingDimension = dimension;
			scene.controls.automaticScalingBaseValue = 1000;
			// The factor is the chosen dimension over 1000, width first: a 1000 by 2000 portrait
			// gives 1 by width and 2 by height.
			Assert.Equal( ( portrait, landscape ), ( scene.controls.GetScalingFactor( 1000, 2000 ), scene.controls.GetScalingFactor( 2000, 1000 ) ) );
		}

		[Fact]
		public void NearestOptionPrefersTheLargerOnATieAndBestIsTheSmallestAtOrAbove()
		{
			using Scene scene = new Scene();
			scene.controls.atlasOptions = new[]{ Option( null, 0.5f ), Option( null, 2.0f ), Option( null, 1.0f ) };
			// 0.75 is 0.25 from both 0.5 and 1.0, and the tie goes to the larger, though the
			// options are unsorted.
			Assert.Equal( 1.0f, scene.controls.GetNearestAtlasOption( 0.75f ).scale );
			Assert.Equal( 0.5f, scene.controls.GetNearestAtlasOption( 0.6f ).scale );
			Assert.Equal( 1.0f, scene.controls.GetBestAtlasOption( 0.75f ).scale );
			Assert.Equal( 0.5f, scene.controls.GetBestAtlasOption( 0.5f ).scale );
			// No option is at or above 2.5, so the result is null; the atlases may be null here,
			// since only scales are compared.
			Assert.Null( scene.controls.GetBestAtlasOption( 2.5f ) );
		}
	}
}
