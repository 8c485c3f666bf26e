namespace Common.Utils.Http
{
    /// <summary>The HTTP verb a request is authenticated for; the names in a row share one value.</summary>
    public enum HttpMethodType
    {
        GET = 1, Get = GET, HTTP_GET = GET, HttpGet = GET,
        POST = 2, Post = POST, HTTP_POST = POST, HttpPost = POST, CREATE = POST,
        PUT = 3, Put = PUT, HTTP_PUT = PUT, HttpPut = PUT,
        PATCH = 4, Patch = PATCH, HTTP_PATCH = PATCH, HttpPatch = PATCH
    }
}
