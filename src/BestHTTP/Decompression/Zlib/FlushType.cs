#pragma warning disable

namespace BestHTTP.Decompression.Zlib
{
	/// <summary>
	/// 所有可能的数据压缩状态
	/// Describes how to flush the current deflate operation.
	/// </summary>
	/// <remarks>
	/// The different FlushType values are useful when using a Deflate in a streaming application.
	/// </remarks>
	public enum FlushType
	{
		/// <summary>没有</summary>
		None,

		/// <summary>
		/// 部分flush，这使得为解压目的所有尚未写入的输出被写入
		/// Allows the Deflate to decide how much data to accumualte, before producing output, in order to
		/// maximize compression.
		/// </summary>
		Partial,

		/// <summary>
		/// 同步刷新，这使所有挂起的输出被写入并且使输出与一个字节对齐（ s ）
		/// Writes all pending output to the stream and ensures that the output is 
		/// emitted on a byte boundary (whether or not the block itself is aligned).
		/// </summary>
		Sync,

		/// <summary>
		/// f完全刷新（全部刷新），这将输出输出（比如尚未写入其他部分刷新操作抑制输出），并通过重新初始化算法，进一步起到刷新的作用。
		/// Writes all pending output to the stream.  FullFlush resets the compression state of the 
		/// <c>Deflate</c> so that decompression can restart from this point if previous compressed 
		/// data has been damaged, or if random access is desired.  Using <c>FullFlush</c> too 
		/// often can seriously degrade the compression.
		/// </summary>
		Full,

		/// <summary>
		/// 当 deflate 流完结以后将余下的数据写入目标并使输出与一个字节对齐
		/// Signals the end of the compression/decompression and flushes any pending output.
		/// </summary>
		Finish,
	}
}
