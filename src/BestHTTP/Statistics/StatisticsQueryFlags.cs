/*
 * Bit flags that select which statistics to query; Connections, Cache and Cookies combine with
 * bitwise OR.
 */
using System;

namespace BestHTTP.Statistics
{
    [Flags]
    public enum StatisticsQueryFlags : byte
    {
        Connections = 0x01,
        Cache = 0x02,
        Cookies = 0x04,

        /// <summary>
        /// All is 0xFF, every bit of the byte, so All &amp; Cookies gives 0x04, which is nonzero.
        /// </summary>
        All = 0xFF,
    }
}
