/*
 * Connects an offscreen CEF browser to the application's IBrowserView objects.
 * IxneviaBasicCefClient keeps a locked map from browser id to view, and the render, display and
 * life-span handlers it hands to CEF find their view through that map. The life-span handler
 * registers every created browser against the main view. Renderer messages named
 * "FunctionCallback" have their prefixed arguments decoded and go to the main view, while
 * OWCefFunctionDescriptor encodes arguments the same way to send messages back. Load events are
 * moved onto a WPF dispatcher, and requests to the "ixnevia" host are served from a PromoCache
 * folder.
 */
using System;
using System.Collections.Generic;
using CEFBrowserView;
using IxneVia.BL.Interfaces.Web;
using System.IO;
using Xilium.CefGlue;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

namespace Ixnevia.Cef
{
	/// <summary>
	/// CEF client that is also the IBrowserViewProvider passed to its handlers as `this`, so each
	/// handler finds its view through the map kept here.
	/// </summary>
	public class IxneviaBasicCefClient : CefClient, IBrowserViewProvider
	{
		private static readonly ILogger s_Logger = LogHelper.GetLogger();

		private IBrowserView m_MainBrowserView;
		/// <summary>
		/// Set by RegisterBrowserView to the id of the first browser registered into an empty map,
		/// and set to -1 by Dispose; it is 0 before any registration.
		/// </summary>
		private int m_MainBrowserId;

		public int MainBrowserId
		{
			get { return m_MainBrowserId; }
		}

		public IBrowserView MainBrowserView
		{
			get { return m_MainBrowserView; }
		}

		/// <summary>
		/// Every read and write of the dictionary is made under a lock on the dictionary itself.
		/// </summary>
		private Dictionary<int, IBrowserView> m_BrowsersToBrowserView = new Dictionary<int, IBrowserView>();

		/// <summary>
		/// Each handler is built on the first request and cached, so CEF gets the same instance on
		/// later calls; the creation is not locked.
		/// </summary>
		private CefRenderHandler m_RenderHandler;
		private CefLifeSpanHandler m_LifeSpanHandler;
		private CefDisplayHandler m_DisplayHandler;

		/// <summary>
		/// A null view is rejected here, so MainBrowserView is non-null until Dispose clears it.
		/// </summary>
		public IxneviaBasicCefClient(IBrowserView i_BrowserView)
		{
			if (i_BrowserView == null)
			{
				throw new ArgumentNullException("i_BrowserView");
			}

			m_MainBrowserView = i_BrowserView;
		}

		protected override CefRenderHandler GetRenderHandler()
		{
			if (m_RenderHandler == null)
			{
				m_RenderHandler = new IxneviaCefRenderHandler(this);
			}

			return m_RenderHandler;
		}

		protected override CefLifeSpanHandler GetLifeSpanHandler()
		{
			if (m_LifeSpanHandler == null)
			{
				m_LifeSpanHandler = new IxneviaBasicCefLifeSpanHandler(this);
			}

			return m_LifeSpanHandler;
		}

		protected override CefDisplayHandler GetDisplayHandler()
		{
			if (m_DisplayHandler == null)
			{
				m_DisplayHandler = new IxneviaBasicCefDisplayHandler(this);
			}

			return m_DisplayHandler;
		}

		/// <summary>
		/// Only the main view and id are reset; entries already in the browser map stay.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			m_MainBrowserView = null;
			m_MainBrowserId = -1;
			base.Dispose(disposing);
		}

		/// <summary>
		/// A null browser gives null instead of throwing, and an unregistered id gives null too.
		/// </summary>
		public IBrowserView GetBrowserView(CefBrowser i_Browser)
		{
			if (i_Browser == null)
			{
				return null;
			}

			return GetBrowserView(i_Browser.Identifier);
		}

		public IBrowserView GetBrowserView(int i_BrowserId)
		{
            // callers run on different threads, so access to the map is locked
            IBrowserView view;
            lock (m_BrowsersToBrowserView)
            {
                // When the id is missing, TryGetValue leaves view as null, and that null is the
                // result.
                m_BrowsersToBrowserView.TryGetValue(i_BrowserId, out view);
            }
			return view;
		}

		public void RegisterBrowserView(CefBrowser browser, IBrowserView view)
		{
            // callers run on different threads, so access to the map is locked
            lock (m_BrowsersToBrowserView)
            {
            // If every entry has been removed, the next browser registered becomes the main one
            // again. Registering an existing id replaces its view and does not change the main id.
            if (m_BrowsersToBrowserView.Count == 0)
            {
                m_MainBrowserId = browser.Identifier;
            }
			m_BrowsersToBrowserView[browser.Identifier] = view;
            }
		}

		public void UnregisterBrowserView(CefBrowser i_Browser)
		{
            // callers run on different threads, so access to the map is locked
            lock (m_BrowsersToBrowserView)
            {
                // i_Browser must not be null; removing an id that is not registered does nothing.
                m_BrowsersToBrowserView.Remove(i_Browser.Identifier);
            }
		}

		/// <summary>
		/// Expected layout of "FunctionCallback": argument 0 is the class name, 1 is the function
		/// name and 2 is the list of call arguments. Any failure after the names are read is logged
		/// and the message still counts as handled, except SimulatedUnhandledException, which is
		/// rethrown whether it is thrown directly or arrives as the inner exception.
		/// </summary>
		protected override bool OnProcessMessageReceived(CefBrowser browser, CefProcessId sourceProcess, CefProcessMessage message)
		{
			if (message.Name == "FunctionCallback")
			{
				// These reads are outside the try, so a malformed message fails here without the
				// logging below.
				string className = message.Arguments.GetString(0);
				string functionName = message.Arguments.GetString(1);
				try
				{
					var callArgs = message.Arguments.GetList(2);
					var args = convertArgsList(browser, callArgs);
					MainBrowserView.NotifyFunctionCallback(className, functionName, args);
				}
				catch (SimulatedUnhandledException)
				{
					throw;
				}
				catch (Exception e)
				{
					if (e.InnerException != null && e.InnerException.GetType() == typeof(SimulatedUnhandledException))
						throw e.InnerException;
					s_Logger.HandleCatch(e, "Error invoking function '" + className + "." + functionName + "'");
				}

				return true;
			}

			return base.OnProcessMessageReceived(browser, sourceProcess, message);
		}

		/// <summary>
		/// Hook for list strings that carry none of the known prefixes; the default returns null,
		/// so such strings arrive as null.
		/// </summary>
		protected virtual object DecodeSpecialString(string str)
		{
			return null;
		}

		/// <summary>
		/// Converts a CEF list into an object array recursively, keeping element order. Strings
		/// carry a type prefix: "S_abc" becomes "abc", "F_" plus a GUID becomes a descriptor bound
		/// to this browser, and "O_{\"a\":1}" is parsed as JSON. A value of a type not listed in
		/// the switch stays null.
		/// </summary>
		private object[] convertArgsList(CefBrowser browser, CefListValue args)
		{
			List<object> data = new List<object>(args.Count);

			for (int i = 0; i < args.Count; ++i)
			{
				var type = args.GetValueType(i);
				object dataVal = null;

				switch (type)
				{
					case CefValueType.String:
						string raw = args.GetString(i);
						if (raw.StartsWith("S_"))
						{
							dataVal = raw.Substring(2);
						}
						else if (raw.StartsWith("F_"))
						{
							// new Guid throws FormatException on text that is not a GUID; the
							// exception reaches OnProcessMessageReceived, which logs it.
							dataVal = new OWCefFunctionDescriptor(this, new Guid(raw.Substring(2)), browser);
						}
                        else if(raw.StartsWith("O_") || raw.StartsWith("A_"))
                        {
                            string rawJson = raw.Substring(2);
                            // Without a target type, Json.NET returns JObject, JArray or JValue
                            // objects rather than CLR types.
                            dataVal = Newtonsoft.Json.JsonConvert.DeserializeObject(rawJson);
                        }
                        else
						{
                            // give inheriting class a chance to decode new types
                            dataVal = DecodeSpecialString(raw);
						}
						break;
					case CefValueType.Int:
						dataVal = args.GetInt(i);
						break;
					case CefValueType.Bool:
						dataVal = args.GetBool(i);
						break;
					case CefValueType.Double:
						dataVal = args.GetDouble(i);
						break;
					case CefValueType.List:
						dataVal = convertArgsList(browser, args.GetList(i));
						break;
					case CefValueType.Dictionary:
						dataVal = convertArgsDictionary(browser, args.GetDictionary(i));
						break;
					case CefValueType.Binary:
						CefBinaryValue binary = args.GetBinary(i);
						// The binary payload is copied out into a managed byte array.
						dataVal = binary.ToArray();
						break;
					case CefValueType.Null:
						break;
				}

				data.Add(dataVal);
			}

			return data.ToArray();
		}

		/// <summary>
		/// Dictionary version of the list decoder. Only "S_" and "F_" strings are decoded here;
		/// other strings, including "O_" and "A_", become null, and DecodeSpecialString is not
		/// called. Keys come from one CEF dictionary, so Add does not meet duplicates.
		/// </summary>
		private Dictionary<string, object> convertArgsDictionary(CefBrowser browser, CefDictionaryValue args)
		{
			var dict = new Dictionary<string, object>();

			var keys = args.GetKeys();
			foreach (var key in keys)
			{
				CefValueType type = args.GetKeyType(key);
				object dataVal = null;

				switch (type)
				{
				case CefValueType.String:
					string raw = args.GetString(key);
					if (raw.StartsWith("S_"))
					{
						dataVal = raw.Substring(2);
					}
					else if (raw.StartsWith("F_"))
					{
						dataVal = new OWCefFunctionDescriptor(this, new Guid(raw.Substring(2)), browser);
					}
					break;
				case CefValueType.Int:
					dataVal = args.GetInt(key);
					break;
				case CefValueType.Bool:
					dataVal = args.GetBool(key);
					break;
				case CefValueType.Double:
					dataVal = args.GetDouble(key);
					break;
				case CefValueType.List:
					dataVal = convertArgsList(browser, args.GetList(key));
					break;
				case CefValueType.Dictionary:
					dataVal = convertArgsDictionary(browser, args.GetDictionary(key));
					break;
				case CefValueType.Binary:
					CefBinaryValue binary = args.GetBinary(key);
					dataVal = binary.ToArray();
					break;
				case CefValueType.Null:
					break;
				}

				dict.Add(key, dataVal);
			}

			return dict;
		}
	}

	/// <summary>
	/// Each callback looks up the browser's view and drops the event when none is registered.
	/// Otherwise it runs the update on that view's dispatcher with Invoke, which blocks the CEF
	/// thread until the UI thread has finished it.
	/// </summary>
	public class IxneviaBasicCefDisplayHandler : CefDisplayHandler
	{
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

		private IBrowserViewProvider m_Client;

		public IxneviaBasicCefDisplayHandler(IBrowserViewProvider i_Client)
		{
			m_Client = i_Client;
		}

		protected override void OnAddressChange(CefBrowser browser, CefFrame frame, string url)
		{
			IBrowserView view = m_Client.GetBrowserView(browser);
			if (view == null)
				return;

			// Thread Affinity - Must be in UI Thread
			view.Dispatcher.Invoke(new Action<IBrowserView>((IBrowserView view1) =>
			{
				// The containing tab's Url is updated only when the view sits in a tab, but the
				// view is notified either way.
				IBrowserTab tab = view1.GetContainingTab();
				if (tab != null)
				{
					tab.Url = url;
				}

				if (view1 != null)
				{
					view1.NotifyUrlChanged(url);
				}
			}), view);
		}

		protected override void OnTitleChange(CefBrowser browser, string title)
		{
			IBrowserView view = m_Client.GetBrowserView(browser);
			if (view == null)
				return;

			// Thread Affinity - Must be in UI Thread
			view.Dispatcher.Invoke(new Action<IBrowserView>((IBrowserView view1) =>
			{
				IBrowserTab tab = view1.GetContainingTab();
				if (tab != null)
				{
					if (title == null)
					{
						// A null title is shown as "New Tab".
						title = "New Tab";
					}
					tab.SetTabTitle(title);
				}
			}), view);
		}

		protected override void OnStatusMessage(CefBrowser browser, string value)
		{
			IBrowserView view = m_Client.GetBrowserView(browser);
			if (view == null)
				return;

			// Thread Affinity - Must be in UI Thread
			view.Dispatcher.Invoke(new Action<IBrowserView>((IBrowserView view1) =>
			{
				IBrowserTab tab = view1.GetContainingTab();
				if (tab != null)
				{
					tab.SetStatusMessage(value);
				}
			}), view);
		}
	}

	/// <summary>
	/// Keeps the browser map in step with CEF browser creation and closing.
	/// </summary>
	public class IxneviaBasicCefLifeSpanHandler : CefLifeSpanHandler
	{
		private IBrowserViewProvider m_Client;

		public IxneviaBasicCefLifeSpanHandler(IBrowserViewProvider i_Client)
		{
			m_Client = i_Client;
		}

		protected override void OnAfterCreated(CefBrowser i_Browser)
		{
			// Every new browser, popups included, is mapped to the main view, and the first one
			// registered becomes the main id. The cast throws InvalidCastException if
			// MainBrowserView is not a BrowserView.
			m_Client.RegisterBrowserView(i_Browser, m_Client.MainBrowserView);

            // Jump into Thread Affinity - Register CefBrowser
            ((BrowserView)m_Client.MainBrowserView).HandleAfterCreated(i_Browser);
		}

		protected override void OnBeforeClose(CefBrowser i_Browser)
		{
			// Only popup browsers are removed, so the main browser's entry stays in the map after
			// it closes.
			if (i_Browser.IsPopup)
			{
				m_Client.UnregisterBrowserView(i_Browser);
			}
		}
	}

	/// <summary>
	/// Each load callback that arrives off the dispatcher thread calls itself again through a
	/// blocking Invoke and returns, so the body runs once, on the UI thread. There it notifies the
	/// view and then calls a virtual Sync hook, which gets a null view when the browser is not
	/// registered.
	/// </summary>
	public abstract class IxneviaCefLoadHandlerBase : CefLoadHandler
	{
		private IxneviaBasicCefClient m_Client;
		private System.Windows.Threading.Dispatcher m_Dispatcher;

		public IxneviaCefLoadHandlerBase(IxneviaBasicCefClient i_Client, System.Windows.Threading.Dispatcher i_Dispatcher)
		{
			m_Client = i_Client;
			m_Dispatcher = i_Dispatcher;
		}

		protected override void OnLoadingStateChange(
			CefBrowser browser,
			bool isLoading,
			bool canGoBack,
			bool canGoForward)
		{
			if (m_Dispatcher.CheckAccess() == false)
			{
				m_Dispatcher.Invoke(
					new Action<CefBrowser, bool, bool, bool>(
						OnLoadingStateChange),
					browser,
					isLoading,
					canGoBack,
					canGoForward);

				return;
			}

			IBrowserView browserView = m_Client.GetBrowserView(browser);

			if (browserView != null)
			{
				browserView.NotifyLoadingStateChanged();
			}

			OnLoadingStateChangeSync(
				browserView,
				browser,
				isLoading,
				canGoBack,
				canGoForward);
		}

		protected virtual void OnLoadingStateChangeSync(
			IBrowserView browserView,
			CefBrowser browser,
			bool isLoading,
			bool canGoBack,
			bool canGoForward)
		{
		}

		/// <summary>
		/// Signature used to run OnLoadError again through the dispatcher.
		/// </summary>
		private delegate void OnLoadErrorDelegate(
			CefBrowser browser,
			CefFrame frame,
			CefErrorCode errorCode,
			string errorText,
			string failedUrl);

		protected override void OnLoadError(
			CefBrowser browser,
			CefFrame frame,
			CefErrorCode errorCode,
			string errorText,
			string failedUrl)
		{
			if (m_Dispatcher.CheckAccess() == false)
			{
				m_Dispatcher.Invoke(
					new OnLoadErrorDelegate(
						OnLoadError),
					browser,
					frame,
					errorCode,
					errorText,
					failedUrl);

				return;
			}

			IBrowserView browserView = m_Client.GetBrowserView(browser);
            if (browserView != null)
            {
                // CEF error codes are negative, so negating the code passes a positive number to
                // the view.
                browserView.NotifyLoadFailed(frame.Identifier, frame.IsMain, frame.Name, failedUrl, -(int)errorCode, errorText);
            }

			OnLoadErrorSync(
				browserView,
				browser,
				frame,
				errorCode,
				errorText,
				failedUrl);
		}

		protected virtual void OnLoadErrorSync (
			IBrowserView browserView,
			CefBrowser browser,
			CefFrame frame,
			CefErrorCode errorCode,
			string errorText,
			string failedUrl)
		{
		}

		protected override void OnLoadStart (
			CefBrowser browser,
			CefFrame frame)
		{
			if (m_Dispatcher.CheckAccess() == false)
			{
				m_Dispatcher.Invoke(
					new Action<CefBrowser, CefFrame>(
						OnLoadStart),
					browser,
					frame);

				return;
			}

			IBrowserView browserView = m_Client.GetBrowserView(browser);
            if (browserView != null)
            {
                browserView.NotifyLoadStart(frame.Identifier, frame.IsMain, frame.Name, frame.Url);
            }

			OnLoadStartSync(browserView, browser, frame);
		}

		protected virtual void OnLoadStartSync(
			IBrowserView browserView,
			CefBrowser browser,
			CefFrame frame)
		{
		}

		protected override void OnLoadEnd(
			CefBrowser browser,
			CefFrame frame,
			int httpStatusCode)
		{
			if (m_Dispatcher.CheckAccess() == false)
			{
				// OnLoadEndBase is dispatched directly instead of OnLoadEnd again, and unlike the
				// other callbacks there is no Sync hook.
				m_Dispatcher.Invoke(
					new Action<CefBrowser, CefFrame, int>(
						OnLoadEndBase),
					browser,
					frame,
					httpStatusCode);

				return;
			}

			OnLoadEndBase(browser, frame, httpStatusCode);
		}

		private void OnLoadEndBase(CefBrowser browser,
			CefFrame frame,
            int httpStatusCode)
		{
			// The global cookie store is flushed to disk after each load, with no completion
			// callback.
			CefCookieManager.Global.FlushStore(null);

			IBrowserView browserView = m_Client.GetBrowserView(browser);
            if (browserView != null)
            {
                browserView.NotifyLoadEnd(frame.Identifier, frame.IsMain, frame.Name, frame.Url, httpStatusCode);
            }
        }
	}

	/// <summary>
	/// Offscreen render handler that forwards CEF paint, cursor and popup calls to the BrowserView
	/// registered for the browser; calls for browsers with no view, or with a view of another type,
	/// are ignored.
	/// </summary>
	public class IxneviaCefRenderHandler : CefRenderHandler
	{
		private IBrowserViewProvider m_Client;

		public IxneviaCefRenderHandler(IBrowserViewProvider i_Client)
		{
			m_Client = i_Client;
		}

		/// <summary>
		/// Screen metrics always come from the primary monitor, whatever monitor the view is on;
		/// returning true tells CEF the structure was filled.
		/// </summary>
		protected override bool GetScreenInfo(CefBrowser browser, CefScreenInfo screenInfo)
		{
			// Get primary monitor info
			System.Windows.Forms.Screen primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
			var bounds = primaryScreen.Bounds;
			screenInfo.Rectangle = new CefRectangle(
				bounds.X,
				bounds.Y,
				bounds.Width,
				bounds.Height);

			// Get primary monitor available size
			var workingArea = primaryScreen.WorkingArea;
			screenInfo.AvailableRectangle = new CefRectangle(
				workingArea.X,
				workingArea.Y,
				workingArea.Width,
				workingArea.Height);

			// Get primary monitor color depth
			screenInfo.Depth = primaryScreen.BitsPerPixel;
            return true;
		}

		protected override bool GetViewRect(
			CefBrowser browser,
			ref CefRectangle rect)
		{
			var view = m_Client.GetBrowserView(browser) as BrowserView;
			if (view == null)
			{
				// False means no view rectangle was supplied for this browser.
				return false;
			}

			return view.GetViewRect(ref rect);
		}

		protected override void OnCursorChange(
			CefBrowser browser,
			IntPtr cursorHandle,
			CefCursorType type,
			CefCursorInfo customCursorInfo)
		{
            System.Action action = null;

            var view = m_Client.GetBrowserView(browser) as BrowserView;
            if (view != null)
            {
                var d = view.Dispatcher;

                // action is always null at this point, so a new delegate is built on every call.
                if (action == null)
                { 
                    action = () =>
                    {
                        // ownsHandle is false, so releasing the wrapper does not close the cursor
                        // handle, which belongs to CEF.
                        var cursor = System.Windows.Interop.CursorInteropHelper.Create(new Microsoft.Win32.SafeHandles.SafeFileHandle(cursorHandle, false));
                        view.Cursor = cursor;
                    };
                }

                // Invoke blocks the CEF thread until the cursor is set on the UI thread.
                d.Invoke(action);
            }
		}

		protected override void OnPaint(
			CefBrowser browser,
			CefPaintElementType type,
			CefRectangle[] dirtyRects,
			IntPtr buffer,
			int width,
			int height)
		{
			var view = m_Client.GetBrowserView(browser) as BrowserView;
			if (view != null)
			{
				// View paints and popup paints go to separate BrowserView methods; any other
				// element type is dropped.
				if (type == CefPaintElementType.View)
				{
					view.HandleViewPaint(browser, type, dirtyRects, buffer, width, height);
				}
				else if (type == CefPaintElementType.Popup)
				{
					view.HandlePopupPaint(browser, type, dirtyRects, buffer, width, height);
				}
			}
		}

		protected override void OnPopupSize(CefBrowser browser, CefRectangle rect)
		{
			var view = m_Client.GetBrowserView(browser) as BrowserView;
			if (view != null)
			{
				view.SetPopupSize(rect);
			}
		}

		protected override void OnPopupShow(CefBrowser browser, bool show)
		{
			var view = m_Client.GetBrowserView(browser) as BrowserView;
			if (view != null)
			{
				view.SetPopupVisibility(show);
			}
		}

		protected override void OnScrollOffsetChanged(CefBrowser browser)
		{
		}
	}

	/// <summary>
	/// Each request increments the request counter atomically and records its URL before the host
	/// is checked.
	/// </summary>
	public class IxneviaPromoCefResourceHandler : CefResourceHandlerBase
	{
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

		/// <summary>
		/// Serves "ixnevia" host requests from &lt;app data&gt;/PromoCache. For any other host it
		/// returns an empty response and still reports the request as handled.
		/// </summary>
		protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            System.Threading.Interlocked.Increment(ref m_requestNo);

            m_Url = request.Url;
            getMimeType(request);

           	System.Uri uri = new System.Uri(request.Url);
            // The host name is compared without regard to case.
            if (uri.Host.Equals("ixnevia", StringComparison.OrdinalIgnoreCase))
            {
                // The leading slash is removed and the query stays, so the path "/img/a.png?v=2"
                // gives "img/a.png?v=2" as the relative file path.
                string strippedUrl = uri.PathAndQuery.Substring(1);
                
                string appDataPath = HelperCommonConfiguration.IxneviaAppDataFolder;
                string cacheFolder = Path.GetFullPath(Path.Combine(appDataPath, "PromoCache"));
                // GetFullPath resolves ".." segments before the prefix check. The trailing
                // separator makes the check reject both paths outside the folder, such as "../x",
                // and sibling folders like "PromoCacheOld".
                string fullPath = Path.GetFullPath(Path.Combine(cacheFolder, strippedUrl));

                string cachePrefix = cacheFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
                    ? cacheFolder
                    : cacheFolder + Path.DirectorySeparatorChar;
                if (!fullPath.StartsWith(cachePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                if (File.Exists(fullPath))
                {
                    m_responseData = File.ReadAllBytes(fullPath);
                    // The file bytes are stored before Continue, which tells CEF the response can
                    // be read.
                    callback.Continue();

                    return true;
                }
                else
                {
                    // A file that does not exist gives false, just like a path outside the cache.
                    return false;
                }
            }
            else
            {
                // A request to any other host is answered with an empty body and reported as
                // handled.
                m_responseData = null;
                callback.Continue();
            }

            return true;
        }
    }

    public sealed class IxneviaPromoSchemeHandlerFactory : CefSchemeHandlerFactory
	{
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            // A new handler is created for each request, so the per-request fields are never
            // shared between requests.
            return new IxneviaPromoCefResourceHandler();
        }
    }

	/// <summary>
	/// Refers to a JavaScript function in the renderer by its GUID. Only the browser id is stored,
	/// and the view is looked up again each time a message is sent.
	/// </summary>
	public class OWCefFunctionDescriptor : ODKv2API.JSFunctionDescriptor
	{
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

		public OWCefFunctionDescriptor(IBrowserViewProvider i_CefClient, Guid i_Guid, CefBrowser i_Browser)
			: base(i_Guid)
		{
			m_CefClient = i_CefClient;
			m_BrowserId = i_Browser.Identifier;
		}

		private IBrowserViewProvider m_CefClient;
		private int m_BrowserId;

		public override void Invoke(params object[] i_Args)
		{
			// Every plain Invoke is sent as an "AsyncInvokeFunction" message.
			InvokeSpecial("AsyncInvokeFunction", i_Args);
		}

		public void InvokeSpecial(string i_MsgName, params object[] i_Args)
		{
            try
            {
                CefProcessMessage msg = CefProcessMessage.Create(i_MsgName);

                // Message layout: argument 0 is the GUID as binary, argument 1 is the list of
                // encoded arguments.
                msg.Arguments.SetBinary(0, CefBinaryValue.Create(ID.ToByteArray()));

                // Convert the Args to CefListValue
                CefListValue cefArgsList = ConvertToCefListValue(i_Args);

                msg.Arguments.SetList(1, cefArgsList);

                // If the browser is no longer registered, or its view is not a
                // ControlBrowserViewBase, cbv is null and the exception from the next line is
                // caught and logged.
                ControlBrowserViewBase cbv = m_CefClient.GetBrowserView(m_BrowserId) as ControlBrowserViewBase;
                cbv.SendProcessMessage(CefProcessId.Renderer, msg);
            }
            catch (Exception e)
            {
                string args = "";
                foreach (object o in i_Args)
                    args += (o + ", ");
                // Failures are logged with the message name and argument values and are not
                // rethrown.
                s_Logger.LogError("Error at InvokeSpecial (have we closed an app?): " + i_MsgName + ", " + args);
                s_Logger.HandleCatch(e);
            }
		}

		/// <summary>
		/// Each argument is written to the list slot with the same index; a null array throws.
		/// </summary>
		public static CefListValue ConvertToCefListValue(object[] i_Args)
		{
			CefListValue argsList = CefListValue.Create();

			for (int i = 0; i < i_Args.Length; ++i)
			{
				object arg = i_Args[i];
                ConvertAndSetArgToCefList(arg, argsList, i);
			}

			return argsList;
		}

        /// <summary>
        /// Encodes one argument using the same prefixes IxneviaBasicCefClient decodes. The order of
        /// the checks matters: a JToken such as JArray implements IList but is kept out of the list
        /// branch, so it is sent as "O_" JSON. Only Int32 takes the int path; long, float and
        /// decimal fall through to JSON.
        /// </summary>
        public static void ConvertAndSetArgToCefList(object arg, CefListValue argsList, int i)
        {
            if (arg is string)
            {
                // The "S_" prefix matches the decoder in IxneviaBasicCefClient. For example, "abc"
                // is sent as "S_abc".
                argsList.SetString(i, "S_" + (string)arg);
            }
            else if (arg is Int32)
            {
                argsList.SetInt(i, (int)arg);
            }
            else if (arg is Double)
            {
                argsList.SetDouble(i, (double)arg);
            }
            else if (arg is Boolean)
            {
                argsList.SetBool(i, (bool)arg);
            }
            else if ((arg is System.Collections.IList) &&
                        !(arg is Newtonsoft.Json.Linq.JToken))
            {
                CefListValue subArgsList = CefListValue.Create();

                var col = (System.Collections.IList)arg;
                int count = col.Count; // do this check only once for better performance
                // Each list element is sent as indented JSON text with no type prefix, unlike
                // top-level strings.
                for (int j = 0; j < count; j++)
                {
                    // Don't use conversion to CefListValue here, because we don't need generic results,
                    //   we are responsible for specific objects, so use JSON

                    var obj = col[j];
                    var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
                    jsonSettings.Converters = new System.Collections.Generic.List<Newtonsoft.Json.JsonConverter>(
                        new Newtonsoft.Json.JsonConverter[]
                        {
                            new IxneVia.BL.Interfaces.Enums.Converters.MyVersionJsonConverter(),
                        });
                    // The element itself is set as the streaming context, so converters and
                    // serialization callbacks can read it.
                    jsonSettings.Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.File, obj);
                    string objJson = Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.Indented, jsonSettings);
                    subArgsList.SetString(j, objJson);
                }

                argsList.SetList(i, subArgsList);
            }
            else if (arg == null)
            {
                // The null check can come after the type tests because `is` is false for null.
                argsList.SetNull(i);
            }
            else
            {
                var jsonSettings = new Newtonsoft.Json.JsonSerializerSettings();
                jsonSettings.Context = new System.Runtime.Serialization.StreamingContext(System.Runtime.Serialization.StreamingContextStates.File, arg);
                string objJson = Newtonsoft.Json.JsonConvert.SerializeObject(arg, Newtonsoft.Json.Formatting.Indented, jsonSettings);
                // Any other object is sent as "O_" plus indented JSON; for example, an object with
                // property A set to 1 gives "O_{\n  \"A\": 1\n}".
                argsList.SetString(i, "O_" + objJson);
            }
        }
	}
}
