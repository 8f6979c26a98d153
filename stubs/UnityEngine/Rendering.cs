// Stand-in for the engine (UnityEngine): textures, materials, meshes and Graphics. Nothing is
// rendered and textures hold no pixels: only sizes, mesh arrays and the last draw call are kept.
using System;

namespace UnityEngine
{
	public class Shader : Object
	{
	}

	public class Texture : Object
	{
		public int width{ get; protected set; }
		public int height{ get; protected set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D( int width, int height )
		{
			Resize( width, height );
		}

		public bool Resize( int width, int height )
		{
			this.width = width;
			this.height = height;
			return true;
		}

		/// <summary>
		/// Places the textures in rows (shelves) left to right, with padding between them, within
		/// maximumAtlasSize on each side. The atlas takes the size used, and each texture's rect is
		/// returned normalized to it; null when they don't fit.
		/// </summary>
		public Rect[] PackTextures( Texture2D[] textures, int padding, int maximumAtlasSize )
		{
			Rect[] rects = new Rect[ textures.Length ];
			int x = 0, y = 0, rowHeight = 0, usedWidth = 0;
			for( int i = 0; i < textures.Length; i++ ){
				if( x > 0 && x + textures[ i ].width > maximumAtlasSize ){
					x = 0;
					y += rowHeight + padding;
					rowHeight = 0;
				}
				if( x + textures[ i ].width > maximumAtlasSize || y + textures[ i ].height > maximumAtlasSize ){
					return null;
				}
				rects[ i ] = new Rect( x, y, textures[ i ].width, textures[ i ].height );
				usedWidth = Math.Max( usedWidth, x + textures[ i ].width );
				rowHeight = Math.Max( rowHeight, textures[ i ].height );
				x += textures[ i ].width + padding;
			}
			Resize( usedWidth, y + rowHeight );
			for( int i = 0; i < rects.Length; i++ ){
				rects[ i ] = new Rect( rects[ i ].x / width, rects[ i ].y / height, rects[ i ].width / width, rects[ i ].height / height );
			}
			return rects;
		}
	}

	public class Material : Object
	{
		public Texture mainTexture;

		public Material( Shader shader )
		{
		}
	}

	/// <summary>
	/// The setters and getters copy the arrays, as the engine's do.
	/// </summary>
	public class Mesh : Object
	{
		private Vector3[] mVertices = new Vector3[ 0 ];
		private Vector2[] mUv = new Vector2[ 0 ];
		private Color32[] mColors32 = new Color32[ 0 ];
		private int[] mTriangles = new int[ 0 ];

		public Bounds bounds;

		public Vector3[] vertices
		{
			get{ return (Vector3[])mVertices.Clone(); }
			set{ mVertices = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get{ return (Vector2[])mUv.Clone(); }
			set{ mUv = (Vector2[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get{ return (Color32[])mColors32.Clone(); }
			set{ mColors32 = (Color32[])value.Clone(); }
		}

		public int[] triangles
		{
			get{ return (int[])mTriangles.Clone(); }
			set{ mTriangles = (int[])value.Clone(); }
		}
	}

	/// <summary>
	/// DrawMesh renders nothing; it keeps the last call's arguments for the host side to read.
	/// </summary>
	public static class Graphics
	{
		public static Mesh lastMesh;
		public static Vector3 lastPosition;
		public static Quaternion lastRotation;
		public static Material lastMaterial;
		public static int lastLayer;
		public static Camera lastCamera;

		public static void DrawMesh( Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera )
		{
			lastMesh = mesh;
			lastPosition = position;
			lastRotation = rotation;
			lastMaterial = material;
			lastLayer = layer;
			lastCamera = camera;
		}
	}
}
