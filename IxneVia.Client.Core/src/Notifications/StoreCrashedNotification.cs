using System;

namespace IxneVia.Client.Core.Notifications
{
    /// <summary>
    /// Notice that the store window's renderer crashed; the button reopens the store.
    /// </summary>
    public class StoreCrashedNotification : Notification
    {
        public StoreCrashedNotification()
        {
            Timeout = TimeSpan.FromSeconds(10);
            IsSecondaryImageVisible = false;
            ShouldOverridePrimaryImageWithIxneviaDefault = true;
        }

        public override void FormatMessage()
        {
            Title = "The store stopped working";
            MessageText = "Click to open it again";
            LeftButtonText = "Open store";
        }

        public override void DoLeftButtonAction()
        {
            IxneVia.Client.BL.LoginSession.Instance.IxneviaStoreAdapter.ShowStore("notification", true);
        }
    }
}
