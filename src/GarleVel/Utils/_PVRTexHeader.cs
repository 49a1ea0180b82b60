/*
 * Sequential layout with 4-byte packing keeps these thirteen 4-byte fields in declared order, 52
 * bytes in all, as in a PVR texture file header.
 */
using System.Runtime.InteropServices;

namespace GarleVel.Utils
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    internal struct _PVRTexHeader
    {
        public int headerLength;
        public int height;
        public int width;
        public int numMipmaps;
        public uint flags;
        public int dataLength;
        public int bpp;
        public uint bitmaskRed;
        public uint bitmaskGreen;
        public uint bitmaskBlue;
        public uint bitmaskAlpha;
        public uint pvrTag;
        public int numSurfs;
    }
}
