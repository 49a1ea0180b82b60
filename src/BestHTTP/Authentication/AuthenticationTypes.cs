/*
 * Names HTTP authentication schemes; Unknown is the zero default value.
 */
#pragma warning disable

namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes
    {
        Unknown,
        Basic,
        Digest
    }
}
