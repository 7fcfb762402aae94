namespace BestHTTP.Decompression.Zlib
{
    /// <summary>
    /// Indicates whether the ZlibCodec compresses or decompresses.
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        /// Used to indicate that the ZlibCodec compresses input data buffers.
        /// </summary>
        Compress = 0,
        /// <summary>
        /// Used to indicate that the ZlibCodec decompresses input data buffers.
        /// </summary>
        Decompress = 1,
    }
}
