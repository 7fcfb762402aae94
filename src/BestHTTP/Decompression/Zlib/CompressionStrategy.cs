namespace BestHTTP.Decompression.Zlib
{
    /// <summary>
    /// Describes the strategy used when compressing data.
    /// </summary>
    public enum CompressionStrategy
    {
        /// <summary>
        ///  The default strategy. It is useful for general purpose compression. 
        /// </summary>
        Default = 0,
        /// <summary>
        /// The Filtered strategy is intended to be used for compressing data which has been preprocessed to improve its compressability such as delta or wavelet transformed data, or data such as noisy image data as in synthetic aperture radar. 
        /// </summary>
        Filtered = 1,
        /// <summary>
        /// This strategy forces Huffman only compression. LZ77 compression is disabled and each character is compressed by itself.
        /// </summary>
        HuffmanOnly = 2,
    }
}
