/*
 * HTTP request verbs in a byte-backed enum; Get is zero.
 */
#pragma warning disable


namespace BestHTTP
{
    public enum HTTPMethods : byte { Get, Head, Post, Put, Delete, Patch }
}
