/*
 * Defines the contract every account service here shares: a link to its connection model, display
 * names, flags, a settable IM feature set, sign-in and sign-out calls, and a signed-out event.
 */
using System;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.AccountServices
{
    public interface IAccountService
    {
        ICSModel Model { get; }
        string ServiceName { get; }
        string PrettyServiceName { get; }
        eAccountServiceFlags Flags { get; }
        eIMServiceFeatures IMServiceFeatures { get; set; }
        event EventHandler AccountSignedOut;
        void SignOut();
        void SignIn();
        /// <summary>
        /// Throws unless called on the service's sync thread.
        /// </summary>
        void CheckSync();
    }
}
