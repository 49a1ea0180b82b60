#pragma warning disable

namespace BestHTTP.Decompression.Zlib
{
    /// <summary>
    /// Named levels are aliases: None is Level0, BestSpeed is Level1, Default is Level6 and
    /// BestCompression is Level9.
    /// </summary>
    public enum CompressionLevel
    {
        /// <summary>
        /// None 实际上介于指定值0 (不压缩) 。
        /// None is synonymous with Level0.
        /// </summary>
        None = 0,

        /// <summary>
        /// 禁用为压缩; 数据存储在 .gzip文件类似于压缩文件格式，但数据实际上并未压缩。
        /// Level0 is synonymous with None.
        /// </summary>
        Level0 = 0,

        /// <summary>
        /// The fastest setting that still compresses.
        /// </summary>
        BestSpeed = 1,
        Level1 = 1,

        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,

        /// <summary>
        /// 默认在平衡压缩和速度的压缩级别。
        /// The default compression level, with a good balance of speed and compression efficiency.
        /// </summary>
        Default = 6,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,


        /// <summary>
        /// 与 CompressionLevel.BestCompression 同义。 更高的级别可产生更好的压缩质量。
        /// </summary>
        Level9 = 9,

        /// <summary>
        /// 最好的压缩，但以速度为代价.
        /// A synonym for Level9.  
        /// </summary>
        BestCompression = 9
    }
}
