namespace BestHTTP
{
    /// <summary>
    /// HTTP methods supported by the plugin. 
    /// </summary>
    public enum HTTPMethods : byte
    {
        /// <summary>
        /// The byte backing keeps stored values small; the order of members fixes the numeric
        /// values.
        /// </summary>
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch,
        Merge
    }
}
