/*
 * Packs a set of textures into one square atlas texture and rebuilds the list of named atlas
 * entries from the result. UpdateAtlas creates the atlas, or resizes the existing one, to
 * atlasTextureMaxWidth on each side. It then packs the textures with Texture2D.PackTextures using
 * atlasPadding. Each returned UV rectangle becomes one entry's offset and tiling.
 */
using System;
using UnityEngine;

[AddComponentMenu( "" )]
public class FastControlsAtlasBase : MonoBehaviour
{
	[Serializable]
	public class TextureSource
	{
		public string name;
		public Vector2 textureOffset;
		public Vector2 textureTiling;
		public String assetPath;
	};

	public enum TextureCompression
	{
		Compressed = 0,
		Uncompressed = 1,

	};

	[SerializeField]
	[HideInInspector]
	protected internal int editorCurrentSection = 0;

	public TextureSource[] atlasItems;
	public Texture2D atlasTexture;

	// Temporary parameters for generating atlas
	public const string kDefaultGeneratedPath = "FastControls/Generated";
	public int atlasPadding = 2;
	public TextureCompression atlasTextureCompression = TextureCompression.Uncompressed;
	public int atlasTextureMaxWidth = 2048;
	public string atlasTextureFolder = kDefaultGeneratedPath;

	public void UpdateAtlas( Texture2D[] textures )
	{
		UpdateAtlas( textures, null );
	}

	public void UpdateAtlas( Texture2D[] textures, string[] names )
	{
		if( ( textures == null ) || ( textures.Length < 1 ) )
		{
			Debug.Log( "No texture sources" );
			return;
		}

		// A length mismatch is only logged and packing still goes ahead; the name fallback below
		// handles a short names array.
		if( ( names != null ) && ( names.Length != textures.Length ) ) 
		{
			Debug.Log( "Texture names array is different size than texture array" );
		}

		if( atlasTexture == null )
		{
			atlasTexture = new Texture2D( atlasTextureMaxWidth, atlasTextureMaxWidth );
		}
		else
		{
			// Reuses the existing Texture2D object instead of creating a new one, so anything
			// already holding atlasTexture keeps pointing at the rebuilt atlas.
			atlasTexture.Resize( atlasTextureMaxWidth, atlasTextureMaxWidth );
		}

		Rect[] rectangles = atlasTexture.PackTextures( textures, atlasPadding, atlasTextureMaxWidth );

		// If packing returns null, the previous atlasItems are left untouched.
		if( rectangles != null )
		{
			// Setup atlas items
			atlasItems = new TextureSource[ rectangles.Length ];
			for( int i = 0; i < rectangles.Length; ++i )
			{
				atlasItems[ i ] = new TextureSource();
				// A missing or null name becomes "AtlasItem" plus the index, so with names null
				// three textures are named AtlasItem0, AtlasItem1 and AtlasItem2.
				atlasItems[ i ].name = ( names == null || i >= names.Length || names[ i ] == null ) ? ( "AtlasItem" + i ) : names[ i ];
				atlasItems[ i ].textureOffset.x = rectangles[ i ].xMin;
				atlasItems[ i ].textureOffset.y = rectangles[ i ].yMin;
				atlasItems[ i ].textureTiling.x = rectangles[ i ].width;
				atlasItems[ i ].textureTiling.y = rectangles[ i ].height;
				atlasItems[ i ].assetPath = null;
			}
		}
	}
}
