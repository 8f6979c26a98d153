/*
 * Keeps working copies of a mesh's vertex, UV, color and triangle arrays for a fixed number of
 * sprite quads, with sprite n using vertices n*4..n*4+3 and triangle entries n*6..n*6+5. Vertex 0
 * is left-top, 1 left-bottom, 2 right-top and 3 right-bottom, and top is the smaller y. Each
 * setter edits only the arrays and raises that array's dirty flag. UpdateIfNeeded then copies only
 * the flagged arrays into the Mesh, so edits stay invisible until it is called. Hit tests and
 * GetRect read the same cached vertex array.
 */
using UnityEngine;

class FastControlsMesh
{
	private Mesh mMesh;
	private bool mInitialized = false;

	private Vector3[] mVertices;
	private Vector2[] mTextureCoordinates;
	private Color32[] mColors;
	private int[] mTriangles;

	private bool mVerticesUpdated = false;
	private bool mTextureCoordinatesUpdated = false;
	private bool mColorsUpdated = false;
	private bool mTrianglesUpdated = false;

	public FastControlsMesh( int spriteCount )
	{
		if( !mInitialized )
		{
			// For example, a spriteCount of 3 gives 12 vertices and 18 triangle indices. Every
			// triangle index starts at 0, so no sprite is drawn until SetSpriteHidden(index,
			// false) fills its entries.
			int vertexCount = spriteCount * 4;
			// Create new mesh
			mMesh = new Mesh();
			// Create arrays to modify
			mVertices = new Vector3[ vertexCount ];
			mTextureCoordinates = new Vector2[ vertexCount ];
			mColors = new Color32[ vertexCount ];
			mTriangles = new int[ spriteCount * 6 ];
			// Assign them into the mesh
			mMesh.vertices = mVertices;
			mMesh.uv = mTextureCoordinates;
			mMesh.colors32 = mColors;
			mMesh.triangles = mTriangles;

			mInitialized = true;
		}
	}

	public Mesh mesh
	{
		get { return mMesh; }
	}

	public void UpdateIfNeeded()
	{
		if( mVerticesUpdated )
		{
			mMesh.vertices = mVertices;
			mVerticesUpdated = false;
		}
		if( mColorsUpdated )
		{
			mMesh.colors32 = mColors;
			mColorsUpdated = false;
		}
		if( mTextureCoordinatesUpdated )
		{
			mMesh.uv = mTextureCoordinates;
			mTextureCoordinatesUpdated = false;
		}
		if( mTrianglesUpdated )
		{
			mMesh.triangles = mTriangles;
			mTrianglesUpdated = false;
		}
	}

	public void GetSpriteCenter( int index, out Vector2 center )
	{
		int vertexIndex = index * 4;
		int i0 = vertexIndex;
		int i2 = vertexIndex + 2;
		int i3 = vertexIndex + 3;
		// X comes from vertices 0 and 2, y from vertices 3 and 2; e.g. left 10, right 30, top 20,
		// bottom 60 gives a center of (20, 40).
		center.x = ( mVertices[ i0 ].x + mVertices[ i2 ].x ) / 2.0f;
		center.y = ( mVertices[ i3 ].y + mVertices[ i2 ].y ) / 2.0f;
	}

	/// <summary>
	/// Vertices 0 and 2 are shifted and rounded to whole units, and the other corners copy their
	/// shared x or y from them, so the quad stays axis-aligned. For example, a left edge of 10.4
	/// moved by 2.3 becomes 13.
	/// </summary>
	public void MoveSpriteVertices( int index, ref Vector2 deltaMovement )
	{
		int vertexIndex = index * 4;
		int i0 = vertexIndex;
		int i1 = vertexIndex + 1;
		int i2 = vertexIndex + 2;
		int i3 = vertexIndex + 3;
		mVertices[ i0 ].x = Mathf.RoundToInt( mVertices[ i0 ].x + deltaMovement.x );
		mVertices[ i0 ].y = Mathf.RoundToInt( mVertices[ i0 ].y + deltaMovement.y );
		mVertices[ i0 ].z = 0;
		mVertices[ i1 ].x = mVertices[ i0 ].x;
		mVertices[ i1 ].y = Mathf.RoundToInt( mVertices[ i1 ].y + deltaMovement.y );
		mVertices[ i1 ].z = 0;
		mVertices[ i2 ].x = Mathf.RoundToInt( mVertices[ i2 ].x + deltaMovement.x );
		mVertices[ i2 ].y = mVertices[ i0 ].y;
		mVertices[ i2 ].z = 0;
		mVertices[ i3 ].x = mVertices[ i2 ].x;
		mVertices[ i3 ].y = mVertices[ i1 ].y;
		mVertices[ i3 ].z = 0;

		mVerticesUpdated = true;
	}

	/// <summary>
	/// Writes the four corners in the fixed vertex order that the hit tests, GetRect and the
	/// triangle winding depend on.
	/// </summary>
	public void SetSpriteVertices( int index, float left, float right, float top, float bottom )
	{
		int vertexIndex = index * 4;
		int i0 = vertexIndex;
		int i1 = vertexIndex + 1;
		int i2 = vertexIndex + 2;
		int i3 = vertexIndex + 3;
		mVertices[ i0 ].x = left;
		mVertices[ i0 ].y = top;
		mVertices[ i0 ].z = 0;
		mVertices[ i1 ].x = left;
		mVertices[ i1 ].y = bottom;
		mVertices[ i1 ].z = 0;
		mVertices[ i2 ].x = right;
		mVertices[ i2 ].y = top;
		mVertices[ i2 ].z = 0;
		mVertices[ i3 ].x = right;
		mVertices[ i3 ].y = bottom;
		mVertices[ i3 ].z = 0;

		mVerticesUpdated = true;
	}

	/// <summary>
	/// For example, an offset of (0.5, 0.25) and a tiling of (0.25, 0.5) give v0 (0.5, 0.25), v1
	/// (0.5, 0.75), v2 (0.75, 0.25) and v3 (0.75, 0.75).
	/// </summary>
	public void SetSpriteTextureCoordinates( int index, ref Vector2 offset, ref Vector2 tiling )
	{
		int vertexIndex = index * 4;
		int i0 = vertexIndex;
		int i1 = vertexIndex + 1;
		int i2 = vertexIndex + 2;
		int i3 = vertexIndex + 3;
		mTextureCoordinates[ i0 ].x = offset.x;
		mTextureCoordinates[ i0 ].y = offset.y;
		mTextureCoordinates[ i1 ].x = offset.x;
		mTextureCoordinates[ i1 ].y = offset.y + tiling.y;
		mTextureCoordinates[ i2 ].x = offset.x + tiling.x;
		mTextureCoordinates[ i2 ].y = mTextureCoordinates[ i0 ].y;
		mTextureCoordinates[ i3 ].x = mTextureCoordinates[ i2 ].x;
		mTextureCoordinates[ i3 ].y = offset.y + tiling.y;

		mTextureCoordinatesUpdated = true;
	}

	public void SetSpriteHidden( int index, bool hidden )
	{
		int vertexIndex = index * 4;
		int i0 = vertexIndex;
		int i1 = vertexIndex + 1;
		int i2 = vertexIndex + 2;
		int i3 = vertexIndex + 3;
		int triangleIndex = index * 6;
		if( !hidden )
		{
			// A visible sprite is drawn as the triangles (0,1,2) and (1,3,2).
			mTriangles[ triangleIndex ] = i0;
			mTriangles[ triangleIndex + 1 ] = i1;
			mTriangles[ triangleIndex + 2 ] = i2;
			mTriangles[ triangleIndex + 3 ] = i1;
			mTriangles[ triangleIndex + 4 ] = i3;
			mTriangles[ triangleIndex + 5 ] = i2;
		}
		else
		{
			// Hiding repeats vertices, so both triangles have zero area and draw nothing. The six
			// slots stay in place, which keeps the triangle array the same size.
			mTriangles[ triangleIndex ] = i0;
			mTriangles[ triangleIndex + 1 ] = i0;
			mTriangles[ triangleIndex + 2 ] = i1;
			mTriangles[ triangleIndex + 3 ] = i1;
			mTriangles[ triangleIndex + 4 ] = i1;
			mTriangles[ triangleIndex + 5 ] = i3;
		}

		mTrianglesUpdated = true;
	}

	public void SetSpriteColor( int index, byte r, byte g, byte b, byte a )
	{
		// The post-increment on each alpha write steps to the next corner, so all four vertices
		// get the same color.
		int i = index * 4;
		mColors[ i ].r = r;
		mColors[ i ].g = g;
		mColors[ i ].b = b;
		mColors[ i++ ].a = a;
		mColors[ i ].r = r;
		mColors[ i ].g = g;
		mColors[ i ].b = b;
		mColors[ i++ ].a = a;
		mColors[ i ].r = r;
		mColors[ i ].g = g;
		mColors[ i ].b = b;
		mColors[ i++ ].a = a;
		mColors[ i ].r = r;
		mColors[ i ].g = g;
		mColors[ i ].b = b;
		mColors[ i ].a = a;

		mColorsUpdated = true;
	}

	/// <summary>
	/// Bounds are inclusive on every edge. For example, a quad spanning x 10..30 and y 20..60 hits
	/// at (30, 20) but not at (31, 20).
	/// </summary>
	public bool SpriteHitTest( int spriteIndex, ref Vector2 position )
	{
		int vertexIndex = spriteIndex * 4;
		float left = mVertices[ vertexIndex ].x;
		float right = mVertices[ vertexIndex + 2 ].x;
		float top = mVertices[ vertexIndex ].y;
		float bottom = mVertices[ vertexIndex + 1 ].y;
		if( position.x >= left && position.x <= right && position.y >= top && position.y <= bottom )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Positive padding grows the test area outward and negative padding shrinks it. For example, a
	/// left padding of 5 on a left edge of 10 accepts x = 5.
	/// </summary>
	public bool SpriteHitTest( int spriteIndex, ref Vector2 position, int leftPadding, int rightPadding, int topPadding, int bottomPadding )
	{
		int vertexIndex = spriteIndex * 4;
		float left = mVertices[ vertexIndex ].x - leftPadding;
		float right = mVertices[ vertexIndex + 2 ].x + rightPadding;
		float top = mVertices[ vertexIndex ].y - topPadding;
		float bottom = mVertices[ vertexIndex + 1 ].y + bottomPadding;
		if( position.x >= left && position.x <= right && position.y >= top && position.y <= bottom )
		{
			return true;
		}
		else
		{
			return false;
		}
	}

	/// <summary>
	/// Returns the same padded bounds as the padded hit test, each rounded to the nearest integer.
	/// </summary>
	public void GetRect( int spriteIndex, int leftPadding, int rightPadding, int topPadding, int bottomPadding, out int left, out int right, out int top, out int bottom )
	{
		int vertexIndex = spriteIndex * 4;
		left = Mathf.RoundToInt( mVertices[ vertexIndex ].x - leftPadding );
		right = Mathf.RoundToInt( mVertices[ vertexIndex + 2 ].x + rightPadding );
		top = Mathf.RoundToInt( mVertices[ vertexIndex ].y - topPadding );
		bottom = Mathf.RoundToInt( mVertices[ vertexIndex + 1 ].y + bottomPadding );
	}

}
