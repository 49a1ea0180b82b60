#pragma warning disable

namespace BestHTTP.Decompression.Zlib
{
	/// <summary>
	/// 描述 deflate 压缩正在进行的情况
	/// </summary>
	internal enum DeflateFlavor
	{
		/// <summary>仅保存（无压缩）</summary>
		Store = 0,
		/// <summary>快速压缩</summary>
		Fast = 1,
		/// <summary>
		/// The most thorough of the three modes.
		/// </summary>
		Slow = 2,
	}
}
