namespace BestHTTP.Decompression.Zlib
{
    internal enum BlockState
    {
        /// <summary>
        /// Result of a deflate step. FinishDone is final: no more input or output is accepted after
        /// it.
        /// </summary>
        NeedMore, // block not completed, need more input or more output
        BlockDone, // block flush performed
        FinishStarted, // finish started, need only more output at next deflate
        FinishDone // finish done, accept no more input or output
    }
}
