// Vectrosity stand-in: VectorLine keeps its points, colour, width, material, sorting and active state; Draw3D draws nothing.
using UnityEngine;

namespace Vectrosity
{
	public class VectorLine
	{
		// The layer and camera that 3D lines would be drawn with.
		public static int vectorLayer3D;
		private static Camera camera3D;

		public string name;
		public Vector3[] points3;
		public LineType lineType;
		public Joins joins;
		public Material material;
		public float lineWidth;
		public float textureScale;
		public int sortingLayerID;
		public int sortingOrder;
		public bool active = true;

		private Color lineColor = Color.white;

		public VectorLine(string name, Vector3[] points, Color color, Material material, float width, LineType lineType, Joins joins)
		{
			this.name = name;
			points3 = points;
			lineColor = color;
			this.material = material;
			lineWidth = width;
			this.lineType = lineType;
			this.joins = joins;
		}

		public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
			: this(name, points, Color.white, material, width, lineType, joins)
		{
		}

		public Color color
		{
			get { return lineColor; }
			set { lineColor = value; }
		}

		public static void SetCamera3D(Camera camera)
		{
			camera3D = camera;
		}

		public void SetColor(Color color)
		{
			lineColor = color;
		}

		// Fills the line's points with a Catmull-Rom curve through the given points (end points included).
		public void MakeSpline(Vector3[] splinePoints)
		{
			if (points3 == null || points3.Length == 0 || splinePoints == null || splinePoints.Length == 0) {
				return;
			}
			int count = points3.Length;
			int sections = splinePoints.Length - 1;
			for (int i = 0; i < count; i++) {
				if (sections == 0) {
					points3[i] = splinePoints[0];
					continue;
				}
				float t = count == 1 ? 0f : (float)i / (count - 1) * sections;
				int s = Mathf.Min((int)t, sections - 1);
				float u = t - s;
				Vector3 p0 = splinePoints[Mathf.Max(s - 1, 0)];
				Vector3 p1 = splinePoints[s];
				Vector3 p2 = splinePoints[s + 1];
				Vector3 p3 = splinePoints[Mathf.Min(s + 2, sections)];
				float u2 = u * u;
				float u3 = u2 * u;
				points3[i] = 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
			}
		}

		// Nothing is rendered.
		public void Draw3D()
		{
		}
	}
}
