namespace IxneVia.Client.CommonUtils.Web.RestApi
{
    /// <summary>
    /// Supplies the authorization header of a RestApiRequest and is told when the server
    /// refuses it.
    /// </summary>
    public interface IRestApiRequestDelegate
    {
        string GetToken();
        void Disconnect();
    }

    public enum RestApiError
    {
        UnknownError,
        Disconnected,
        NetworkError,
        InternalServerError,
        NotFound,
        Forbidden,
        ErrorReceived
    }
}
