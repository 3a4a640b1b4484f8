/*
 * Announces an unlocked extension giveaway. The title is built from the extension's metadata name,
 * and the button launches the extension.
 */
using IxneVia.Client.Core.ODKv2;

namespace IxneVia.Client.Core.Notifications
{
    public class GiveawayNotification : Notification
	{
        private ExtensionGiveaway m_Extension;

        public GiveawayNotification(ExtensionGiveaway i_Extension)
		{
            this.m_Extension = i_Extension;
            this.IsSecondaryImageVisible = false;
            this.ShouldOverridePrimaryImageWithIxneviaDefault = true;
		}

        public override void FormatMessage()
		{
            // For example, a name "Foo" gives "Foo unlocked!".
            Title = m_Extension.ExtensionData.BasicMetadata.Name + " unlocked!";
            MessageText = "Claim it now, or get it on the appstore";
            LeftButtonText = "Claim it now!";
		}

        public override void DoLeftButtonAction()
		{
            // Passes null as the first argument and "notification" as the second.
            m_Extension.Launch(null, "notification");
		}

    }
}
