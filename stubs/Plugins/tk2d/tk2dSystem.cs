// 2D Toolkit stand-in: tk2dSystem, the current asset platform name and loading of sprite collections by name from Resources (a collection that is not there becomes a blank placeholder).
using System.Collections.Generic;
using UnityEngine;

public class tk2dSystem : ScriptableObject
{
	private static string currentPlatform = "";
	private static readonly Dictionary<string, tk2dSpriteCollectionData> placeholders = new Dictionary<string, tk2dSpriteCollectionData>();

	public static string CurrentPlatform
	{
		get { return currentPlatform; }
		set { currentPlatform = value ?? ""; }
	}

	public static T LoadResourceByName<T>(string name) where T : Object
	{
		Object asset = Resources.Load(name);
		T found = asset as T;
		if (found == null) {
			GameObject go = asset as GameObject;
			if (go != null) {
				found = go.GetComponent<T>();
			}
		}
		if (found == null && typeof(T).IsAssignableFrom(typeof(tk2dSpriteCollectionData))) {
			found = Placeholder(name) as T;
		}
		return found;
	}

	// One placeholder per name, kept across scene loads like a loaded asset.
	private static tk2dSpriteCollectionData Placeholder(string name)
	{
		tk2dSpriteCollectionData data;
		if (!placeholders.TryGetValue(name, out data) || data == null) {
			data = tk2dSpriteCollectionData.CreatePlaceholder(name);
			Object.DontDestroyOnLoad(data.gameObject);
			placeholders[name] = data;
		}
		return data;
	}
}
