/*
 * Hosts a browser in a WPF control and exposes it through IBrowserView, raising load, navigation,
 * termination and certificate events on the UI thread through the Dispatcher. Process messages are
 * queued under a lock and flushed by TrySendMessages only when a browser exists and is not
 * loading. On the UI thread, CurrentUrl must also match the main frame URL. Load-state changes,
 * load start, load end and browser creation each retry the flush. Disposing a popup that is still
 * loading is postponed until NotifyLoadEnd completes it.
 */
using CEFBrowserView;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Web;
using Ixnevia.Cef.Common.Protocol;
using Xilium.CefGlue;

namespace Ixnevia.Cef
{
	public class ControlBrowserViewBase : BrowserView, IBrowserView
    {
        #region <<< Members >>>
        /// <summary>
        /// Every change to CurrentUrl, from a binding or from NotifyUrlChanged, goes through
        /// onCurrentUrlChanged.
        /// </summary>
        public static readonly DependencyProperty CurrentUrlProperty =
            DependencyProperty.Register("CurrentUrl", typeof(string), typeof(ControlBrowserViewBase),
            new PropertyMetadata(onCurrentUrlChanged));

        private IBrowserTab m_ContainingTab;
        #endregion

        #region <<< Properties >>>
		/// <summary>
		/// Holds messages until the browser is ready. Enqueueing and draining both lock
		/// m_LockObject.
		/// </summary>
		private Queue<CefProcessMessageHolder> m_MessageQueue = new Queue<CefProcessMessageHolder>();

		private object m_LockObject = new object();

		private class CefProcessMessageHolder
		{
			internal CefProcessId Target { get; set; }
			internal CefProcessMessage Message { get; set; }
		}
        #endregion

        #region <<< Ctor >>>
        public ControlBrowserViewBase()
        {
        }
        #endregion

		/// <summary>
		/// Set when disposal of a loading popup is postponed. A later Dispose call, or
		/// NotifyLoadEnd, then runs the full disposal.
		/// </summary>
		bool m_Disposing = false;

		protected override void Dispose(bool disposing) 
		{
			try
			{
				bool isPopupLoading = false;

				try
				{
					// Querying the browser can throw while it is being torn down, so that case
					// counts as not loading.
					isPopupLoading = Browser != null && Browser.IsPopup && Browser.IsLoading;
				}
				catch
				{
				}

				// The first disposal of a loading popup only records the request and returns. The
				// next call finds m_Disposing set and disposes fully.
				if (!m_Disposing && isPopupLoading)
				{
					m_Disposing = true;
					return;
				}

				if (disposing)
				{
					m_ContainingTab = null;
				}

				var viewProvider = Client as IBrowserViewProvider;
				if (viewProvider != null)
					viewProvider.UnregisterBrowserView(Browser);

				base.Dispose(disposing);
			}
			catch (Exception) 
			{
			}
		}

        #region <<< Methods >>>
        public string CurrentUrl
        {
            get { return (string)GetValue(CurrentUrlProperty); }
            set { SetValue(CurrentUrlProperty, value); }
        }

        private static void onCurrentUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            var cefView = d as ControlBrowserViewBase;

            // Navigates only when no browser exists yet or the new value differs from the main
            // frame URL. A URL that the browser reports back through NotifyUrlChanged therefore
            // does not start another navigation.
            if (cefView.Browser == null || (string)args.NewValue != (cefView.Browser.GetMainFrame().Url))
            {
                cefView.NavigateTo((string)args.NewValue);
            }
        }

        public void NotifyUrlChanged(string i_Url)
        {
            // Invoke runs synchronously on the UI thread, where the dependency property must be
            // set. BeganNavigation receives the value just stored.
            Dispatcher.Invoke((Action<string>)(url =>
                {
                    CurrentUrl = url;
                    if (BeganNavigation != null)
                    {
                        BeganNavigation(CurrentUrl);
                    }
                }), i_Url);
        }

        public override void NotifyLoadingStateChanged()
        {
            base.NotifyLoadingStateChanged();
            TrySendMessages();
        }

	    public void RenderProcessTerminated(bool i_Abnormally)
	    {
		    if (ProcessTerminated != null)
		    {
			    ProcessTerminated(this, i_Abnormally);
		    }
	    }

	    public void HandleCertificateError(string i_Url, int i_CertificateErrorCode, Action<bool> i_DecisionCallback)
	    {
		    if (CertificateError != null)
		    {
			    var arg = new CertificateErrorEventArgs(i_Url, i_CertificateErrorCode, i_DecisionCallback);

			    // The handler runs on the UI thread and receives the decision callback, so it can
			    // allow or reject the certificate.
			    Dispatcher.Invoke(new Action<CertificateErrorEventArgs>(a => CertificateError(this, a)), arg);
		    }
	    }

        #endregion

        #region <<< Ext Methods >>>
        public IBrowserTab GetContainingTab()
        {
            // The result is cached once found. The walk goes up through TreeHelper until it
            // reaches an IBrowserTab. If none is found, the field stays null and the search
            // repeats on the next call.
            if (m_ContainingTab == null)
            {
                var parent = this.Parent;
                while (parent != null && !(parent is IBrowserTab))
                    parent = TreeHelper.GetParentObject(parent);

                m_ContainingTab = parent as IBrowserTab;
            }

            return m_ContainingTab;
        }

		public event EventHandler<NewLoadingEventArgs> BeginLoading;
		public event EventHandler<NewLoadingEventArgs> FinishLoading;
		public event EventHandler<NewLoadingEventArgs> FailedLoading;
		public event EventHandler<NewLoadingEventArgs> ReachedError500;

		public virtual void NotifyLoadStart(long frameId, bool frameIsMain, string frameName, string frameUrl)
		{
			if (BeginLoading != null)
			{
				var args = new NewLoadingEventArgs
				{
					FrameId = frameId,
					IsMainFrame = frameIsMain,
					Url = frameUrl
				};

				// Dispatcher.Invoke blocks until the handlers have run on the UI thread.
				Dispatcher.Invoke(BeginLoading, this, args);
			}
			TrySendMessages();
		}

		public virtual void NotifyLoadEnd(long frameId, bool frameIsMain, string frameName, string frameUrl, int httpStatusCode)
		{
			// Completes a disposal that was postponed while a popup was loading.
			if (m_Disposing)
			{
				Dispose(true);
				return;
			}

			var args = new NewLoadingEventArgs
			{
				FrameId = frameId,
				IsMainFrame = frameIsMain,
				Url = frameUrl,
				ErrorCode = httpStatusCode,
			};

			if (FinishLoading != null)
			{
				Dispatcher.Invoke(FinishLoading, this, args);
			}

			// FinishLoading has already run. The same args object is then marked as an error page
			// for ReachedError500 handlers.
			if (httpStatusCode == 500 && ReachedError500 != null)
			{
				args.IsErrorPage = true;
				Dispatcher.Invoke(ReachedError500, this, args);
			}
			TrySendMessages();
		}

		public virtual void NotifyLoadFailed(long frameId, bool frameIsMain, string frameName, string frameUrl, int errorCode, string errorDescription)
		{
			if (FailedLoading != null)
			{
				var args = new NewLoadingEventArgs
				{
					FrameId = frameId,
					IsMainFrame = frameIsMain,
					Url = frameUrl,
					ErrorCode = errorCode,
					IsErrorPage = true
				};

				Dispatcher.Invoke(FailedLoading, this, args);
			}
		}

		public virtual void NotifyFunctionCallback(string i_ObjectName, string i_FunctionName, object[] i_Args)
		{
			if (m_OnRunJavascript != null)
			{
				m_OnRunJavascript(i_ObjectName, i_FunctionName, i_Args);
			}
		}

		/// <summary>
		/// This private delegate backs the public event through explicit add and remove accessors.
		/// </summary>
		event RunJavascriptCallback m_OnRunJavascript;
		public event RunJavascriptCallback OnRunJavascriptCallback
		{
			add { m_OnRunJavascript += value; }
			remove { m_OnRunJavascript -= value; }
		}
		#endregion events

		#region IBrowserView
		Dispatcher IBrowserView.Dispatcher { get { return Dispatcher; } }
		string IBrowserView.StartUrl { get { return base.StartUrl; } set { base.StartUrl = value; } }
		bool IBrowserView.IsLoading { get { return base.IsLoading; } }

		public event Action<IBrowserView, bool> ProcessTerminated;
		public event Action<string> BeganNavigation;
		void IBrowserView.NavigateTo(string iUrl) { NavigateTo(iUrl); }
		void IBrowserView.Reload() { Reload(); }
		void IBrowserView.StopLoad() { StopLoad(); }

		void IBrowserView.ZoomIn() { ZoomIn(); }
		void IBrowserView.ZoomOut() { ZoomOut(); }
		void IBrowserView.ResetZoom() { ResetZoom(); }

		bool IBrowserView.CanGoForward() { return CanGoForward(); }
		void IBrowserView.GoForward() { GoForward(); }
		bool IBrowserView.CanGoBack() { return CanGoBack(); }
		void IBrowserView.GoBack() { GoBack(); }

		public event EventHandler<CertificateErrorEventArgs> CertificateError;
		#endregion IBrowserView

		public override void CreateClient()
		{
			// A client is created only once. Later calls keep the existing one.
			if (Client == null)
			{
				CefClient client = this.CreateNewClient();
				SetCefClient(client);
			}
		}

		protected virtual CefClient CreateNewClient()
		{
			return new IxneviaBasicCefClient(this);
		}

		protected override void HandleBrowserSet()
		{
			TrySendMessages();
		}

		/// <summary>
		/// Slot 0 carries the script and slot 1 the frame name. The message is queued and reaches
		/// the renderer only when TrySendMessages allows it.
		/// </summary>
		public override void ExecuteJavascript(string i_JavaScript, string i_FrameName)
		{
			var message = MessagesFactory.CreateBrowserMessage(BrowserMessage.ExecuteJavascript);
			var args = message.Arguments;
			args.SetString(0, i_JavaScript);
			args.SetString(1, i_FrameName);

			SendProcessMessage(CefProcessId.Renderer, message);
		}

		public void SendProcessMessage(CefProcessId i_ProcessId, CefProcessMessage i_Message)
		{
			var holder = new CefProcessMessageHolder { Target = i_ProcessId, Message = i_Message };
			lock (m_LockObject)
			{
				m_MessageQueue.Enqueue(holder);
			}
			TrySendMessages();
		}

		public void TrySendMessages()
		{
			if (Browser == null)
				return;

			if (IsLoading)
				return;

			// This is a quick check outside the lock. A message added right after this check is
			// sent on a later flush.
			if (m_MessageQueue.Count == 0)
				return;

			// Off the UI thread, the URL check is skipped because the dependency property can only
			// be read on its dispatcher thread. On the UI thread, a mismatch means navigation is
			// still pending, so messages stay queued.
			if (CheckAccess() && CurrentUrl != Browser.GetMainFrame().Url)
				return;

			CefProcessMessageHolder[] messages;
			lock (m_LockObject)
			{
				// The queue is drained into a snapshot under the lock, then sent outside it in
				// arrival order.
				messages = m_MessageQueue.ToArray();
				m_MessageQueue.Clear();
			}
			foreach (var holder in messages)
				Browser.SendProcessMessage(holder.Target, holder.Message);
		}
	}
}
