/*
 * Contract for supplying an access token and disconnecting a REST client.
 */
namespace Ixnevia.Social.Common
{
    public interface IRestApiRequestDelegate
    {
        string GetToken();
        void Disconnect();
    }
}
