using System;

namespace IxneVia.Client.Core.Notifications
{
    /// <summary>
    /// One notice shown in the notification window: FormatMessage fills the texts just before it
    /// is shown, and the two buttons run DoLeftButtonAction and DoRightButtonAction.
    /// </summary>
    public abstract class Notification
    {
        public string Title { get; set; }
        public string MessageText { get; set; }
        public string LeftButtonText { get; set; }
        public string RightButtonText { get; set; }

        /// <summary>
        /// How long the notice stays open; null keeps it open until it is cancelled.
        /// </summary>
        public TimeSpan? Timeout { get; set; } = TimeSpan.FromSeconds(5);

        public bool IsSecondaryImageVisible { get; set; } = true;
        public bool ShouldOverridePrimaryImageWithIxneviaDefault { get; set; }
        public bool AreButtonsMouseOverOnly { get; set; }

        public abstract void FormatMessage();

        public virtual void DoLeftButtonAction()
        {
        }

        public virtual void DoRightButtonAction()
        {
        }

        public override string ToString()
        {
            return string.Format("{0} | Title: {1} | Message: {2}", GetType().Name, Title, MessageText);
        }
    }
}
