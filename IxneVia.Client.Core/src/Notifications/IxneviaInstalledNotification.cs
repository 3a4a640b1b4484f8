/*
 * Notification shown once the product is installed. It has a launch button, a null timeout and the
 * default primary image.
 */
using IxneVia.Client.Core.Managers;

namespace IxneVia.Client.Core.Notifications
{
    public class IxneviaInstalledNotification : Notification
    {
        #region Ctor

        public IxneviaInstalledNotification()
        {
            Timeout = null;
            IsSecondaryImageVisible = false;
            ShouldOverridePrimaryImageWithIxneviaDefault = true;
        }

        #endregion Ctor

        public override void FormatMessage()
        {
            // string.Format with no arguments just returns the literal.
            Title = string.Format("Ixnevia was successfully installed");
            LeftButtonText = "Launch Ixnevia";
        }

        public override void DoLeftButtonAction()
        {
            // The source tag "ixnevia_installed_notification" is passed along with the launch.
            Managers.AppCenter.Instance.LaunchIxneviaDockAndAppstore("ixnevia_installed_notification");
        }
    }
}
