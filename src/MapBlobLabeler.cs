using System.Collections.Generic;
using GameData;
using UnityEngine;


// given a List<BattlegrointTileInstance>, will mark togther tiles that have the same faction and the same connection - but ignoring tribal
public class MapBlobLabeler
{
    /// <summary>
    /// Already-visited neighbours only, chosen by column parity (Q &amp; 1); with two or four
    /// offsets the scan looks back at tiles already added to labeledMap.
    /// </summary>
    private static readonly AxialHexCoord[][] neighbors = new AxialHexCoord[][]
    {
        new AxialHexCoord[] { new AxialHexCoord(-1, 1), new AxialHexCoord(0, 1) },
        new AxialHexCoord[] { new AxialHexCoord(-1, 0), new AxialHexCoord(-1, 1), new AxialHexCoord(0, 1), new AxialHexCoord(1, 0) }
    };

    /// <summary>
    /// A struct, so entries read from labeledMap are copies and must be written back after
    /// changing.
    /// </summary>
    private struct MapObject
    {
        public BattlegroundsTileInstance tile;
        public int label;
    };

    private BattlegroundsMapInstance map;
    private MergeFind sets = new MergeFind();
    private List<MapObject> labeledMap = new List<MapObject>();
    private Dictionary<int, MapObject> setOrigins = new Dictionary<int, MapObject>();

    public void LabelMap(BattlegroundsMapInstance map)
    {
        LabelMap(map, Faction.ALL);
    }

    public void LabelMap(BattlegroundsMapInstance map, Faction faction)
    {
        this.map = map;
        sets.Clear();
        labeledMap.Clear();
        setOrigins.Clear();
        //fill the whole map with (-1)
        labeledMap.Capacity = map.tileCount;

        foreach (var tile in map)
        {
            MapObject o = new MapObject();
            o.tile = tile;
            o.label = -1;
            // Unowned and ORCS tiles keep label -1 and never join a region.
            if (tile.owner != Faction.NONE && tile.owner != Faction.ORCS)
            {
                if (faction == Faction.ALL || tile.owner == faction)
                {
                    int label = -1;
                    AxialHexCoord[] n = neighbors[tile.hexGridPos.Q & 1];
                    for (int i = 0; i < n.Length; ++i)
                    {
                        AxialHexCoord pos = tile.hexGridPos + n[i];
                        BattlegroundsTileInstance neighbour = map.GetTile(pos);
                        if (neighbour != null)
                        {
                            // Valid only because the neighbour was visited earlier and its entry
                            // is already in labeledMap at that index.
                            int index = HexCoordToIndex(pos);
                            // A same-owner neighbour outside the requested faction still has label
                            // -1, so label can become -1 here.
                            if (tile.owner == neighbour.owner)
                            {
                                var tmp = labeledMap[index];
                                int neighborLabel = tmp.label;
                                if (label == -1) //give current this label if it has not been given one yet
                                {
                                    label = neighborLabel;
                                }
                                else if (label != neighborLabel) //otherwise ... set the labels are equivalent
                                {
                                    sets.Join(label, neighborLabel);
                                    // Keeps the smaller label so the tile takes a stable
                                    // representative before the second pass resolves sets.
                                    label = Mathf.Min(neighborLabel, label);
                                }
                            }
                        }
                    }
                    // No labelled neighbour yet, so this tile starts a new set; a later merge may
                    // fold it into another.
                    if (label == -1) //if this tile has had no neighbours so far, make it a new set
                    {
                        label = sets.MakeSet();
                    }
                    o.label = label;
                }
            }

            labeledMap.Add(o); //push back into our map before we drop out of scope - don't want to deal with right values vs boxed values
        }

        // loop this again, because we may have tiles that were considered before we knew they would become the same
        for (int i = 0; i < labeledMap.Count; i++)
        {
            if (labeledMap[i].label != -1) //ignore this, it has no label
            {
                var tmp = labeledMap[i];
                tmp.label = sets.Find(tmp.label);
                labeledMap[i] = tmp;
                // The first tile in map order with a given root becomes that region's origin for
                // outline tracing.
                if (!setOrigins.ContainsKey(tmp.label))
                {
                    setOrigins[tmp.label] = tmp;
                }
            }
        }
    }

    /// <summary>
    /// Will enumerate the map in order, and will return a hex where a label (ie faction/connection) starts. Note there may other hexes that have the same label when you are given one, do not ignore them
    /// </summary>
    public IEnumerator<AxialHexCoord> GetRegionStartingPoints()
    {
        var iter = setOrigins.GetEnumerator();
        while (iter.MoveNext())
        {
            yield return iter.Current.Value.tile.hexGridPos;
        }
    }

    private IEnumerator<KeyValuePair<int, MapObject>> GetStartingHexes()
    {
        var iter = setOrigins.GetEnumerator();
        while (iter.MoveNext())
        {
            yield return iter.Current;
        }
    }

    public Dictionary<int, List<HexMeshGrid.BorderHex>> FindEdges()
    {
        return FindEdges(false);
    }

    /// <summary>
    /// Walks each region's outline clockwise from its origin tile, collecting one BorderHex per
    /// edge that faces a different owner or the map edge.
    /// </summary>
    public Dictionary<int, List<HexMeshGrid.BorderHex>> FindEdges(bool singleFaction)
    {
        Dictionary<int, List<HexMeshGrid.BorderHex>> edges = new Dictionary<int, List<HexMeshGrid.BorderHex>>();
        AxialHexCoord[] neighbors = new AxialHexCoord[6];
        using (var startingHexes = GetStartingHexes())
        {
            while (startingHexes.MoveNext())
            {
                var start = startingHexes.Current;
                MapObject s = start.Value;
                MapObject o = s;
                Faction f = o.tile.owner;
                int dir = 0; // we scan clock wise. We track where on our pass the current tile is. Each time we use a new hex, we reset this to 0
                int colour = 1;
                // Colour 1 is the default; HUMANS give 2 and TEGU give 3.
                if (f == Faction.HUMANS) colour = 2;
                else if (f == Faction.TEGU) colour = 3;

                List<HexMeshGrid.BorderHex> borderHexesForThisSet = new List<HexMeshGrid.BorderHex>();

                do //stop when we've both covered all the points & back at the start. Ignore first time around
                {
                    // get hex's neighbours
                    AxialHexCoord pos = o.tile.hexGridPos;
                    pos.GetNeighbours(neighbors);

                    // for each neighbour pos around hexes
                    int i = 0;
                    for (i = 0; i < 6; i++)
                    {
                        // Away from the start tile the direction wraps freely; at the start tile
                        // reaching 6 means a full turn, ending the trace.
                        if (o.tile != s.tile)
                        {
                            dir %= 6;
                        }
                        else if (dir >= 6) break;

                        AxialHexCoord nPos = neighbors[dir];
                        BattlegroundsTileInstance n = map.GetTile(nPos);
                        Faction nF = n == null ? Faction.NONE : n.owner;
                        // Edges facing nothing, unowned or ORCS tiles, or any edge when
                        // singleFaction is set, keep the base colour; others add 3, e.g. HUMANS
                        // facing TEGU gives 5.
                        bool ignoreDueToFactionRequirement = singleFaction || nF == Faction.NONE || nF == Faction.ORCS;

                        if (n == null || (n.owner != f))
                        {
                            // Edge index is dir + 1, so the HexEdge values start at 1.
                            borderHexesForThisSet.Add(new HexMeshGrid.BorderHex(pos, (HexEdge)(dir + 1), colour + (!ignoreDueToFactionRequirement ? (3) : (0))));
                        }
                        else if (n != null)
                        {
                            // new root
                            o = labeledMap[HexCoordToIndex(nPos)];
                            // Stepping into the neighbour, restart two directions back from the
                            // way in, e.g. from dir 1 next start at 5, so the walk hugs the
                            // outline.
                            dir = (dir + 4) % 6; // when we go to another point - we want to start looking back a little - go back 2 hexes, then straight on again
                            break;
                        }

                        dir++;
                    }
                } while (o.tile != s.tile || dir < 6);

                edges.Add(start.Key, borderHexesForThisSet);
            }
        }

        return edges;
    }

    /// <summary>
    /// Converts axial coordinates to a row-major index; with width 10, Q 3 and R -4 gives row 4-1 =
    /// 3, index 33. Q / 2 truncates toward zero.
    /// </summary>
    private int HexCoordToIndex(AxialHexCoord coord)
    {
        int xx = coord.Q;
        int yy = -(coord.R + coord.Q / 2);
        return yy * this.map.mapWidth + xx;
    }
}
