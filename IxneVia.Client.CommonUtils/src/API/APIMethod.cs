namespace IxneVia.Client.API
{
    /// <summary>
    /// HTTP method of a call to the web API (older callers spell the names in capitals).
    /// </summary>
    public enum APIMethod
    {
        Get,
        Post,
        Put,
        Delete,
        GET = Get,
        POST = Post,
        PUT = Put,
        DELETE = Delete
    }
}
