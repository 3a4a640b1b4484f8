using System;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL;
using Xunit;

namespace IxneVia.Tests.BL.Managers
{
    /// <summary>A message box the business layer asks for under a legacy window id keeps that id.</summary>
    public class LegacyWindowIdTests
    {
        [Fact]
        public void AMessageBoxAskedForUnderALegacyWindowIdKeepsIt()
        {
            Assert.True(LoginSession.Instance.Initialize());
            var windows = LoginSession.Instance.WindowsManagerBL;
            string windowId = null;
            EventHandler<OpenMessageBoxWindowEventArgs> onOpen = (s, e) => windowId = e.WindowID.ToString();
            windows.OpenNotificationWindow += onOpen;
            try
            {
                // As the store's prompt in a game asks for it (the overlay's foreground needs WPF).
                windows.DoOpenNotificationWindow(new MessageBoxWindowProperties(), eLegacyWindowID.AppStoreNotificationWindow.ToString());
            }
            finally
            {
                windows.OpenNotificationWindow -= onOpen;
            }

            Assert.Equal("AppStoreNotificationWindow", windowId);
        }
    }
}
