using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Called when an upload ends, with the server's answer, the state the caller handed in and the
    /// network the upload went to.
    /// </summary>
    public delegate void UploadCallback(string i_Response, object i_State, eSocialNetwork i_SocialNetwork);
}
