/*
 * Turns the Skype client attachment statuses reported by the session's SkypeService into a header
 * title, an error text and a download-link visibility, which a view binds to through
 * INotifyPropertyChanged. The constructor subscribes to the service's status event and applies the
 * current status at once. Every status, whether it comes from the event or a direct call, goes
 * through handleSkypeAttachmentStatus. That method moves itself onto the UI dispatcher, updates
 * the bound properties, may ask the service to attach to the Skype client, and then raises this
 * class's own ClientAttachmentStatusChanged with the same status.
 */
using System;
using System.ComponentModel;
using System.Windows;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL;
using IxneVia.Client.BL.SkypeAdapters;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Locales;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.ViewModels
{
    public class SkypeScreenViewModel : INotifyPropertyChanged
    {
        #region Data Members

        private string m_HeaderIcon;
        private string m_HeaderTitle;
        private string m_SkypeError;
        private Visibility m_DownloadSkypeLinkVisibility = Visibility.Collapsed;
        private eClientAttachmentStatus m_ClientAttachmentStatus = eClientAttachmentStatus.Unknown;
        /// <summary>
        /// Nothing in this class assigns it, so it stays false. AttachAvailable therefore passes
        /// false to AttachToSkype, and Reattach and AttachDisconnected pass true.
        /// </summary>
        private bool k_LoadSkypeIfNotRunning = false;

        #endregion // Data Members

        #region Ctor

        /// <summary>
        /// With no service in the session yet, nothing is subscribed and no status is shown.
        /// </summary>
        public SkypeScreenViewModel()
        {
            if (SkypeService != null)
            {
                SkypeService.ClientAttachmentStatusChanged += skypeService_ClientAttachmentStatusChanged;
                // Applying the current status at once lets the view show it without waiting for
                // the next change. If the constructor runs off the UI thread, the update is queued
                // on the dispatcher instead.
                handleSkypeAttachmentStatus(SkypeService.ClientAttachmentStatus);
            }
        }

        #endregion // Ctor

        #region Properties and Events

        /// <summary>
        /// Read from the LoginSession singleton on every access. The constructor's null check
        /// covers only construction time, and AttachToSkype needs this to be non-null when it is
        /// called.
        /// </summary>
        private SkypeService SkypeService
        {
            get
            {
                return LoginSession.Instance.SkypeService;
            }
        }

        #region Public

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate to a local means a subscriber removed between the check and the
        /// call cannot turn the invocation into a null call.
        /// </summary>
        protected virtual void OnPropertyChanged(String propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        #endregion

        public string HeaderIcon
        {
            get
            {
                return m_HeaderIcon;
            }
            set
            {
                // Equal values return early, so bindings are notified only on a real change;
                // string equality compares contents.
                if (m_HeaderIcon == value)
                {
                    return;
                }

                m_HeaderIcon = value;
                OnPropertyChanged("HeaderIcon");
            }
        }

        public string HeaderTitle
        {
            get
            {
                return m_HeaderTitle;
            }
            set
            {
                if (m_HeaderTitle == value)
                {
                    return;
                }

                m_HeaderTitle = value;
                OnPropertyChanged("HeaderTitle");
            }
        }

        public string SkypeError
        {
            get
            {
                return m_SkypeError;
            }
            set
            {
                if (m_SkypeError != value)
                {
                    m_SkypeError = value;
                    OnPropertyChanged("SkypeError");
                }
            }
        }

        public Visibility DownloadSkypeLinkVisibility
        {
            get
            {
                return m_DownloadSkypeLinkVisibility;
            }
            set
            {
                if (m_DownloadSkypeLinkVisibility != value)
                {
                    m_DownloadSkypeLinkVisibility = value;
                    OnPropertyChanged("DownloadSkypeLinkVisibility");
                }
            }
        }

        public eClientAttachmentStatus ClientAttachmentStatus
        {
            get
            {
                return m_ClientAttachmentStatus;
            }
            set
            {
                if (m_ClientAttachmentStatus != value)
                {
                    m_ClientAttachmentStatus = value;
                    OnPropertyChanged("ClientAttachmentStatus");
                }
            }
        }

        /// <summary>
        /// Raised at the end of handleSkypeAttachmentStatus on the UI thread for every status,
        /// including Unknown and Disable.
        /// </summary>
        public event EventHandler<ClientAttachmentStatusEventArgs> ClientAttachmentStatusChanged;

        private void onClientAttachmentStatusChanged(ClientAttachmentStatusEventArgs e)
        {
            if (ClientAttachmentStatusChanged != null)
            {
                ClientAttachmentStatusChanged(this, e);
            }
        }

        private void onClientAttachmentStatusChanged(eClientAttachmentStatus i_ClientAttachmentStatus)
        {
            onClientAttachmentStatusChanged(new ClientAttachmentStatusEventArgs { ClientAttachmentStatus = i_ClientAttachmentStatus });
        }

        private void skypeService_ClientAttachmentStatusChanged(object sender, ClientAttachmentStatusEventArgs e)
        {
            handleSkypeAttachmentStatus(e.ClientAttachmentStatus);
        }


        /// <summary>
        /// Always false, whatever the service reports.
        /// </summary>
        public bool IsSkypeEnabled
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Set together with ClientAttachmentStatus, but raises no change notification.
        /// </summary>
        public eClientAttachmentStatus currentAttachmentStatus { get; set; }

        public void handleSkypeAttachmentStatus(eClientAttachmentStatus i_ClientAttachmentStatus)
        {
            // When called off the UI thread, this queues the same call with BeginInvoke and
            // returns at once. The caller does not wait, and all property changes happen on the
            // dispatcher thread.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    handleSkypeAttachmentStatus(i_ClientAttachmentStatus);
                }));

                return;
            }

            currentAttachmentStatus = i_ClientAttachmentStatus;
            // The link is reset first. Only ClientNotInstalled and SkypeVersionTooOld make it
            // visible again, so every other status hides it.
            DownloadSkypeLinkVisibility = Visibility.Collapsed;
            ClientAttachmentStatus = i_ClientAttachmentStatus;

            string clientNameShort = LoginSession.Instance.SettingsManager.IxneviaConfiguration.ClientNameShort;
            string poweredIxnevia = ResourcesCommon.PoweredByIxneviaText;
            poweredIxnevia += ". ";
            // With a partner id of zero the prefix is empty and the messages start with the plain
            // resource text; otherwise the "powered by" text is formatted with the client name and
            // "Ixnevia" and ends with ". ".
            string excuteString = LoginSession.Instance.SettingsManager.PartnerIdObscuredByCalnetra == 0 ?
                "" :
                string.Format(poweredIxnevia, LoginSession.Instance.SettingsManager.ClientNameDefinitizedInBeginingOfSentence, "Ixnevia");

            // AttachAvailable, Reattach, Unknown and Disable leave HeaderTitle and SkypeError as
            // the previous status left them. For example, with a nonzero partner id, AttachRefused
            // sets SkypeError to the formatted "powered by" text and then appends the refused
            // text. That is two assignments, so two change notifications.
            switch (i_ClientAttachmentStatus)
            {
                case eClientAttachmentStatus.AttachLoading:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_ClientLoading;
                    SkypeError = ResourcesIM.SkypeConnectionError_Loading;
                    break;
                case eClientAttachmentStatus.AttachPendingAuthorization:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_AttachPendingAuthorization;
                    SkypeError = excuteString;
                    SkypeError += ResourcesIM.SkypeConnectionError_PendingAuthorization;
                    break;
                case eClientAttachmentStatus.AttachRefused:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_AttachRefused;
                    SkypeError = excuteString;
                    SkypeError += ResourcesIM.SkypeConnectionError_AuthorizationRefused;
                    break;
                case eClientAttachmentStatus.AttachAvailable:
                        // Passes false. Whether Skype gets launched is decided by the service.
                        AttachToSkype(k_LoadSkypeIfNotRunning);
                    break;
                case eClientAttachmentStatus.AttachUnavailable:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_AttachNotAvailable;
                    SkypeError = ResourcesIM.SkypeConnectionError_ApiNotAvailable;
                    break;
                case eClientAttachmentStatus.ClientNotInstalled:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_ClientNotInstalled;
                    // The not-installed text is formatted with the client name in its mid-sentence
                    // form, and this case also shows the download link.
                    SkypeError = string.Format(ResourcesIM.SkypeConnectionError_SkypeNotInstalled, LoginSession.Instance.SettingsManager.ClientNameDefinitizedInMiddleOfSentence);
                    DownloadSkypeLinkVisibility = Visibility.Visible;
                    break;
                case eClientAttachmentStatus.ClientNotRunning:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_ClientNotRunning;
                    SkypeError = ResourcesIM.SkypeConnectionError_NotRunning;
                    break;
                case eClientAttachmentStatus.Reattach:
                    // The negated constant makes this true, unlike AttachAvailable.
                    AttachToSkype(!k_LoadSkypeIfNotRunning);

                    break;
                case eClientAttachmentStatus.AttachDisconnected:
                    // The attach request is issued before the disconnected header and message are
                    // set. This status both retries and shows an error.
                    AttachToSkype(!k_LoadSkypeIfNotRunning);
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_AttachDisconnected;
                    SkypeError = ResourcesIM.SkypeConnectionError_ApiNotAvailable;
                    break;
                case eClientAttachmentStatus.SkypeVersionTooOld:
                    HeaderTitle = ResourcesIM.Skype_ClientAttachmentHeader_ClientVersionTooOld;
                    SkypeError = excuteString;
                    SkypeError += ResourcesIM.SkypeConnectionError_SkypeVersionTooOld;
                    DownloadSkypeLinkVisibility = Visibility.Visible;
                    break;
                case eClientAttachmentStatus.Unknown:
                case eClientAttachmentStatus.Disable:
                    break;
            }

            // Raised after the properties are set, so handlers see the updated values.
            onClientAttachmentStatusChanged(i_ClientAttachmentStatus);
        }

        /// <summary>
        /// Does nothing when the service reports Skype disabled. The value returned by the async
        /// call is not awaited or kept.
        /// </summary>
        public void AttachToSkype(bool i_LoadSkypeIfNotRunning)
        {
            if (SkypeService.SkypeDisabled == false)
            {
                SkypeService.AttachToSkypeClientAsync(i_LoadSkypeIfNotRunning);
            }
        }

        #endregion // Public

        #endregion // Propertied and Events
    }
}
