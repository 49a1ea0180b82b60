// UnityEngine stand-in: TextAsset, ScriptableObject and AssetBundle (a bundle is read as a zip archive of named entries: text assets, the project's prefabs by name, ScriptableObjects by class name, with the fields their JSON sets).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset()
		{
			data = new byte[0];
		}

		internal TextAsset(byte[] data)
		{
			this.data = data ?? new byte[0];
		}

		public string text
		{
			get
			{
				int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, start, data.Length - start);
			}
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			SerializedFields.ApplyDefaults(so);
			so.SendMessageToSelf("Awake");
			so.SendMessageToSelf("OnEnable");
			return so;
		}

		public static ScriptableObject CreateInstance(string className)
		{
			foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) {
				Type t = asm.GetType(className);
				if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) {
					return CreateInstance(t);
				}
			}
			Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
			return null;
		}

		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		void SendMessageToSelf(string message)
		{
			for (Type t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType) {
				MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) {
					try {
						m.Invoke(this, null);
					} catch (TargetInvocationException e) {
						Debug.LogException(e.InnerException ?? e);
					}
					return;
				}
			}
		}
	}

	public class AssetBundle : Object
	{
		readonly Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, string> kinds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		string mainAssetName;

		// Entries of a zip archive, keyed by file name with and without extension; the first entry is the main asset.
		// A .prefab entry is the project's prefab of that name, an .asset entry the ScriptableObject class its text names,
		// with the fields that the JSON after the name sets, any other entry a text asset.
		internal static AssetBundle FromBytes(byte[] data, string name)
		{
			AssetBundle bundle = new AssetBundle();
			bundle.name = name;
			try {
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read)) {
					foreach (ZipArchiveEntry entry in zip.Entries) {
						if (entry.FullName.EndsWith("/")) {
							continue;
						}
						MemoryStream ms = new MemoryStream();
						using (Stream s = entry.Open()) {
							s.CopyTo(ms);
						}
						string bare = Path.GetFileNameWithoutExtension(entry.Name);
						bundle.entries[entry.Name] = ms.ToArray();
						bundle.entries[bare] = ms.ToArray();
						bundle.kinds[entry.Name] = bundle.kinds[bare] = Path.GetExtension(entry.Name).ToLowerInvariant();
						bundle.mainAssetName = bundle.mainAssetName ?? bare;
					}
				}
			} catch (InvalidDataException) {
				Debug.LogWarning("AssetBundle " + name + ": content is not an archive of named assets; it holds no assets.");
			}
			return bundle;
		}

		public Object mainAsset
		{
			get { return mainAssetName == null ? null : LoadAsset(mainAssetName); }
		}

		public bool Contains(string name)
		{
			return name != null && entries.ContainsKey(name);
		}

		public Object LoadAsset(string name)
		{
			return LoadAsset(name, typeof(Object));
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return LoadAsset(name, typeof(T)) as T;
		}

		public Object LoadAsset(string name, Type type)
		{
			byte[] data;
			if (name == null || !entries.TryGetValue(name, out data)) {
				return null;
			}
			string key = name + "|" + type.FullName;
			Object o;
			if (loaded.TryGetValue(key, out o) && IsAlive(o)) {
				return o;
			}
			string kind = kinds[name];
			if (kind == ".prefab" && type != typeof(TextAsset)) {
				// The bundle's own copy of the prefab, so that unloading the bundle destroys only what it loaded.
				GameObject prefab = Cloner.CloneAsset((GameObject)Resources.Load(Path.GetFileNameWithoutExtension(name)));
				o = type == typeof(GameObject) || type == typeof(Object) ? prefab : prefab.GetComponent(type);
			} else if (kind == ".asset" && type != typeof(TextAsset)) {
				// The class name, then the fields it sets, if any, in JSON (as JsonUtility.FromJsonOverwrite reads them).
				string[] text = Encoding.UTF8.GetString(data).Trim().Split(new[] { ' ' }, 2);
				ScriptableObject asset = ScriptableObject.CreateInstance(text[0]);
				foreach (JsonProperty field in JsonDocument.Parse(text.Length > 1 ? text[1] : "{}").RootElement.EnumerateObject()) {
					FieldInfo f = asset.GetType().GetField(field.Name);
					f.SetValue(asset, field.Value.Deserialize(f.FieldType, new JsonSerializerOptions { IncludeFields = true }));
				}
				asset.name = Path.GetFileNameWithoutExtension(name);
				o = type.IsInstanceOfType(asset) ? asset : null;
			} else {
				o = new TextAsset(data);
				o.name = Path.GetFileNameWithoutExtension(name);
			}
			loaded[key] = o;
			return o;
		}

		public Object[] LoadAllAssets()
		{
			return LoadAllAssets(typeof(Object));
		}

		public Object[] LoadAllAssets(Type type)
		{
			List<Object> all = new List<Object>();
			HashSet<byte[]> seen = new HashSet<byte[]>();
			foreach (KeyValuePair<string, byte[]> e in entries) {
				if (Path.HasExtension(e.Key) || !entries.ContainsKey(e.Key)) {
					continue;
				}
				Object o = LoadAsset(e.Key, type);
				if (o != null) {
					all.Add(o);
				}
			}
			return all.ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) {
				foreach (Object o in loaded.Values) {
					if (IsAlive(o)) {
						Lifecycle.DestroyNow(o);
					}
				}
			}
			loaded.Clear();
			entries.Clear();
		}
	}
}
