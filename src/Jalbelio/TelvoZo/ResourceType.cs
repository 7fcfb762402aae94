namespace Jalbelio.TelvoZo
{
    /// <summary>
    /// How the splash preloads a node resource: Required is loaded before the splash closes,
    /// Pooled is loaded and warmed in the pool, Optional is loaded afterwards.
    /// </summary>
    public enum ResourceType
    {
        Required,
        Pooled,
        Optional
    }
}
