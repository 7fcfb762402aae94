/*
 * Log severity levels ordered from All to None, stored as byte values 0 to 5.
 */
using System;

namespace BestHTTP.Logger
{
    public enum Loglevels : byte
    {
        All,
        Information,
        Warning,
        Error,
        Exception,
        None
    }
}
