namespace Common.Utils.Http
{
    /// <summary>The HTTP verb a request is authenticated for.</summary>
    public enum HttpMethodType
    {
        GET = 1,
        POST = 2,
        PUT = 3,
        PATCH = 4
    }
}
