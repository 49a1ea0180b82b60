// 2D Toolkit stand-in: tk2dSpriteDefinition, one sprite of a collection (name, bounds, geometry, collider data); nothing is drawn.
using UnityEngine;

/// <summary>
/// Holds one sprite's data as plain serializable fields; GetBounds and GetUntrimmedBounds build a
/// Bounds from the stored centre and size, and Blank turns a null name into an empty one.
/// </summary>
[System.Serializable]
public class tk2dSpriteDefinition
{
	public enum FlipMode
	{
		None,
		Tk2d
	}

	public enum ColliderType
	{
		Unset,
		None,
		Box,
		Mesh,
	}

	public enum PhysicsEngine
	{
		Physics3D,
		Physics2D,
	}

	[System.Serializable]
	public class AttachPoint
	{
		public string name = "";
		public Vector3 position = Vector3.zero;
		public float angle = 0f;

		public void CopyFrom(AttachPoint src)
		{
			name = src.name;
			position = src.position;
			angle = src.angle;
		}
	}

	public string name = "";

	// [0] is the centre, [1] the size, in sprite-local units.
	public Vector3[] boundsData = new Vector3[2];
	public Vector3[] untrimmedBoundsData = new Vector3[2];

	public Vector2 texelSize = Vector2.zero;

	public Vector3[] positions = new Vector3[0];
	public Vector3[] normals = new Vector3[0];
	public Vector4[] tangents = new Vector4[0];
	public Vector2[] uvs = new Vector2[0];
	public int[] indices = new int[0];

	public Material material;
	public int materialId;
	public Material materialInst;

	public FlipMode flipped = FlipMode.None;
	public bool complexGeometry;

	public AttachPoint[] attachPoints = new AttachPoint[0];

	public ColliderType colliderType = ColliderType.Unset;
	public Vector3[] colliderVertices = new Vector3[0];
	public int[] colliderIndicesFwd = new int[0];
	public int[] colliderIndicesBack = new int[0];
	public bool colliderConvex;
	public bool colliderSmoothSphereCollisions;
	public PhysicsEngine physicsEngine = PhysicsEngine.Physics3D;
	public tk2dCollider2DData[] polygonCollider2D = new tk2dCollider2DData[0];
	public tk2dCollider2DData[] edgeCollider2D = new tk2dCollider2DData[0];

	public Bounds GetBounds()
	{
		return new Bounds(boundsData[0], boundsData[1]);
	}

	public Bounds GetUntrimmedBounds()
	{
		return new Bounds(untrimmedBoundsData[0], untrimmedBoundsData[1]);
	}

	// A definition with a name and nothing else: what a missing collection or sprite shows.
	internal static tk2dSpriteDefinition Blank(string name)
	{
		tk2dSpriteDefinition def = new tk2dSpriteDefinition();
		def.name = name ?? "";
		return def;
	}
}
