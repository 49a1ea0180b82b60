namespace BestHTTP.Decompression.Zlib
{
    /// <summary>
    /// The result of one deflate step.
    /// </summary>
    enum BlockState
    {
        // 当 Deflater 后缓冲区不足的时候返回
        NeedMore = 0,
        // 当 Deflater 成功压缩了一块数据以后返回
        BlockDone,
        // 当 Deflater 准备开始 finish 时的返回值
        FinishStarted,
        // 完成操作以后返回
        FinishDone
    }
}
