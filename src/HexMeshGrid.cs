/*
 * Builds one mesh holding a rows by columns grid of flat hexes, each made of a centre vertex, six
 * corners and six fan triangles. A hex's look is chosen by moving its vertices' UV y to one row of
 * the material's texture, plus a vertex colour. Awake reads the style count from the texture
 * height and calls Create, which allocates the vertex, UV, colour and triangle arrays. SetStyle,
 * GetHexCentre and CreateHighlightLayer all index those arrays, so they need Create to have run.
 * Highlight layers are separate child meshes: quads laid along chosen hex edges, optionally kept
 * in a pool for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class HexMeshGrid : ELNERO_MonoBehaviour
{
    public int rows = 3;
    public int columns = 3;
    public float size = 1f;
    /// <summary>
    /// The texture row every hex starts with; Create and Clear clamp it into 0..styleCount-1.
    /// </summary>
    public int startStyle;
    public Color32 basicColor = Color.white;
    public Material highlightMaterial;

    /// <summary>
    /// Template for one hex of radius 1: centre first, then corners clockwise from the upper left,
    /// scaled by size when placed.
    /// </summary>
    public static readonly Vector3[] singleHexVertices;
    public static readonly Vector2[] singleHexUv;
    public static readonly int[] singleHexTriangles;

    private Mesh mesh;
    private Vector3[] vertices;
    private Vector2[] uv;
    private Color32[] color;
    private int[] triangles;

    /// <summary>
    /// Number of style rows; stays 1 when there is no texture, and Awake sets it to the texture
    /// height, one pixel row per style.
    /// </summary>
    private int styleCount = 1;
    private int highlightStyleCount = 1;
    /// <summary>
    /// Only layers made with usePool are kept here; ClearHighlightLayers hides them and
    /// CreateHighlightLayer reuses hidden ones.
    /// </summary>
    private List<GameObject> highlightLayers = new List<GameObject>();

    public Bounds bounds
    {
        get
        {
            // Empty bounds until Create has built the mesh.
            return mesh != null ? mesh.bounds : new Bounds();
        }
    }

    static HexMeshGrid()
    {
        Vector2 singleX = new Vector2(1f, 0f);

        float height = 1f;
        float width = height * Mathf.Sqrt(3) / 2;
        float half_width = height * 0.5f;
        float half_height = height * 1.0f;

        singleHexVertices = new Vector3[]
        {
            new Vector3 (0f, 0f, 0f),
            new Vector3 (-half_width, width, 0f),
            new Vector3 (half_width, width, 0f),
            new Vector3 (half_height, 0f, 0f),
            new Vector3 (half_width, -width, 0f),
            new Vector3 (-half_width, -width, 0f),
            new Vector3 (-half_height, 0f, 0f),
        };

        // UV x is 0 at the centre and 1 at every corner; UV y is overwritten per hex with its
        // style row.
        singleHexUv = new Vector2[] {
            new Vector2 (0f, 0f),
            singleX, singleX, singleX,
            singleX, singleX, singleX,
        };
        // Fan triangle k joins the centre to corners k+1 and k+2 (wrapping to 1), so entries 1 and
        // 2 of triangle k are the endpoints of edge k+1; CreateHighlightLayer relies on this.
        singleHexTriangles = new int[]
        {
            0, 1, 2,
            0, 2, 3,
            0, 3, 4,
            0, 4, 5,
            0, 5, 6,
            0, 6, 1,
        };
    }

    protected override void Awake()
    {
        base.Awake();

        if(GetComponent<Renderer>() != null &&
            GetComponent<Renderer>().material != null &&
            GetComponent<Renderer>().material.mainTexture != null)
        {
            styleCount = GetComponent<Renderer>().material.mainTexture.height;
        }
        if(highlightMaterial != null && highlightMaterial.mainTexture != null)
        {
            highlightStyleCount = highlightMaterial.mainTexture.height;
        }

        Create();
    }

    /// <summary>
    /// Rebuilds only when the size changes; note the parameter order is columns then rows.
    /// </summary>
    public void SetSize(int columns, int rows)
    {
        if (this.columns != columns || this.rows != rows)
        {
            this.columns = columns;
            this.rows = rows;
            Create();
        }
    }

    /// <summary>
    /// hex is an internal grid position: x is the column, y the row; both are rounded when used.
    /// </summary>
    public struct HexStyle
    {
        public Vector2 hex;
        public int style;
        public Color32 color;

        public HexStyle(Vector2 coords, int style, Color color)
        {
            this.hex = coords;
            this.style = style;
            this.color = color;
        }

        public HexStyle(AxialHexCoord coords, int style, Color color)
        {
            this.hex = HexMeshGrid.ConvertAxialCoordinatesToInternal(coords);
            this.style = style;
            this.color = color;
        }
    }

    /// <summary>
    /// Marks one edge (1 to 6) of one hex, with a row of the highlight texture as style.
    /// </summary>
    public struct BorderHex
    {
        public Vector2 hex;
        public HexEdge edge;
        public int style;

        public BorderHex(Vector2 coords, HexEdge edge, int style)
        {
            this.hex = coords;
            this.edge = edge;
            this.style = style;
        }

        public BorderHex(AxialHexCoord coords, HexEdge edge, int style)
        {
            this.hex = HexMeshGrid.ConvertAxialCoordinatesToInternal(coords);
            this.edge = edge;
            this.style = style;
        }
    }

    /// <summary>
    /// Row indices for grid styles and highlight styles; the fight effect passes 7 as a literal
    /// border style.
    /// </summary>
    public const int PLAIN_STYLE = 0;
    public const int OWNED_STYLE = 1;
    public const int HOME_1_STYLE = 2;
    public const int HOME_2_STYLE = 3;

    public const int DWARVES_OUTSIDE_HIGHLIGHT = 1;
    public const int HUMANS_OUTSIDE_HIGHLIGHT = 2;
    public const int TEGU_OUTSIDE_HIGHLIGHT = 3;
    public const int DWARVES_INSIDE_HIGHLIGHT = 4;
    public const int HUMANS_INSIDE_HIGHLIGHT = 5;
    public const int TEGU_INSIDE_HIGHLIGHT = 6;
    public const int WHITE_FIGHT_HIGHLIGHT = 7;

    /// <summary>
    /// Index 0 is HexEdge.None. Entry k is the unit direction of edge k from its first corner to
    /// its second, going clockwise: edge 1 runs from corner (-0.5, 0.87) to (0.5, 0.87), giving (1,
    /// 0).
    /// </summary>
    public static readonly Vector3[] edgeDirections = new Vector3[]
    {
        Vector3.zero,
        new Vector3(1.0f, 0.0f, 0.0f),
        new Vector3(0.5f, -Mathf.Sqrt(3.0f)/2.0f, 0.0f),
        new Vector3(-0.5f, -Mathf.Sqrt(3.0f)/2.0f, 0.0f),
        new Vector3(-1.0f, 0.0f, 0.0f),
        new Vector3(-0.5f,  Mathf.Sqrt(3.0f)/2.0f, 0.0f),
        new Vector3(0.5f,  Mathf.Sqrt(3.0f)/2.0f, 0.0f),
    };

    private void Create()
    {
        // E.g. a 3x3 grid gives 9 hexes, 63 vertices and 162 triangle indices.
        int count = rows * columns;
        int vertexCount = count * singleHexVertices.Length;
        vertices = new Vector3[vertexCount];
        uv = new Vector2[vertexCount];
        color = new Color32[vertexCount];
        triangles = new int[count * singleHexTriangles.Length];

        int currentTriangle = 0;

        // Setup vertices
        float singleHexWidth = 1.5f * size;
        float singleHexHeight = size * Mathf.Sqrt(3);
        float singleHexHalfHeight = singleHexHeight / 2f;
        // The centre of a texture row: style s of n rows maps to (s + 0.5) / n, e.g. style 2 of 4
        // gives 0.625.
        float globalUvY = (Mathf.Clamp(startStyle, 0, styleCount - 1) + 0.5f) / (float)styleCount;

        // Offsets the grid so it sits roughly centred on the object. Since x steps forward before
        // each hex is placed, column c lands at x = 1.5 * size * (c + 1 - columns / 2).
        Vector3 globalOffset = new Vector3(-singleHexWidth * (float)columns / 2.0f, singleHexHeight * (float)rows / 2.0f);

        Vector3 hexLocation = Vector3.zero;

        for (int row = 0; row < rows; ++row)
        {
            // x is reset for each row and then the offset is added back, so every row starts from
            // the same left edge.
            hexLocation.y = -row * singleHexHeight;
            hexLocation.x = 0;
            hexLocation += globalOffset;

            for (int col = 0; col < columns; ++col)
            {
                int singleHexStartIndex = (row * columns + col) * singleHexVertices.Length;
                hexLocation.x += singleHexWidth;

                for (int vertex = 0; vertex < singleHexVertices.Length; ++vertex)
                {
                    Vector3 localPos = (size * singleHexVertices[vertex]) + hexLocation;
                    if (col % 2 == 1)
                    {
                        localPos.y += singleHexHalfHeight;
                    }

                    Vector2 localUV = singleHexUv[vertex];
                    localUV.y = globalUvY;

                    vertices[singleHexStartIndex + vertex] = localPos;
                    uv[singleHexStartIndex + vertex] = localUV;
                    color[singleHexStartIndex + vertex] = new Color32 (basicColor.r, basicColor.g, basicColor.b, basicColor.a);
                }

                for (int tri = 0; tri < singleHexTriangles.Length; ++tri)
                {
                    triangles[currentTriangle] = singleHexTriangles[tri] + singleHexStartIndex;
                    ++currentTriangle;
                }
            }
        }

        // Setup the mesh
        MeshFilter mf = NGUITools.AddMissingComponent<MeshFilter>(gameObject);
        MeshRenderer mr = NGUITools.AddMissingComponent<MeshRenderer>(gameObject);
        // The mesh is made once and reused, so SetSize rebuilds the same mesh object in place.
        if (mesh == null) {
            mesh = new Mesh();
            mf.mesh = mesh;
        }
        mr.enabled = false;
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.colors32 = color;
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        mesh.Optimize();
        mr.enabled = true;
    }

    /// <summary>
    /// Puts every hex back to startStyle and basicColor without moving vertices; if no mesh exists
    /// yet, it builds one instead.
    /// </summary>
    public void Clear()
    {
        if (mesh != null)
        {
            float globalUvY = (Mathf.Clamp(startStyle, 0, styleCount - 1) + 0.5f) / (float)styleCount;
            for (int row = 0; row < rows; ++row)
            {
                for (int col = 0; col < columns; ++col)
                {
                    int singleHexStartIndex = (row * columns + col) * singleHexVertices.Length;
                    for (int vertex = 0; vertex < singleHexVertices.Length; ++vertex)
                    {
                        Vector2 localUV = singleHexUv[vertex];
                        localUV.y = globalUvY;
                        uv[singleHexStartIndex + vertex] = localUV;
                        color[singleHexStartIndex + vertex] = new Color32(basicColor.r, basicColor.g, basicColor.b, basicColor.a);
                    }
                }
            }
            gameObject.GetComponent<Renderer>().enabled = false;
            mesh.uv = uv;
            mesh.colors32 = color;
            mesh.Optimize();
            gameObject.GetComponent<Renderer>().enabled = true;
        }
        else
        {
            Create();
        }
    }

    public Vector3 GetHexCentre(Vector2 hex)
    {
        // The first vertex of a hex is its centre, in the grid's local space; an index outside the
        // vertex array returns Vector3.zero.
        int singleHexStartIndex = ((Mathf.RoundToInt(hex.y) * columns) + Mathf.RoundToInt(hex.x)) * singleHexVertices.Length;
        if(singleHexStartIndex < 0 || singleHexStartIndex >= vertices.Length)
        {
            return Vector3.zero;
        }
        return vertices[singleHexStartIndex];
    }

    public Vector3 GetHexCentre(AxialHexCoord hex)
    {
        return GetHexCentre(HexMeshGrid.ConvertAxialCoordinatesToInternal(hex));
    }

    /// <summary>
    /// Maps axial (q, r) to (column, row) as x = q, y = -(r + (q - (q &amp; 1)) / 2). E.g. q 3, r
    /// -1 gives (3, 0), and q 2, r -3 gives (2, 2).
    /// </summary>
    private static Vector2 ConvertAxialCoordinatesToInternal(AxialHexCoord coord)
    {
        int u = coord.Q;
        int v = coord.R;
        return new Vector2(u, -(v + (u - ((u) & 1)) / 2));
    }

    public void SetStyle(int row, int col, int style, Color hexColor)
    {
        SetStyle(row, col, style, hexColor, true);
    }

    public void SetStyle(int row, int col, int style, Color hexColor, bool immediate)
    {
        // Row and column are swapped into the (column, row) layout of HexStyle.
        SetStyle(new HexStyle(new Vector2(col, row), style, hexColor), immediate);
    }

    /// <summary>
    /// A hex or style outside the grid is ignored without error. The style writes UV y and colour
    /// into all seven vertices. If immediate is false, only the arrays change and the caller must
    /// upload them later, as SetStyles does.
    /// </summary>
    public void SetStyle(HexStyle style, bool immediate)
    {
        int row = Mathf.RoundToInt(style.hex.y);
        int col = Mathf.RoundToInt(style.hex.x);
        if (row < 0 || row >= rows || col < 0 || col >= columns ||
            style.style < 0 || style.style >= styleCount)
        {
            return;
        }

        float globalUvY = (style.style + 0.5f) / (float)styleCount;
        int singleHexStartIndex = (row * columns + col) * singleHexVertices.Length;
        for (int vertex = 0; vertex < singleHexVertices.Length; ++vertex)
        {
            Vector2 localUV = uv[singleHexStartIndex + vertex];
            localUV.y = globalUvY;
            uv[singleHexStartIndex + vertex] = localUV;
            color[singleHexStartIndex + vertex] = style.color;
        }
        if (immediate)
        {
            gameObject.GetComponent<Renderer>().enabled = false;
            mesh.uv = uv;
            mesh.colors32 = color;
            gameObject.GetComponent<Renderer>().enabled = true;
        }
    }

    public void SetStyles(HexStyle[] styles)
    {
        SetStyles(styles, styles.Length);
    }

    /// <summary>
    /// Applies count styles from the front of the array, then uploads UVs and colours once instead
    /// of once per hex.
    /// </summary>
    public void SetStyles(HexStyle[] styles, int count)
    {
        for (int i = 0; i < count; ++i)
        {
            SetStyle(styles[i], false);
        }
        gameObject.GetComponent<Renderer>().enabled = false;
        mesh.uv = uv;
        mesh.colors32 = color;
        gameObject.GetComponent<Renderer>().enabled = true;
    }

    public void CreateHighlightLayer(BorderHex[] borders, Color color)
    {
        CreateHighlightLayer(borders, color, true);
    }

    /// <summary>
    /// Each BorderHex becomes one quad straddling its edge. The corners at each end are offset
    /// along the joint with the previous or next border, so the borders should form an ordered
    /// loop: the previous and next indices wrap around the array.
    /// </summary>
    public HexMeshGridHighlightLayer CreateHighlightLayer(BorderHex[] borders, Color color, bool usePool)
    {
        int minStyle = int.MaxValue;
        HexMeshGridHighlightLayer newLayer = null;
        if(usePool)
        {
            // Takes the first inactive pooled layer and empties its lists, so it is rebuilt from
            // scratch.
            for(int i = 0; i < highlightLayers.Count; i++)
            {
                if(!highlightLayers[i].activeSelf)
                {
                    newLayer = highlightLayers[i].GetComponent<HexMeshGridHighlightLayer>();
                    newLayer.vertices.Clear();
                    newLayer.uv.Clear();
                    newLayer.colors.Clear();
                    newLayer.triangles.Clear();
                    newLayer.gameObject.SetActive(true);
                    break;
                }
            }
        }
        if (newLayer == null)
        {
            GameObject newLayerObject = new GameObject("highlightLayer");
            newLayerObject.transform.parent = transform;
            newLayerObject.transform.LocalPRSReset();
            MeshFilter mf = newLayerObject.AddComponent<MeshFilter>();
            MeshRenderer mr = newLayerObject.AddComponent<MeshRenderer>();
            newLayer = newLayerObject.AddComponent<HexMeshGridHighlightLayer>();
            mr.sharedMaterial = highlightMaterial;
            mf.mesh = new Mesh();
            // Outside edit mode the layer keeps the filter's mesh; in edit mode it keeps
            // sharedMesh.
            if (!Singleton<QuestMap>.Instance.InEditMode)
            {
                newLayer.mesh = mf.mesh;
            }
            else
            {
                newLayer.mesh = mf.sharedMesh;
            }
            if(usePool)
            {
                highlightLayers.Add(newLayerObject);
            }
        }

        ELNERO_List<Vector3> vertices = newLayer.vertices;
        ELNERO_List<Vector2> uv = newLayer.uv;
        ELNERO_List<Color32> colors = newLayer.colors;
        ELNERO_List<int> triangles = newLayer.triangles;

        // Each border adds 4 vertices and 2 triangles.
        int newVertexCount = 4 * borders.Length;
        int newTriangleSetCount = 2 * borders.Length;
        uv.Reserve(newVertexCount);
        vertices.Reserve(newVertexCount);
        colors.Reserve(newVertexCount);
        triangles.Reserve(3 * newTriangleSetCount);

        Color32 color32 = color;

        HexEdge prevDir = HexEdge.None;
        HexEdge nextDir = HexEdge.None;
        for (int i = 0; i < borders.Length; ++i)
        {
            // Neighbouring borders wrap around, so the first border joins the last and the last
            // joins the first.
            BorderHex prevBorder = borders[(i + borders.Length - 1) % borders.Length];
            BorderHex nextBorder = borders[(i + 1) % borders.Length];
            BorderHex border = borders[i];

            // Only the first pass takes prevDir from the last border; after that it carries the
            // previous border's edge.
            if(prevDir == HexEdge.None)
            {
                prevDir = prevBorder.edge;
            }

            Vector2 u = border.hex;
            // This is a hex index, not a vertex index; times 18 it gives the hex's first fan
            // triangle.
            int singleHexStartIndex = (Mathf.RoundToInt(u.y) * columns + Mathf.RoundToInt(u.x));
            int triangleStart = singleHexStartIndex * singleHexTriangles.Length;
            int color32Index = vertices.Count;
            HexEdge dir = border.edge;
            int style = border.style;
            if (style < minStyle)
            {
                minStyle = style;
            }

            nextDir = nextBorder.edge;

            int internalTriangle = triangleStart + (((int)dir - 1) * 3);
            Vector3 p1 = this.vertices[this.triangles[internalTriangle + 1]];
            Vector3 p2 = this.vertices[this.triangles[internalTriangle + 2]];

            Vector3 sharedEdge = edgeDirections[(int)dir];
            // Rotating the clockwise edge direction by 90° clockwise points toward the hex centre,
            // so the "+offset" vertices lie inside the hex and the "-offset" ones outside.
            Vector3 dir2orthogonal = new Vector3(sharedEdge.y, -sharedEdge.x, sharedEdge.z).normalized;

            Vector3 newEdgeDirInit = edgeDirections[(int)prevDir];
            Vector3 newEdgeDirTerm = edgeDirections[(int)nextDir];
            // Each half offset is size / 2 along the bend between two edges, flipped if needed to
            // point inward. In a full ring of six edges the inner corner lands halfway to the
            // centre: corner (-0.5, 0.87) gets offset (0.25, -0.43), giving (-0.25, 0.43).
            Vector3 dir1offset = (sharedEdge - newEdgeDirInit).normalized * 0.5f * size;
            Vector3 dir3offset = (newEdgeDirTerm - sharedEdge).normalized * 0.5f * size;

            if (Vector3.Dot(dir1offset, dir2orthogonal) < 0.0f)
            {
                dir1offset = -dir1offset;
            }
            if (Vector3.Dot(dir3offset, dir2orthogonal) < 0.0f)
            {
                dir3offset = -dir3offset;
            }

            // Inner vertices get UV x 0 and outer vertices UV x 1, on the centre of the style's
            // row in the highlight texture.
            float uvy = (style + 0.5f) / (float)highlightStyleCount;

            vertices.Add(p1 + dir1offset);
            vertices.Add(p2 + dir3offset);
            vertices.Add(p1 - dir1offset);
            vertices.Add(p2 - dir3offset);

            uv.Add(new Vector2(0.0f, uvy));
            uv.Add(new Vector2(0.0f, uvy));
            uv.Add(new Vector2(1.0f, uvy));
            uv.Add(new Vector2(1.0f, uvy));

            colors.Add(color32);
            colors.Add(color32);
            colors.Add(color32);
            colors.Add(color32);

            triangles.Add(color32Index);
            triangles.Add(color32Index + 2);
            triangles.Add(color32Index + 3);
            triangles.Add(color32Index + 3);
            triangles.Add(color32Index + 1);
            triangles.Add(color32Index);

            prevDir = dir;
        }

        newLayer.UpdateMesh();

        // Moves the layer toward the camera by 0.01 per style step of its lowest style, e.g. -0.07
        // for style 7, so higher styles sit in front.
        newLayer.transform.localPosition = new Vector3(0.0f, 0.0f, -0.01f * minStyle);
        return newLayer;
    }

    /// <summary>
    /// Only pooled layers are hidden; they stay alive for reuse, and unpooled layers are left
    /// alone.
    /// </summary>
    public void ClearHighlightLayers()
    {
        for(int i = 0; i < highlightLayers.Count; i++)
        {
            highlightLayers[i].SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (mesh != null)
        {
            DestroyImmediate(mesh);
        }
    }
}
