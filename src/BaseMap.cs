/*
 * Loads a base map's data asset from a per-platform asset bundle URL, falling back to a Resources
 * asset, and builds a GameObject with one textured quad per tile plus effect prefabs. The
 * coroutine overload retries the download and passes the data and bundle to the synchronous
 * overload. That overload builds the hierarchy and attaches a BaseMap that keeps the bundle until
 * it is destroyed.
 */
using System.Collections;
using UnityEngine;

public class BaseMap : ELNERO_MonoBehaviour
{
	public BaseMapData data;

	/// <summary>
	/// Owned here: OnDestroy unloads it together with its loaded assets.
	/// </summary>
	public AssetBundle sourceBundle = null;

	private static string _BUNDLE_LOCATION;

	public bool extraSpriteTexturesReloaded
	{
		get;
		set;
	}

	/// <summary>
	/// Arc cosine of grid unit height over width; a height of 0.5 and width of 1 gives about 1.047
	/// radians (60 degrees).
	/// </summary>
	public float ElevationAngleRadians
	{
		get
		{
			return Mathf.Acos(data.attributes.baseGridUnitSizeHeight / data.attributes.baseGridUnitSizeWidth);
		}
	}

	private void OnDestroy()
	{
		if (sourceBundle != null)
		{
			sourceBundle.Unload(true);
		}
	}

	/// <summary>
	/// Built once and cached on first access, so NetworkManager's version info must exist by then;
	/// platforms other than iOS and Android use "stand".
	/// </summary>
	private static string BUNDLE_LOCATION
	{
		get
		{
			if (string.IsNullOrEmpty(_BUNDLE_LOCATION))
			{
				string arg = "stand";
				switch (Application.platform)
				{
				case RuntimePlatform.IPhonePlayer:
					arg = "ios";
					break;
				case RuntimePlatform.Android:
					arg = "android";
					break;
				}
				_BUNDLE_LOCATION = string.Format("https://{0}/client/{1}/asset-bundles/{2}", GameConfig.CDNHost, arg, NetworkManager.Instance.VersionInfo.ContentVersion);
			}
			return _BUNDLE_LOCATION;
		}
	}

	public static IEnumerator CreateBaseMap(string mapname)
	{
		GameObject go = null;
		BaseMapData mapdata = null;
		AssetBundle sourceBundle = null;
		string bundleName = $"{BUNDLE_LOCATION}/basemap_{mapname}.unity3d";
		// Three tries; any attempt without an error counts as loaded even if its bundle or main
		// asset is unusable, which skips the Resources fallback and leaves mapdata null.
		int tries = 3;
		bool loaded = false;
		string uselessError = string.Empty;
		while (!loaded && tries > 0)
		{
			tries--;
			WWW bundleLoader = WWW.LoadFromCacheOrDownload(bundleName, NetworkManager.Instance.VersionInfo.ContentVersionInt);
			yield return bundleLoader;
			if (bundleLoader.isDone && string.IsNullOrEmpty(bundleLoader.error))
			{
				sourceBundle = bundleLoader.assetBundle;
				if (sourceBundle != null)
				{
					mapdata = sourceBundle.mainAsset as BaseMapData;
					if (mapdata == null)
					{
						sourceBundle.Unload(true);
					}
				}
				loaded = true;
			}
			else
			{
				uselessError = bundleLoader.error;
			}
			bundleLoader.Dispose();
		}
		if (!loaded)
		{
			// Reached only when every attempt reported an error.
			mapdata = Resources.Load<BaseMapData>(mapname);
			string text = "Loading map from resources: " + bundleName + " error " + uselessError;
			Debug.LogWarning(text);
			BIManager.LogClientError(uselessError, GameClientErrorEventArgs.ErrorType.BundleLoadFailure, text);
		}
		if (mapdata != null)
		{
			go = CreateBaseMap(mapdata, mapname, sourceBundle);
		}
		else
		{
			Debug.LogError("Unable to find basemap " + mapname);
		}
		// Callers read this last yielded value: the map object, or null when no data was found.
		yield return go;
	}

	public static GameObject CreateBaseMap(BaseMapData mapdata, string mapname, AssetBundle sourceBundle)
	{
		GameObject mapObject = null;
		if (mapdata != null)
		{
			mapObject = new GameObject(mapname);
			mapObject.layer = LayerMask.NameToLayer("BasemapOnly");
			BaseMap baseMap = mapObject.AddComponent<BaseMap>();
			baseMap.data = mapdata;
			baseMap.sourceBundle = sourceBundle;
			Transform tm = mapObject.transform;
			Vector2 tileSize = mapdata.tileSize;
			// Default data, 1020 by 922 pixels at 64 per meter, gives a 15.9375 by 14.40625 quad,
			// so the halves are 7.96875 and 7.203125.
			float halfWidth = tileSize.x / 2f;
			float halfHeight = tileSize.y / 2f;
			// Two triangles, 0-1-2 and 0-2-3, over corners bottom-left, top-left, top-right,
			// bottom-right; the UVs match those corners, and every tile shares these three arrays.
			int[] triangles = new int[6]
			{
				0,
				1,
				2,
				0,
				2,
				3
			};
			Vector2[] uvs = new Vector2[4]
			{
				Vector2.zero,
				new Vector2(0f, 1f),
				Vector2.one,
				new Vector2(1f, 0f)
			};
			Vector3[] vertices = new Vector3[4]
			{
				new Vector3(0f - halfWidth, 0f - halfHeight),
				new Vector3(0f - halfWidth, halfHeight),
				new Vector3(halfWidth, halfHeight),
				new Vector3(halfWidth, 0f - halfHeight)
			};
			for (int i = 0; i < mapdata.tiles.Count; i++)
			{
				BaseMapTileData baseMapTileData = mapdata.tiles[i];
				GameObject tileObject = new GameObject($"tile_{i + 1}");
				tileObject.layer = mapObject.layer;
				tileObject.transform.parent = tm;
				tileObject.transform.localPosition = new Vector3(baseMapTileData.position.x, baseMapTileData.position.y);
				MeshRenderer meshRenderer = tileObject.AddComponent<MeshRenderer>();
				MeshFilter meshFilter = tileObject.AddComponent<MeshFilter>();
				// One DontSave material per tile carries its texture; the tile color goes into all
				// four vertex colors.
				Material material = new Material(Shader.Find("GarleVel/SolidVertexColor"));
				material.hideFlags = HideFlags.DontSave;
				material.mainTexture = baseMapTileData.texture;
				meshRenderer.material = material;
				meshRenderer.sortingOrder = (int)GameData.DrawOrderings.BASEMAPS;
				Color[] colors = new Color[4]
				{
					baseMapTileData.color,
					baseMapTileData.color,
					baseMapTileData.color,
					baseMapTileData.color
				};
				Mesh tileMesh = new Mesh();
				tileMesh.vertices = vertices;
				tileMesh.triangles = triangles;
				tileMesh.uv = uvs;
				tileMesh.colors = colors;
				tileMesh.Optimize();
				meshFilter.mesh = tileMesh;
			}
			if (Singleton<TileMap>.Exists())
			{
				tm.parent = Singleton<TileMap>.Instance.LayerBasementParent;
			}
			// Snowfall is skipped without a GameManager or during battle attack, battle defend or
			// replay-video states; other effects are always instantiated.
			bool showAllEffects = Singleton<GameManager>.Exists() && Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_battle_attack && Singleton<GameManager>.Instance.CurrentState != GameData.GameStates.tilemap_battle_defend && !(Singleton<GameManager>.Instance.CurrentState == GameData.GameStates.tilemap_replay_video);
			for (int j = 0; j < mapdata.mapEffects.Count; j++)
			{
				if (showAllEffects || !mapdata.mapEffects[j].name.Equals("Snowfall"))
				{
					GameObject effect = Object.Instantiate<GameObject>(mapdata.mapEffects[j]);
					effect.transform.parent = tm;
				}
			}
		}
		return mapObject;
	}
}
