/*
 * Lists the reasons that cancelling an account deletion can fail.
 */
namespace IxneVia.Client.BL.Managers.Login
{
	public enum eCancelAccountDeletionError
	{
		NotConnected,
		UserNotSuspended,
		ServerError,
	}
}
