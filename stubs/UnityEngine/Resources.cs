// UnityEngine stand-in: Resources, text assets read from src/Resources by name; a missing prefab, texture or sound is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

		internal static void ClearCache()
		{
			cache.Clear();
		}

		static string Root
		{
			get { return Path.Combine(Application.dataPath, "Resources"); }
		}

		// The text file for a Resources path: exact relative path first, else the first file with that bare name.
		static string FindTextFile(string path)
		{
			string root = Root;
			if (!Directory.Exists(root)) {
				return null;
			}
			string rel = path.Replace('\\', '/').Trim('/');
			foreach (string ext in textExtensions) {
				string candidate = Path.Combine(root, rel + ext);
				if (File.Exists(candidate)) {
					return candidate;
				}
			}
			// Falling back to a file of the same name in any folder is looser than Unity, which
			// needs the path under Resources.
			string bare = Path.GetFileName(rel);
			foreach (string file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)) {
				if (Path.GetFileNameWithoutExtension(file) == bare && Array.IndexOf(textExtensions, Path.GetExtension(file).ToLowerInvariant()) >= 0) {
					return file;
				}
			}
			return null;
		}

		public static Object Load(string path)
		{
			return Load(path, null);
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) {
				return null;
			}
			string key = path + "|" + (systemTypeInstance == null ? "" : systemTypeInstance.FullName);
			Object cached;
			if (cache.TryGetValue(key, out cached) && Object.IsAlive(cached)) {
				return cached;
			}
			Object result = null;
			if (systemTypeInstance == null || systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) {
				string file = FindTextFile(path);
				if (file != null) {
					result = new TextAsset(File.ReadAllBytes(file));
					result.name = Path.GetFileNameWithoutExtension(file);
				}
			}
			if (result == null) {
				// Where Unity returns null for a missing asset, this stub returns a blank
				// placeholder of the requested type, or a GameObject when no type is given; only a
				// TextAsset request stays null.
				result = Placeholder(path, systemTypeInstance ?? typeof(GameObject));
			}
			if (result != null) {
				cache[key] = result;
			}
			return result;
		}

		internal static Object Placeholder(string path, Type type)
		{
			string name = Path.GetFileName(path.Replace('\\', '/'));
			if (type == typeof(TextAsset)) {
				return null;
			}
			if (type == typeof(GameObject) || type == typeof(Object)) {
				return Template(name);
			}
			if (typeof(Component).IsAssignableFrom(type)) {
				GameObject go = Template(name);
				return go.AddComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type)) {
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				so.name = name;
				return so;
			}
			if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) {
				return null;
			}
			Object o = type == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		// A prefab-like asset: not in the scene, never active, receives no messages; Instantiate gives live copies.
		static GameObject Template(string name)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			Scene.Unregister(go);
			return go;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			Object[] all = LoadAll(path, typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) {
				result[i] = (T)all[i];
			}
			return result;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string dir = Path.Combine(Root, path.Replace('\\', '/').Trim('/'));
			// Only text files are found here, and only when the type admits TextAsset; Unity
			// returns assets of every matching type.
			if (Directory.Exists(dir) && systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) {
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) {
					if (Array.IndexOf(textExtensions, Path.GetExtension(file).ToLowerInvariant()) < 0) {
						continue;
					}
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					found.Add(asset);
				}
			}
			return found.ToArray();
		}

		public static void UnloadAsset(Object assetToUnload)
		{
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return AsyncOperation.Completed();
		}
	}
}
