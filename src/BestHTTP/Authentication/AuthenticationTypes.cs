/*
 * Kinds of HTTP authentication, with Unknown as the zero default value.
 */
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown,
        Basic,
        Digest
    }
}
