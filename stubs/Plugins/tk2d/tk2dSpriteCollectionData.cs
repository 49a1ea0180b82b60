// 2D Toolkit stand-in: tk2dSpriteCollectionData, a named collection of sprite definitions with its materials and textures; a placeholder collection (for a missing one) answers every sprite name with a blank definition.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public int version;
	public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];
	public string spriteCollectionName = "";

	public Material material;
	public Material[] materials = new Material[0];
	public Texture[] textures = new Texture[0];

	public bool premultipliedAlpha;
	public float invOrthoSize = 1f;
	public float halfTargetHeight = 1f;
	public int buildKey;

	public bool hasPlatformData;
	// The collection with this platform's data; null until resolved, this collection when it has no platform variants.
	public tk2dSpriteCollectionData platformSpecificData;

	[SerializeField]
	private bool transient;

	private bool placeholder;

	public bool Transient
	{
		get { return transient; }
		set { transient = value; }
	}

	// The collection that holds the data: the platform variant when one is set, else this one.
	public tk2dSpriteCollectionData inst
	{
		get
		{
			if (platformSpecificData != null && platformSpecificData != this) {
				return platformSpecificData.inst;
			}
			return this;
		}
	}

	public int Count
	{
		get { return inst.spriteDefinitions.Length; }
	}

	// -1 when no sprite has that name.
	public int GetSpriteIdByName(string name)
	{
		return GetSpriteIdByName(name, -1);
	}

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		tk2dSpriteCollectionData data = inst;
		tk2dSpriteDefinition[] defs = data.spriteDefinitions;
		for (int i = 0; i < defs.Length; i++) {
			if (defs[i] != null && defs[i].name == name) {
				return i;
			}
		}
		if (data.placeholder && !string.IsNullOrEmpty(name)) {
			return data.AddBlankDefinition(name);
		}
		return defaultValue;
	}

	// Drops the collection's textures: each material loses its texture and the texture list is emptied.
	public void UnloadTextures()
	{
		tk2dSpriteCollectionData data = inst;
		for (int i = 0; i < data.materials.Length; i++) {
			if (data.materials[i] != null) {
				data.materials[i].mainTexture = null;
			}
		}
		for (int i = 0; i < data.textures.Length; i++) {
			data.textures[i] = null;
		}
	}

	// A collection stand-in for one that is not there: named, no textures, blank sprites made on demand.
	internal static tk2dSpriteCollectionData CreatePlaceholder(string name)
	{
		GameObject go = new GameObject(name);
		tk2dSpriteCollectionData data = go.AddComponent<tk2dSpriteCollectionData>();
		data.spriteCollectionName = name;
		data.placeholder = true;
		data.platformSpecificData = data;
		return data;
	}

	private int AddBlankDefinition(string name)
	{
		List<tk2dSpriteDefinition> defs = new List<tk2dSpriteDefinition>(spriteDefinitions);
		defs.Add(tk2dSpriteDefinition.Blank(name));
		spriteDefinitions = defs.ToArray();
		return spriteDefinitions.Length - 1;
	}
}
