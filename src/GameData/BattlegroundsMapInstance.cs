/*
 * Holds a rectangular hex map of tiles, built from a string made of two digits of width, two
 * digits of height, then four characters per tile in row-major order. BuildMap parses that string
 * and creates every tile with axial coordinates. The constructors then apply loot expiry times and
 * per-tile metadata by tile id, so those steps rely on BuildMap having filled mTiles first.
 * GetTile reverses the column/row-to-axial conversion to find a tile's list index. Encode writes
 * the same header followed by each tile's encoding, plus a second region string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GarleVel.Utils;
namespace GameData {
public class BattlegroundsMapInstance : IEnumerable, IEnumerable<BattlegroundsTileInstance>, GarleVel.Utils.DictionaryEncodable {
  public int mapWidth { get { return this.mMapWidth; } }

  public int mapHeight { get { return this.mMapHeight; } }

  public int tileCount { get { return this.mTiles.Count; } }

  /// <summary>
  /// Only loot tiles whose id is a key in resourceExpiry get an expiry time; all other tiles keep
  /// theirs.
  /// </summary>
  private void SetExpiryTimes(IDictionary<string, DateTime> resourceExpiry) {
    if (resourceExpiry == null) {
      UnityEngine.Debug.LogWarning("ResourceExpiry is null. Bailing.");
      return;
    }
    for (int i = 0, max = mTiles.Count; i < max; i++) {
      BattlegroundsTileInstance tile = mTiles[i];
      if (!tile.IsSpecial(BattlegroundsSpecialTile.LOOT)) {
        continue;
      }
      string id = tile.id;
      DateTime expires;
      if (resourceExpiry.TryGetValue(id, out expires)) {
        tile.specialExpiry = expires;
      }
    }
  }

  private void SetMetaData(Dictionary<string, object> metadata) {
    if (metadata == null) {
      return;
    }
    // Each "tiles" entry holds the tile id under "i" and its attributes under "a"; the attributes
    // replace the tile's metadata whole, and ids with no tile are logged and skipped.
    IList<object> list = DataAccessHelper.GetList("tiles", metadata);
    for (int i = 0, max = list.Count; i < max; i++) {
      Dictionary<string, object> tileData = list[i] as Dictionary<string, object>;
      string tileId = tileData["i"] as string;
      Dictionary<string, object> attrs = tileData["a"] as Dictionary<string, object>;
      BattlegroundsTileInstance tile = GetTileById(tileId);
      if (tile != null) {
        tile.metadata = attrs;
      } else {
        UnityEngine.Debug.LogWarning(string.Format("No tile found with id: {0}", tileId));
      }
    }
  }

  /// <summary>
  /// On any failure this returns early and leaves mTiles as it was, which is the empty list from
  /// the field initializer when called from a constructor.
  /// </summary>
  private void BuildMap(string mapData) {
    if (string.IsNullOrEmpty(mapData)) {
      UnityEngine.Debug.LogError("MapData is empty.");
      return;
    }
    string widthStr = mapData.Substring(0, WIDTH_LENGTH);
    if (!int.TryParse(widthStr, out mMapWidth)) {
      UnityEngine.Debug.LogError("Can't parse map width. Given: " + widthStr);
      return;
    }
    string heightStr = mapData.Substring(WIDTH_LENGTH, HEIGHT_LENGTH);
    if (!int.TryParse(heightStr, out mMapHeight)) {
      UnityEngine.Debug.LogError("Can't parse map height. Given: " + heightStr);
      return;
    }
    string tileData = mapData.Substring(WIDTH_LENGTH + HEIGHT_LENGTH);
    // Every tile takes four characters, so for "0302" the rest must hold 6 tiles, or 24
    // characters.
    if (tileData.Length/4 != mMapWidth*mMapHeight) {
      UnityEngine.Debug.LogError(
          string.Format("tileData length doesn't match map dimensions. Length / {0}: {1}, dimensions: {2}, {3} ({4})",
      4, tileData.Length/4, mMapWidth, mMapHeight, mMapWidth*mMapHeight));
      return;
    }
    int mapTileCount = mMapWidth * mMapHeight;
    mTiles = new ELNERO_List<BattlegroundsTileInstance>(mapTileCount);
    // i advances four characters per tile, so i/4 is the row-major position; with width 3, tile 4
    // is row 1, column 1.
    for (int i = 0, max = mapTileCount * 4; i < max; i += 4) {
      int tileNum = i / 4;
      int row = tileNum / mMapWidth;
      int col = tileNum % mMapWidth;
      int q, r;
      ConvertXYToQR(col, row, out q, out r);
      string tileStr = tileData.Substring(i, 4);
      BattlegroundsTileInstance instance = new BattlegroundsTileInstance(q, r, tileStr);
      // Tiles keep their default location when no rules instance exists.
      if (Singleton<BattlegroundsRules>.Instance != null) {
        WorldMapLocation loc = Singleton<BattlegroundsRules>.Instance.MapRules.GetLocation(col, row);
        instance.location = loc;
      }
      mTiles.Add(instance);
    }
  }

  /// <summary>
  /// Replaces every tile with a new blank one, so tile references taken earlier no longer belong to
  /// the map.
  /// </summary>
  public void Reset(int newWidth, int newHeight) {
    mMapWidth = newWidth;
    mMapHeight = newHeight;
    int mapTileCount = mMapWidth * mMapHeight;
    mTiles = new ELNERO_List<BattlegroundsTileInstance>(mapTileCount);
    for (int i = 0; i < mapTileCount; i++) {
      int row = i / mMapWidth;
      int col = i % mMapWidth;
      int q, r;
      ConvertXYToQR(col, row, out q, out r);
      BattlegroundsTileInstance instance = new BattlegroundsTileInstance(q, r);
      mTiles.Add(instance);
    }
  }

  /// <summary>
  /// Unlike Reset(int, int), this keeps the same tile objects and dimensions and resets each one in
  /// place.
  /// </summary>
  public void ClearMapTiles() {
    UnityEngine.Debug.LogWarning("Clearing all map tiles");
    foreach (BattlegroundsTileInstance tile in mTiles) {
      tile.Reset();
    }
  }

  public void SetColourSource(BattlegroundsTileInstance.TileColourSource source) {
    foreach (BattlegroundsTileInstance tile in mTiles) {
      if (tile.sprite != null) {
        tile.sprite.colourSource = source;
      }
    }
  }

  /// <summary>
  /// Integer division makes r depend on the column parity; column 3, row 1 gives q = 3 and r = -1 -
  /// 1 = -2.
  /// </summary>
  private void ConvertXYToQR(int x, int y, out int q, out int r) {
    q = x;
    r = -y - q/2;
  }

  /// <summary>
  /// Linear scan that returns the first match, or logs a warning and returns null.
  /// </summary>
  public BattlegroundsTileInstance GetTileById(string id) {
    for (int i = 0; i < mTiles.Count; i++) {
      if (mTiles[i].id == id) {
        return mTiles[i];
      }
    }
    UnityEngine.Debug.LogWarning("Tile not found with ID " + id);
    return null;
  }

  public BattlegroundsTileInstance GetTile(AxialHexCoord hex) {
    return GetTile(hex.Q, hex.R);
  }

  public IList<BattlegroundsTileInstance> GetTiles(Predicate<BattlegroundsTileInstance> pred) {
    return mTiles.FindAll(pred);
  }

  /// <summary>
  /// Inverts ConvertXYToQR: q = 3, r = -2 gives x = 3 and y = 2 - 1 = 1. An empty map logs an
  /// error, but out-of-range coordinates return null silently.
  /// </summary>
  private BattlegroundsTileInstance GetTile(int q, int r) {
    if (mTiles == null || mTiles.Count == 0) {
      UnityEngine.Debug.LogError("No data loaded.");
      return null;
    }
    int x = q;
    int y = -r - q/2;
    if (x < 0 || y < 0 || x >= mMapWidth || y >= mMapHeight) {
      return null;
    }
    // Matches the row-major order in which BuildMap and Reset add tiles.
    int index = y * mMapWidth + x;
    return mTiles[index];
  }

  /// <summary>
  /// The "00" format pads width and height to the two-digit header that BuildMap reads back.
  /// </summary>
  public IDictionary<string, object> Encode() {
    Dictionary<string, object> result = new Dictionary<string, object>();
    StringBuilder tileData = new StringBuilder(WIDTH_LENGTH + HEIGHT_LENGTH + mTiles.Count*4);
    StringBuilder regionInfo = new StringBuilder(WIDTH_LENGTH + HEIGHT_LENGTH + mTiles.Count*2);
    tileData.Append(mMapWidth.ToString("00"));
    tileData.Append(mMapHeight.ToString("00"));
    regionInfo.Append(mMapWidth.ToString("00"));
    regionInfo.Append(mMapHeight.ToString("00"));
    for (int i = 0, max = mTiles.Count; i < max; i++) {
      BattlegroundsTileInstance tile = mTiles[i];
      tileData.Append(tile.Encode());
      regionInfo.Append(tile.location.Encode());
    }
    result.Add("bgMap", tileData.ToString());
    result.Add("regionMapInfo", regionInfo.ToString());
    return result;
  }

  IEnumerator IEnumerable.GetEnumerator() {
    return GetEnumerator();
  }

  /// <summary>
  /// Takes the tile count once, at the first step, and yields tiles in row-major order.
  /// </summary>
  public IEnumerator<BattlegroundsTileInstance> GetEnumerator() {
    for (int i = 0, max = mTiles.Count; i < max; i++) {
      yield return mTiles[i];
    }
  }
  
  /// <summary>
  /// Width and height take exactly this many header characters each in the map string.
  /// </summary>
  public const int WIDTH_LENGTH = 2;

  public const int HEIGHT_LENGTH = 2;

  private int mMapWidth;

  private int mMapHeight;

  private ELNERO_List<BattlegroundsTileInstance> mTiles = new ELNERO_List<BattlegroundsTileInstance>();

  private Dictionary<string, object> mMetaData;
  /// <summary>
  /// BuildMap must run first, because the expiry and metadata steps look tiles up by id.
  /// </summary>
  public BattlegroundsMapInstance(string mapData, IDictionary<string, DateTime> resourceExpiry = null, Dictionary<string, object> metadata = null) {
    BuildMap(mapData);
    SetExpiryTimes(resourceExpiry);
    SetMetaData(metadata);
  }

  /// <summary>
  /// A missing "bgMap" key yields an empty string, so BuildMap logs an error and the map stays
  /// empty; no metadata is applied here.
  /// </summary>
  public BattlegroundsMapInstance(IDictionary<string, object> data, IDictionary<string, DateTime> resourceExpiry = null) {
    string mapData = DataAccessHelper.GetString("bgMap", data, string.Empty);
    BuildMap(mapData);
    SetExpiryTimes(resourceExpiry);
  }
}
}
