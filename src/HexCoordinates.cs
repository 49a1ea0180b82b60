/*
 * Cube hex coordinates with three integer axes. The rounding in AxialHexGrid keeps X + Y + Z at
 * zero, and conversion to axial keeps X as Q and Z as R, dropping Y. CubeHex only wraps one
 * coordinate.
 */
using UnityEngine;

public class CubeHex
{
    CubeHexCoord coord;

    public CubeHex(int x, int y, int z)
    {
        coord = new CubeHexCoord(x, y, z);
    }

    public CubeHex(CubeHexCoord c)
    {
        this.coord = c;
    }

    public CubeHex(Vector3 v)
    {
        this.coord = new CubeHexCoord(v);
    }

    public CubeHexCoord Coord
    {
        get { return coord; }
    }
}

public struct CubeHexCoord
{
    public int X;
    public int Y;
    public int Z;

    public CubeHexCoord(int x, int y, int z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    /// <summary>
    /// Each axis is rounded separately with no sum correction, so (0.6, −1.2, 0.6) becomes (1, −1,
    /// 1).
    /// </summary>
    public CubeHexCoord(Vector3 v)
    {
        X = Mathf.RoundToInt(v.x);
        Y = Mathf.RoundToInt(v.y);
        Z = Mathf.RoundToInt(v.z);
    }

    public AxialHexCoord ConvertToAxialHexCoord()
    {
        return new AxialHexCoord(X, Z);
    }

    public override string ToString()
    {
        return string.Format("x: {0}, y: {1}, z: {2}", X, Y, Z);
    }

    public override bool Equals(object obj)
    {
        return obj is CubeHexCoord && this == (CubeHexCoord)obj;
    }

    public override int GetHashCode()
    {
        // XOR lets permuted coordinates share a hash, e.g. (1, −1, 0) and (−1, 1, 0); Equals still
        // tells them apart.
        return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }

    public static bool operator ==(CubeHexCoord a, CubeHexCoord b)//< a,b are the same hex
    {
        return (a.X == b.X && a.Y == b.Y && a.Z == b.Z);//< all values match, return true
    }
    public static bool operator !=(CubeHexCoord a, CubeHexCoord b)//< a,b are NOT the same hex
    {
        return (a.X != b.X || a.Y != b.Y || a.Z != b.Z);//< any value differs, return true
    }

}
