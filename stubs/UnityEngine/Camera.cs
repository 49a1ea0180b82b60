// UnityEngine stand-in: Camera keeps its settings, renders nothing and does the screen/viewport/world conversions; GeometryUtility builds its frustum planes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;

		public bool orthographic { get; set; }

		public float fieldOfView { get; set; } = 60f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public int eventMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public RenderTexture targetTexture { get; set; }

		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public bool useOcclusionCulling { get; set; } = true;

		public static Camera main
		{
			get
			{
				foreach (Camera c in Cameras()) {
					if (c.CompareTag("MainCamera")) {
						return c;
					}
				}
				return null;
			}
		}

		public static Camera current
		{
			get { return null; }
		}

		public static Camera[] allCameras
		{
			get { return Cameras().ToArray(); }
		}

		public static int allCamerasCount
		{
			get { return Cameras().Count; }
		}

		static List<Camera> Cameras()
		{
			List<Camera> list = new List<Camera>();
			foreach (GameObject go in Scene.AllObjects()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				foreach (Component c in go.components) {
					Camera cam = c as Camera;
					if (cam != null && cam.enabled) {
						list.Add(cam);
					}
				}
			}
			list.Sort((a, b) => a.depth.CompareTo(b.depth));
			return list;
		}

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		/// <summary>
		/// Setting aspect is ignored in this stub and ResetAspect does nothing. Unity keeps a set
		/// aspect until ResetAspect, but here aspect always follows pixelRect, giving 1 when the
		/// height is 0.
		/// </summary>
		public float aspect
		{
			get
			{
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { }
		}

		public void Render()
		{
		}

		public void ResetAspect()
		{
		}

		// Half size of the view at distance z along the camera's forward axis.
		void HalfExtents(float z, out float halfW, out float halfH)
		{
			if (orthographic) {
				halfH = orthographicSize;
			} else {
				halfH = z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
			}
			halfW = halfH * aspect;
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfW, halfH;
			HalfExtents(position.z, out halfW, out halfH);
			Vector3 local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
			return EngineMath.Add(transform.position, EngineMath.Rotate(transform.rotation, local));
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = EngineMath.Rotate(EngineMath.Inverse(transform.rotation), EngineMath.Sub(position, transform.position));
			float halfW, halfH;
			HalfExtents(local.z, out halfW, out halfH);
			float x = halfW != 0f ? local.x / halfW : 0f;
			float y = halfH != 0f ? local.y / halfH : 0f;
			return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width != 0f ? (position.x - p.x) / p.width : 0f, p.height != 0f ? (position.y - p.y) / p.height : 0f, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic) {
				return new Ray(near, transform.forward);
			}
			return new Ray(near, EngineMath.Sub(near, transform.position));
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near, far; normals point into the view volume.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Vector3 n00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.nearClipPlane));
			Vector3 n11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.nearClipPlane));
			Vector3 f00 = camera.ViewportToWorldPoint(new Vector3(0f, 0f, camera.farClipPlane));
			Vector3 f10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, camera.farClipPlane));
			Vector3 f01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, camera.farClipPlane));
			Vector3 f11 = camera.ViewportToWorldPoint(new Vector3(1f, 1f, camera.farClipPlane));
			Vector3 n10 = camera.ViewportToWorldPoint(new Vector3(1f, 0f, camera.nearClipPlane));
			Vector3 n01 = camera.ViewportToWorldPoint(new Vector3(0f, 1f, camera.nearClipPlane));
			Vector3 fwd = camera.transform.forward;
			return new Plane[] {
				Through(n00, n01, f00, n11),
				Through(n10, f10, n11, n00),
				Through(n00, f00, n10, n11),
				Through(n01, n11, f01, n00),
				new Plane(fwd, n00),
				new Plane(EngineMath.Mul(fwd, -1f), f00)
			};
		}

		// The plane through a, b, c facing the inside point.
		static Plane Through(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
		{
			Vector3 u = EngineMath.Sub(b, a);
			Vector3 v = EngineMath.Sub(c, a);
			Vector3 n = EngineMath.Normalize(new Vector3(u.y * v.z - u.z * v.y, u.z * v.x - u.x * v.z, u.x * v.y - u.y * v.x));
			if (EngineMath.Dot(n, EngineMath.Sub(inside, a)) < 0f) {
				n = EngineMath.Mul(n, -1f);
			}
			return new Plane(n, a);
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes) {
				Vector3 n = p.normal;
				Vector3 c = bounds.center;
				Vector3 e = bounds.extents;
				float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
				if (EngineMath.Dot(n, c) + p.distance + r < 0f) {
					return false;
				}
			}
			return true;
		}
	}
}
