/*
 * Chooses the direction of work: compressing data or decompressing it.
 */
namespace BestHTTP.Decompression.Zlib
{
	public enum CompressionMode
	{
		Compress= 0,
		Decompress = 1,
	}
}
