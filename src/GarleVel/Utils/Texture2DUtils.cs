/*
 * Builds a Unity texture from PVR bytes in memory. The header struct is marshalled from the start
 * of the array and its lengths are checked against the array. The payload after the header is then
 * read into a buffer and uploaded as PVRTC data.
 */
using System.IO;
using System.Collections.Generic;

namespace GarleVel.Utils
{
    public static class Texture2DUtils {
        /// <summary>
        /// Buffers keyed by payload size and reused across calls, so a later load of the same size
        /// overwrites the bytes an earlier load used.
        /// </summary>
        private static Dictionary<int, byte[]> sBuffers = new Dictionary<int, byte[]>();

	    public static UnityEngine.Texture2D ReadPVRTC(byte[] data) {
		    System.Runtime.InteropServices.GCHandle gCHandle;
		    _PVRTexHeader _PVRTexHeader;
		    // An array too short for the header, or whose header and payload lengths run past its
		    // end, returns null instead of throwing.
		    if(data.Length < System.Runtime.InteropServices.Marshal.SizeOf(typeof(_PVRTexHeader))) {
			    return null;
		    }
		    // Pinned so the array stays put while PtrToStructure reads it; the finally frees the
		    // handle even if marshalling throws.
		    gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
		    try {
			    _PVRTexHeader = (_PVRTexHeader)System.Runtime.InteropServices.Marshal.PtrToStructure(gCHandle.AddrOfPinnedObject(), typeof(_PVRTexHeader));
		    } finally {
			    gCHandle.Free();
		    }
		    int num = _PVRTexHeader.headerLength + _PVRTexHeader.dataLength;
		    if(num > data.Length) {
			    return null;
		    }
		    byte[] buffer;
		    using(BinaryReader binaryReader = new BinaryReader(new MemoryStream(data))) {
			    int dataSize = _PVRTexHeader.dataLength;
			    if(!sBuffers.TryGetValue(dataSize, out buffer)) {
			        buffer = new byte[dataSize];
			        sBuffers.Add(dataSize, buffer);
			    }
			    if(binaryReader.BaseStream.Position != _PVRTexHeader.headerLength) {
				    binaryReader.BaseStream.Position = _PVRTexHeader.headerLength;
			    }
			    binaryReader.Read(buffer, 0, dataSize);
		    }
		    // A bpp of 2 selects 2-bit PVRTC and any other value selects 4-bit. No mipmaps are
		    // created, and the texture clamps at its edges.
		    UnityEngine.TextureFormat format = (_PVRTexHeader.bpp != 2) ? UnityEngine.TextureFormat.PVRTC_RGBA4 : UnityEngine.TextureFormat.PVRTC_RGBA2;
		    UnityEngine.Texture2D texture = new UnityEngine.Texture2D(_PVRTexHeader.width, _PVRTexHeader.height, format, false);
		    texture.LoadRawTextureData(buffer);
		    texture.wrapMode = UnityEngine.TextureWrapMode.Clamp;
		    texture.Apply(false, false);
		    return texture;
	    }
    }
}
