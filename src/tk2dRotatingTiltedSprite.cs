/*
 * Renders a tk2d sprite definition whose vertices spin about the Z axis over time and are then
 * tilted about X, rebuilding its own mesh from Update, also in edit mode. Awake creates the mesh
 * and calls Build, which sizes the vertex, color, normal and tangent arrays from the current
 * definition. Update then calls UpdateGeometry, which resizes those arrays if the definition's
 * vertex count changed. SetRotatedPositions is the shared step that fills the arrays, and
 * OnDestroy frees the meshes.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dRotatingTiltedSprite : tk2dBaseSprite
{
	public bool randomizePhase = false;

	/// <summary>
	/// At the default of 40, a Time.time of 2 with zero phase gives a spin angle of 80 degrees.
	/// </summary>
	public float degreesPerSecond = 40f;

	public Quaternion tilt = Quaternion.AngleAxis(41.41f, Vector3.right);

	private Mesh mesh;

	private Vector3[] meshVertices;

	private Vector3[] meshNormals;

	private Vector4[] meshTangents;

	private Color32[] meshColors;

	/// <summary>
	/// Added to the spin angle; a random value in [0, 2π) when randomizePhase is set, so sprites do
	/// not turn in step.
	/// </summary>
	private float phase = 0f;

	private void Awake()
	{
		base.Awake();
		mesh = new Mesh();
		mesh.hideFlags = HideFlags.DontSave;
		GetComponent<MeshFilter>().mesh = mesh;
		if (Collection != null)
		{
			// Out-of-range sprite ids fall back to 0 before building.
			if (_spriteId < 0 || _spriteId >= Collection.Count)
			{
				_spriteId = 0;
			}
			Build();
		}
		if (randomizePhase)
		{
			phase = Random.Range(0f, Mathf.PI * 2f);
		}
		else
		{
			phase = 0f;
		}
	}

	private void Update()
	{
		// Nothing happens until Build has allocated the vertex array, which Awake only does when a
		// collection is set.
		if (mesh != null && meshVertices != null)
		{
			UpdateGeometry();
		}
	}

	protected void OnDestroy()
	{
		if (mesh != null)
		{
			Object.Destroy(mesh);
		}
		if (meshColliderMesh != null)
		{
			Object.Destroy(meshColliderMesh);
		}
	}

	protected override void UpdateMaterial()
	{
		// Assigns the definition's material only when the renderer's shared material differs.
		if (GetComponent<Renderer>().sharedMaterial != collectionInst.spriteDefinitions[spriteId].materialInst)
		{
			GetComponent<Renderer>().material = collectionInst.spriteDefinitions[spriteId].materialInst;
		}
	}

	protected override void UpdateColors()
	{
		if (!(mesh == null) && meshColors != null && meshColors.Length != 0)
		{
			SetColors(meshColors);
			mesh.colors32 = meshColors;
		}
	}

	protected override void UpdateVertices()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[spriteId];
		if (mesh == null || meshVertices == null || meshVertices.Length == 0)
		{
			return;
		}
		// Resizes the normal and tangent arrays when the definition's counts differ, with a null
		// array counting as zero. Triangles are not reset here, so this path relies on the vertex
		// count staying the same.
		if ((tk2dSpriteDefinition.normals != null ? tk2dSpriteDefinition.normals.Length : 0) != meshNormals.Length)
		{
			meshNormals = ((tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length > 0) ? new Vector3[tk2dSpriteDefinition.normals.Length] : new Vector3[0]);
		}
		if ((tk2dSpriteDefinition.tangents != null ? tk2dSpriteDefinition.tangents.Length : 0) != meshTangents.Length)
		{
			meshTangents = ((tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length > 0) ? new Vector4[tk2dSpriteDefinition.tangents.Length] : new Vector4[0]);
		}
		SetRotatedPositions(meshVertices, meshNormals, meshTangents);
		mesh.vertices = meshVertices;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
		mesh.uv = tk2dSpriteDefinition.uvs;
		mesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
	}

	protected override void UpdateGeometry()
	{
		if (mesh == null)
		{
			return;
		}
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[spriteId];
		if (meshVertices == null || meshVertices.Length != tk2dSpriteDefinition.positions.Length)
		{
			meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
			meshNormals = ((tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length > 0) ? new Vector3[tk2dSpriteDefinition.normals.Length] : new Vector3[0]);
			meshTangents = ((tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length > 0) ? new Vector4[tk2dSpriteDefinition.tangents.Length] : new Vector4[0]);
			meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		}
		SetRotatedPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		// Cleared before assigning so old triangle indices never refer to vertices beyond a
		// shorter new vertex array; triangles are set last for the same reason.
		mesh.Clear();
		mesh.vertices = meshVertices;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
		mesh.colors32 = meshColors;
		mesh.uv = tk2dSpriteDefinition.uvs;
		mesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		mesh.triangles = tk2dSpriteDefinition.indices;
	}

	protected override int GetCurrentVertexCount()
	{
		// Zero before the first Build.
		if (meshVertices == null)
		{
			return 0;
		}
		return meshVertices.Length;
	}

	/// <summary>
	/// Allocates fresh arrays from the definition and creates the mesh if needed, then fills them,
	/// applies the material and builds the collider.
	/// </summary>
	public override void Build()
	{
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[spriteId];
		meshVertices = new Vector3[tk2dSpriteDefinition.positions.Length];
		meshColors = new Color32[tk2dSpriteDefinition.positions.Length];
		meshNormals = new Vector3[0];
		meshTangents = new Vector4[0];
		if (tk2dSpriteDefinition.normals != null && tk2dSpriteDefinition.normals.Length > 0)
		{
			meshNormals = new Vector3[tk2dSpriteDefinition.normals.Length];
		}
		if (tk2dSpriteDefinition.tangents != null && tk2dSpriteDefinition.tangents.Length > 0)
		{
			meshTangents = new Vector4[tk2dSpriteDefinition.tangents.Length];
		}
		SetRotatedPositions(meshVertices, meshNormals, meshTangents);
		SetColors(meshColors);
		if (mesh == null)
		{
			mesh = new Mesh();
			mesh.hideFlags = HideFlags.DontSave;
			GetComponent<MeshFilter>().mesh = mesh;
		}
		mesh.Clear();
		mesh.vertices = meshVertices;
		mesh.normals = meshNormals;
		mesh.tangents = meshTangents;
		mesh.colors32 = meshColors;
		mesh.uv = tk2dSpriteDefinition.uvs;
		mesh.triangles = tk2dSpriteDefinition.indices;
		mesh.bounds = tk2dBaseSprite.AdjustedMeshBounds(GetBounds(), renderLayer);
		UpdateMaterial();
		CreateCollider();
	}

	protected void SetRotatedPositions(Vector3[] positions, Vector3[] normals, Vector4[] tangents)
	{
		// Each vertex is rotated about Z, then by the 41.41-degree default tilt about X; x and y
		// come from the result and z from the unrotated position, each scaled by _scale.
		Quaternion rotation = Quaternion.AngleAxis(degreesPerSecond * Time.time + phase, Vector3.forward);
		tk2dSpriteDefinition tk2dSpriteDefinition = collectionInst.spriteDefinitions[spriteId];
		int numVertices = GetNumVertices();
		for (int i = 0; i < numVertices; i++)
		{
			Vector3 rotated = tilt * rotation * tk2dSpriteDefinition.positions[i];
			positions[i].x = rotated.x * _scale.x;
			positions[i].y = rotated.y * _scale.y;
			positions[i].z = tk2dSpriteDefinition.positions[i].z * _scale.z;
		}
		// Normals and tangents are copied unrotated, and when present they must hold at least
		// GetNumVertices entries.
		if (normals.Length > 0)
		{
			for (int j = 0; j < numVertices; j++)
			{
				normals[j] = tk2dSpriteDefinition.normals[j];
			}
		}
		if (tangents.Length > 0)
		{
			for (int k = 0; k < numVertices; k++)
			{
				tangents[k] = tk2dSpriteDefinition.tangents[k];
			}
		}
	}
}
