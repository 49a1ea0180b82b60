#pragma warning disable

namespace BestHTTP.Decompression.Zlib
{
	public enum CompressionStrategy
	{
		/// <summary>
		/// 默认只表示为平常的 LZ77 压缩算法，表明其它压缩参数将进行选择
		/// The default strategy is probably the best for normal data.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Filtered 只是指定了 Deflate 表达式相对更多随机，因此 Huffman 编码相比较的话是相当有用的，只是稍微连接到默认的LZ算法。
		/// The <c>Filtered</c> strategy is intended to be used for data produced by a filter (or predictor).
		/// Filters are used to pre-process data before piping it into a compression stream. <see cref="Filtered"/>
		/// instructs the compressor to perform more Huffman coding and less string matching, as 
		/// compared to the <c>Default</c> strategy.
		/// </summary>
		/// <remarks>
		/// <para>
		/// An example of a situation where one would use a <c>Filtered</c> strategy would be to compress image
		/// data.  Some image files are composed of areas where all pixels are the same (or nearly so).  In 
		/// this case the data would be all zeros, with a few isolated spikes.
		/// </para>
		/// </remarks>
		Filtered = 1,

		/// <summary>
		/// The HuffmanOnly strategy provides compression intermediate between no compression and full
		/// blown LZ77 compression. 
		/// </summary>
		HuffmanOnly = 2,
	}
}
