/*
 * Gfycat contracts: an API returning the user info with its status, and a login-state delegate.
 */
using Ixnevia.Social.Common;

namespace Ixnevia.Social.Gfycat.Api
{
    public interface IGfycatApi
	{
        System.Threading.Tasks.Task<System.Collections.Generic.KeyValuePair<ApiStatus, GfycatUser>> GetUserInfoAsync();
    }

    public interface IGfycatApiDelegate
    {
        void OnLoggedIn(GfycatUser userInfo);
        void OnLoggedOut();
        void OnLoggingIn();
    }
}
