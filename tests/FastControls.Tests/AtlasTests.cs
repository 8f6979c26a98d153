/*
 * Checks how FastControlsAtlasBase.UpdateAtlas packs textures into a width-limited atlas and names
 * its items. It also checks that the atlas keeps its old items when given nothing to pack or
 * textures that don't fit; Scene.Log captures what a call logs.
 */
using UnityEngine;
using Xunit;

namespace FastControlsTests
{
	public class AtlasTests
	{
		static FastControlsAtlasBase Atlas()
		{
			FastControlsAtlasBase atlas = new GameObject().AddComponent<FastControlsAtlasBase>();
			// With a 100-pixel limit, the third texture of the first test goes onto a second row,
			// and the 200-pixel texture of the second test is too wide.
			atlas.atlasTextureMaxWidth = 100;
			return atlas;
		}

		[Fact]
		public void UpdateAtlasPacksTexturesIntoNamedNormalizedItems()
		{
			FastControlsAtlasBase atlas = Atlas();
			Texture2D[] textures = { new Texture2D( 40, 40 ), new Texture2D( 40, 20 ), new Texture2D( 30, 30 ) };
			string log = Scene.Log( () => atlas.UpdateAtlas( textures, new[]{ "a", "b" } ) );

			Assert.Equal( "Texture names array is different size than texture array\n", log.Replace( "\r", "" ) );
			// With a 2-pixel gap, the two 40-wide textures fill 0 to 82 of the first row. The
			// 30-wide texture would start at 84 and pass 100, so it opens a row at 40 + 2 = 42,
			// and the height becomes 42 + 30 = 72.
			Assert.Equal( ( 82, 72 ), ( atlas.atlasTexture.width, atlas.atlasTexture.height ) );
			Assert.Equal( new[]{ "a", "b", "AtlasItem2" }, System.Array.ConvertAll( atlas.atlasItems, item => item.name ) );
			Assert.Equal( new Vector2( 42 / 82f, 0 ), atlas.atlasItems[ 1 ].textureOffset );
			Assert.Equal( new Vector2( 40 / 82f, 20 / 72f ), atlas.atlasItems[ 1 ].textureTiling );
			Assert.Equal( new Vector2( 0, 42 / 72f ), atlas.atlasItems[ 2 ].textureOffset );
		}

		[Fact]
		public void UpdateAtlasKeepsItsItemsWithoutTexturesOrWhenPackingFails()
		{
			FastControlsAtlasBase atlas = Atlas();
			atlas.UpdateAtlas( new[]{ new Texture2D( 10, 10 ) } );
			FastControlsAtlasBase.TextureSource[] items = atlas.atlasItems;

			Assert.Equal( "No texture sources\n", Scene.Log( () => atlas.UpdateAtlas( new Texture2D[ 0 ] ) ).Replace( "\r", "" ) );
			atlas.UpdateAtlas( new[]{ new Texture2D( 200, 10 ) }, new[]{ "wide" } );
			// The 200-wide texture can't be packed, so the earlier array is kept, the very same
			// instance.
			Assert.Same( items, atlas.atlasItems );
			Assert.Equal( "AtlasItem0", items[ 0 ].name );
		}
	}
}
