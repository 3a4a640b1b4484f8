namespace IxneVia.BL.Interfaces.AccountServices
{
    /// <summary>
    /// An account service that also carries video calls (the video side of IVideoCallable).
    /// </summary>
    public interface IVideoCallService : IAccountService
    {
    }
}
