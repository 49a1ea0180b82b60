/*
 * Holds the vertex, UV, colour and triangle lists for one edge highlight mesh, which
 * HexMeshGrid.CreateHighlightLayer fills. UpdateMesh uploads all four lists. SetAlpha rewrites
 * only the colours' alpha and uploads just the colours. Both restore the renderer's previous
 * enabled state, so a hidden layer stays hidden. The mesh is destroyed along with the component.
 */
using UnityEngine;

public class HexMeshGridHighlightLayer : ELNERO_MonoBehaviour
{
    public Mesh mesh;
    public ELNERO_List<Vector3> vertices = new ELNERO_List<Vector3>();
    public ELNERO_List<Vector2> uv = new ELNERO_List<Vector2>();
    public ELNERO_List<Color32> colors = new ELNERO_List<Color32>();
    public ELNERO_List<int> triangles = new ELNERO_List<int>();

    public void UpdateMesh()
    {
        var prevEnabled = GetComponent<Renderer>().enabled;
        GetComponent<Renderer>().enabled = false;
        // Clears the mesh first so old triangles never refer to vertices from a shorter list.
        mesh.Clear();
        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.colors32 = colors.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateBounds();
        mesh.Optimize();
        GetComponent<Renderer>().enabled = prevEnabled;
    }

    public void SetAlpha(float alpha)
    {
        // E.g. 0.5 gives 127. The same alpha goes to every vertex, while each vertex's RGB is
        // kept.
        byte aByte = (byte)(alpha * 255f);
        for (int i = 0, imax = colors.Count; i < imax; i++)
        {
            Color32 color = colors[i];
            color.a = aByte;
            colors[i] = color;
        }

        var prevEnabled = GetComponent<Renderer>().enabled;
        GetComponent<Renderer>().enabled = false;
        mesh.colors32 = colors.ToArray();
        GetComponent<Renderer>().enabled = prevEnabled;
    }

    void OnDestroy()
    {
        if (mesh != null)
        {
            DestroyImmediate(mesh);
        }
    }
}
