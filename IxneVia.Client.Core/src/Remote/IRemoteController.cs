namespace Ixnevia.RemoteController.Interfaces
{
    /// <summary>
    /// The side a remote command comes from; the commands are answered to it.
    /// </summary>
    public interface IRemoteController
    {
    }
}
