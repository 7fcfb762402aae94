namespace BestHTTP.Decompression.Zlib
{
    /// <summary>
    /// Describes how to flush the current block and the encoding buffers.
    /// </summary>
    public enum FlushType
    {
        /// <summary>No flush at all.</summary>
        None = 0,
        /// <summary>Closes the current block, but doesn't flush it to the output.</summary>
        Partial = 1,
        /// <summary>Use Z_RES_SYNC to flush everything to the output stream, and keep the output resumable (if you want to create "appendable" data). Typically the application state is saved if you are at the top level of an application, or each independent object if not. This is used when some data must be transmitted immediately, even if the encoder's buffers aren't full. </summary>
        Sync = 2,
        /// <summary>Write pending output, and align the next block on a byte boundary. Used when some piece of data must be written to an output stream right away, as soon as all pending compressor output has been sent. </summary>
        Full = 3,
        /// <summary>Ensures that the output is terminated correctly. 
        /// Needed when the input stream ends, to ensure that all output is written. 
        /// Used at the end of the input stream, but before FinishStream. 
        /// </summary>
        Finish = 4,
    }
}
