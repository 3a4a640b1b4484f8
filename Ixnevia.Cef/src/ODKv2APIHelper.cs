/*
 * Base class for native API objects exposed to a page in a CEF browser. Each instance subscribes
 * to the browser view's call and listener events and acts only on those whose object name equals
 * its hierarchy string. That string is the parent's hierarchy, a dot, and the property name. Page
 * calls are dispatched by reflection to a same-named public method, on this object or on a
 * registered object chosen by id, after converting page values to parameter types. Events and
 * property sets go to the renderer as process messages. Children register with their parent and
 * are disposed with it. Loggers are cached per hierarchy string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using Newtonsoft.Json;
using ODKv2API;
using IxneVia.Client.CommonUtils.Logging;
using Ixnevia.Cef.API;
using Ixnevia.Cef.Browser;
using Ixnevia.Cef.Browser.Views;
using Xilium.CefGlue;
using System.Collections.Concurrent;
using Ixnevia.Extensions;
using System.Windows.Threading;
using Ixnevia.Cef.Common.Protocol;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Ixnevia.Cef
{
    public abstract class ODKv2APIHelper<TParentWindow> : IApiInstance where TParentWindow: class, IWebBrowserControlContainer
    {
        /// <summary>
        /// Shared by all instances and locked on itself in Logger. Instances with the same
        /// hierarchy string share one logger.
        /// </summary>
        private static Dictionary<string, ILogger> _appsLogger = new Dictionary<string, ILogger>(); // dictionary that holds the logger per API hierarchy

        /// <summary>
        /// Empty array that the default ExtraConverters returns.
        /// </summary>
        private readonly static JsonConverter[] kDefaultJsonConverter = new JsonConverter[0];

        #region Fields

        [JsonIgnore]
        /// <summary>
        /// Holds a reference to the browser view
        /// </summary>
        readonly public IWebBrowser BrowserView;

        [JsonIgnore]
        /// <summary>
        /// Reference to the running extension.
        /// </summary>
        readonly public IExtension Extension;

        #region Private Fields

        private ILogger _logger;

        /// <summary>
        /// Null for a root API built with the two-argument constructor.
        /// </summary>
        private readonly ODKv2APIHelper<TParentWindow> m_Parent;
        /// <summary>
        /// Name under which this API is exposed; it defaults to Name.
        /// </summary>
        private readonly string m_PropertyName;
        /// <summary>
        /// Full dotted path, set only by the parent-taking constructor. When it is null,
        /// HierarchyString falls back to m_PropertyName.
        /// </summary>
        private readonly string _hierarchyString;
        /// <summary>
        /// Created lazily by RegisterObject and keyed by object id.
        /// </summary>
        private Dictionary<string, IIxneviaObject> _objects;

        #endregion //Private Fields

        #endregion //Fields

        #region Properties

        /// <summary>
        /// Returns the BL constant name
        /// </summary>
        protected abstract string Name { get; }

        /// <summary>
        /// The logger instance.
        /// </summary>
        protected ILogger Logger
        {
            get {
                // Double-checked. The unlocked read skips the lock after the first use, and the
                // second check covers another thread that set _logger while this one waited.
                if (_logger != null)
                {
                    return _logger;
                }

                lock (_appsLogger)
                {
                    if (_logger != null)
                    {
                        return _logger;
                    }

                    // Reuses a logger another instance made for the same path, otherwise creates
                    // and caches one. For example, two instances at "a.b" share one logger.
                    if (!_appsLogger.TryGetValue(HierarchyString, out _logger))
                    {
                        _logger = LogHelper.GetLogger(HierarchyString);
                        _appsLogger[HierarchyString] = _logger;
                    }

                    return _logger;
                }
            }
        }

        /// <summary>
        /// Holds a reference to the popup window containing this browser
        /// </summary>
        protected TParentWindow ParentWindow { get; private set; }

        /// <summary>
        /// A reference to the parent API we're operating under. Null if the API we're 'under' is wrapping an instance
        /// </summary>
        [JsonIgnore]
        public ODKv2APIHelper<TParentWindow> Parent
        {
            get
            {
                return m_Parent;
            }
        }

        /// <summary>
        /// Falls back to "ODK" when there is no extension data. DisplayName in turn falls back to
        /// AppName.
        /// </summary>
        protected string AppName => Extension?.Data?.Name ?? "ODK";
        protected string DisplayName => Extension?.Data?.DisplayName ?? AppName;

        [JsonIgnore]
        protected bool Disposed { get; private set; }

        private string HierarchyString => _hierarchyString ?? m_PropertyName;
        #endregion // Properties

        #region Constructor
        /// <summary>
        /// Chains to the two-argument constructor first, which subscribes to browser events. Name
        /// is called from the constructors, so a derived override runs before the derived
        /// constructor body and must not depend on fields that body sets.
        /// </summary>
        public ODKv2APIHelper(IWebBrowser browserView, IExtension extension, ODKv2APIHelper<TParentWindow> parent , string propertyName = null)
            : this(browserView, extension)
        {
            m_Parent = parent;
            // The parent keeps the child in its list and disposes it in its own Dispose.
            m_Parent?.AddChild(this); //notify parent about a new child
            m_PropertyName = propertyName ?? Name;
            // Example: a parent at "app" with property "camera" gives "app.camera". A parent with
            // an empty hierarchy gives just "camera".
            if (m_Parent != null && !string.IsNullOrEmpty(parent?.HierarchyString))
            {
                _hierarchyString = parent.HierarchyString + "." + m_PropertyName;
            }
            else
            {
                _hierarchyString = m_PropertyName;
            }
        }

        public ODKv2APIHelper(IWebBrowser browserView, IExtension extension)
        {
            BrowserView = browserView;
            // Every instance on this view receives every call and filters by hierarchy. Dispose
            // removes these handlers.
            BrowserView.OnRunJavascriptCallback += OnRunJavascriptCallback;
            BrowserView.OnEventListenerAdded += OnEventListenerAdded;
            BrowserView.OnEventListenerRemoved += OnEventListenerRemoved;
            Extension = extension;

            // The parent window is resolved now if the control is already parented. Otherwise
            // resolution waits for BrowserViewCreated.
            if (BrowserView.Control.GetParent() != null)
            {
                initParentWindow();
            }
            else
            {
                BrowserView.BrowserViewCreated += BrowserView_BrowserViewCreated;
            }

            // The parent-taking constructor assigns m_PropertyName again after this chained call
            // returns.
            m_PropertyName = Name;
        }
        #endregion //Constructor

        #region Methods

        /// <summary>
        /// Lock shared by Dispose, the object registry and event sends.
        /// </summary>
        protected object syncObject = new object();

        private List<ODKv2APIHelper<TParentWindow>> _childApis = new List<ODKv2APIHelper<TParentWindow>>();
        private void AddChild(ODKv2APIHelper<TParentWindow> child)
        {
            _childApis.Add(child);
        }

        /// <summary>
        /// Unsubscribes itself first, so the parent window is resolved once per subscription.
        /// </summary>
        private void BrowserView_BrowserViewCreated(object sender, EventArgs e)
        {
            if (BrowserView != null)
            {
                BrowserView.BrowserViewCreated -= BrowserView_BrowserViewCreated;
                initParentWindow();
            }
        }

        private void ODKv2APIHelper_Loaded(object sender, EventArgs e)
        {
            if (BrowserView != null)
            {
                BrowserView.BrowserViewCreated -= BrowserView_BrowserViewCreated;
                initParentWindow();
            }
        }

        private void initParentWindow()
        {
            // The as-cast yields null when the control's parent is not a TParentWindow, and the
            // hook then receives null.
            ParentWindow = BrowserView.Control.GetParent() as TParentWindow;
            OnParentWindowInitialized(ParentWindow);
        }

        /// <summary>
        /// An event that is raised when the parent window is initialized.
        /// Doesn't guarantee HTML or window contents are loaded.
        /// </summary>
        /// <param name="i_ParentWindow">The parent window</param>
        protected virtual void OnParentWindowInitialized(TParentWindow i_ParentWindow) { }

        /// <summary>
        /// Off the dispatcher thread, Dispose queues itself onto the dispatcher and returns. When
        /// Application.Current is null the condition is also true, the null-conditional call does
        /// nothing, and no disposal takes place.
        /// </summary>
        public virtual void Dispose()
        {
            if (Application.Current?.Dispatcher?.CheckAccess() != true)
            {
                Application.Current?.Dispatcher?.BeginInvoke((Action)Dispose, new object[] { });
                return;
            }

            lock (syncObject)
            {
                try
                {
                    // Children are disposed first, each in its own try, so one child's failure
                    // does not stop the others.
                    _childApis?.ForEach(x =>
                    {
                        try
                        {
                            x?.Dispose();
                        } catch (Exception e)
                        {
                            Logger.LogErrorEx("error disposing api '" + Name + "' handler: " + (x?.Name), e);
                        }
                    });

                    // Removes the handlers the constructor added, so the browser stops calling
                    // into this instance.
                    if (BrowserView != null)
                    {
                        BrowserView.BrowserViewCreated -= BrowserView_BrowserViewCreated;
                        BrowserView.OnRunJavascriptCallback -= OnRunJavascriptCallback;
                        BrowserView.OnEventListenerAdded -= OnEventListenerAdded;
                        BrowserView.OnEventListenerRemoved -= OnEventListenerRemoved;
                        BrowserView.BrowserViewCreated -= BrowserView_BrowserViewCreated;
                        _objects?.Clear();
                    }
                }
                catch (Exception e)
                {
                    Logger?.LogWarningEx("Dispose |" + HierarchyString + "| api error (ext: " + DisplayName + ").", e);
                }
                finally
                {
                    // The child list is cleared even if unhooking threw.
                    _childApis?.Clear();
                }
            }            

            // Set after the lock is released. InvokeEvent and InvokeEventImp check this flag and
            // return early.
            Disposed = true;
            ParentWindow = default(TParentWindow);

            // A later Logger access fetches the cached logger for this path again.
            _logger = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Sends SetProperty with [hierarchy + "." + name, value]. The value is converted by the
        /// callback rules, so a string "x" goes out as "S_x". Until the browser has a main-frame
        /// URL, the call is skipped with a warning.
        /// </summary>
        protected void SetProperty(string i_PropertyName, object i_Value)
        {
            WebBrowser wb = BrowserView as WebBrowser;

            if (wb == null || String.IsNullOrEmpty(wb.MainFrameUrl))
            {
                Logger.LogWarning(string.Format("Tried to set property {0} to {1} but the context is not yet initialized.", i_PropertyName, i_Value));
                return;
            }

            using (CefProcessMessage msg = MessagesFactory.CreateBrowserMessage(BrowserMessage.SetProperty))
            using (CefListValue cefListValue = msg.Arguments)
            {
                cefListValue.SetString(0, HierarchyString + "." + i_PropertyName);
                OWCefFunctionDescriptor.ConvertAndSetArgToCefList(i_Value, cefListValue, 1);
                wb.SendProcessMessage(CefProcessId.Renderer, msg, "");
            }
        }

        /// <summary>
        /// Queues the send on the extension's event thread, so the caller does not wait on the
        /// send. Nothing happens without an extension. Logged parameter text is cut to 20
        /// characters.
        /// </summary>
        public void InvokeEvent(string i_EventName, object i_Parameter, string i_HierarchyOverride = "")
        {
            try
            {
                if (Disposed)
                {
                    return;
                }
                Extension?.InvokeEventsThread.Enqueue(() => InvokeEventImp(i_EventName, i_Parameter, i_HierarchyOverride));
            }
            catch (Exception ex)
            {
                try
                {
                    Logger?.LogErrorEx($"Failed to InvokeEvent {i_EventName} with param {(i_Parameter?.ToString().Substring(0, Math.Min(20, i_Parameter.ToString().Length)) ?? "")} and hierarchy {i_HierarchyOverride}", ex); // we have issues with i_Parameter.ToString() being too long
                }
                catch
                {
                    
                }
            }
        }

        private void InvokeEventImp(string i_EventName, object i_Parameter, string i_HierarchyOverride = "")
        {
            try
            {
                if (Disposed)
                {
                    return;
                }
                if (this is IIxneviaObject) //if this is an object we need to add an additional namespace to this event
                {
                    // Events from registered objects get the id as a suffix. For example "changed"
                    // on object "7" becomes "changed_7".
                    i_EventName = i_EventName + "_" + (this as IIxneviaObject).GetId();
                }
                if (BrowserView == null)
                {
                    if (LogHelper.LogVerboseEnabled)
                        Logger.LogVerbose($"{DisplayName} Not invoking event {i_EventName} with param {(i_Parameter == null ? "null" : i_Parameter.ToString().Substring(0, Math.Min(20, i_Parameter.ToString().Length)))} and hierarchy {i_HierarchyOverride} - has the app closed?");
                    return;
                }

                if (LogHelper.LogVerboseEnabled)
                    Logger.LogVerbose("[" + DisplayName + "] invoking event '"+ i_EventName + "'");

                using (CefProcessMessage msg = MessagesFactory.CreateBrowserMessage(BrowserMessage.InvokeEvent))
                {
                    CefListValue cefListParam = null;

                    using (CefListValue cefListValue = msg.Arguments)
                    {
                        if (!String.IsNullOrEmpty(i_HierarchyOverride)) //Use hierarchy override in case app has multiple parents to the ODK event (cameraApi1 is a 'parent' of odk()
                        {
                            // The override replaces everything after the first path segment. For
                            // example, hierarchy "root.cam" with override "other" and event "e"
                            // gives "root.other.e".
                            var parts = HierarchyString.Split('.');
                            cefListValue.SetString(0, parts[0] + "." + i_HierarchyOverride + "." + i_EventName);
                        }
                        else
                        {
                            cefListValue.SetString(0, HierarchyString + "." + i_EventName);
                        }

                        // A null parameter leaves slot 1 unset, so the message carries only the
                        // event path.
                        if (i_Parameter != null)
                        {
                            cefListParam = CefListValue.Create();
                            OWCefFunctionDescriptor.ConvertAndSetArgToCefList(i_Parameter, cefListParam, 0);
                            cefListValue.SetList(1, cefListParam);
                        }

                        // Sends under syncObject, so an event send does not overlap Dispose or
                        // object registration.
                        lock (syncObject)
                        {
                            (BrowserView as WebBrowser)?.SendProcessMessage(CefProcessId.Renderer, msg, "");
                        }
                        cefListParam?.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                try
                {
                    Logger.LogErrorEx($"Failed to InvokeEvent {i_EventName} with param {(i_Parameter?.ToString().Substring(0, Math.Min(20, i_Parameter.ToString().Length)) ?? "")} and hierarchy {i_HierarchyOverride}", e);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Execute JavaScript from the current running app
        /// </summary>
        /// <param name="i_Javascript">The javascript string to execute</param>
        public void ExecuteJavascript(string i_Javascript)
        {
            if (BrowserView == null)
            {
                return;
            }

            this.BrowserView.ExecuteJavaScript(i_Javascript, string.Empty);
        }

        /// <summary>
        /// Execute JavaScript method from the current running app in a safe way (by name)
        /// </summary>
        /// <param name="i_MethodName">The method name we want to call</param>
        /// <param name="i_Args">The method parameters</param>
        public void ExecuteMethod(string i_MethodName, params string[] i_Args)
        {
            if (BrowserView == null)
            {
                return;
            }

            // Each argument is escaped and wrapped in single quotes, and the method name is
            // inserted unchanged. For example ExecuteMethod("f", "a'b") runs f('a`b');. With no
            // arguments it runs f();. A null array makes Select throw ArgumentNullException.
            i_Args = i_Args.Select(arg => "'" + safeJSString(arg) + "'").ToArray();
            string javascript = i_MethodName + "(" + string.Join(",", i_Args) + ");";
            BrowserView.ExecuteJavaScript(javascript, "");
        }

        private string safeJSString(string i_Arg)
        {
            // Backslashes are doubled first, so the backslashes added for \r and \n are not
            // doubled again. Single quotes become backticks rather than being escaped.
            return i_Arg.Replace("\\", "\\\\").Replace("'", "`").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        #endregion //Methods

        /// <summary>
        /// Derived classes can add converters used when page objects are read into parameter types.
        /// </summary>
        protected virtual JsonConverter[] ExtraConverters => kDefaultJsonConverter;

        /// <summary>
        /// Set true when a listener for this hierarchy is added. The listener-removed path does not
        /// reset it.
        /// </summary>
        [JsonIgnore]
        public bool IsRegisteredToEvent
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns null for an id that is already registered, leaving the earlier object in place,
        /// and also returns null on any error. Otherwise it returns the id with the object's
        /// contract.
        /// </summary>
        protected OdkObjectIdentifier RegisterObject(IIxneviaObject i_Object)
        {
            lock (syncObject)
            {
                try
                {
                    string objId = i_Object.GetId();
                    if (_objects?.ContainsKey(objId) == true)
                    {
                        return null;
                    }
                    _objects = _objects ?? new Dictionary<string, IIxneviaObject>();
                    _objects.Add(objId, i_Object);
                    return new OdkObjectIdentifier() { OdkObjectContract = i_Object.GetContract(), Id = objId };
                }

                catch (Exception e)
                {
                    Logger.LogErrorEx("Error on registering ODK object.", e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown id or before any object has been registered.
        /// </summary>
        public IIxneviaObject GetObjectById(string i_Id)
        {
            lock (syncObject)
            {
                IIxneviaObject result = null;
                _objects?.TryGetValue(i_Id, out result);
                return result;
            }
        }

        #region Events

        private void OnEventListenerAdded(JavascriptCallbackInfo jsInfo)
        {
            if (jsInfo.ObjectName != HierarchyString)
            {
                return;
            }
            IsRegisteredToEvent = true;
            // The trailing arguments are not read. This path forwards to the virtual hooks only
            // for this hierarchy.
            this.OnEventListenerChanged(true, jsInfo.ObjectName, jsInfo.FunctionName, null, null);
        }

        private void OnEventListenerRemoved(JavascriptCallbackInfo jsInfo)
        {
            if (jsInfo.ObjectName != HierarchyString)
            {
                return;
            }
            this.OnEventListenerChanged(false, jsInfo.ObjectName, jsInfo.FunctionName, null, null);
        }

        private void OnEventListenerChanged(bool add, string eventNamespace, string eventName, object[] p, string a)
        {
            try
            {
                if (eventNamespace != HierarchyString)
                {
                    return;
                }

                if (add)
                {
                    OnEventListenerAdded(eventName);
                }
                else
                {
                    OnEventListenerRemoved(eventName);
                }
            }
            catch (Exception e)
            {
                Logger.LogErrorEx(String.Format("OnEventListenerChanged [{0}] error: {1}.{2} url:{3}",
                     (add ? "added" : "removed"), eventNamespace, eventName, BrowserView?.StartUrl ?? ""), e);
            }
        }

        /// <summary>
        /// Tries each candidate type in order, and within it each public method with the requested
        /// name. The first method that accepts the argument count and runs without throwing wins.
        /// If none does, a failure message goes back to the page.
        /// </summary>
        private void OnRunJavascriptCallback(JavascriptCallbackInfo jsInfo)
        {
            try
            {
                if (jsInfo.ObjectName != HierarchyString)
                {
                    return;
                }

                List<Type> types;
                object objectToWorkOn = this;
                try
                {
                    // An unknown id makes objectToWorkOn null, and GetType then throws. The catch
                    // searches this class's type, but Invoke on the null target throws for
                    // instance methods, so the call ends in the failure path.
                    if (!String.IsNullOrEmpty(jsInfo.OdkObjectId))
                    {
                        objectToWorkOn = GetObjectById(jsInfo.OdkObjectId);
                    }
                    var t = objectToWorkOn.GetType();
                    // Looks for an interface named "I" plus the class name, such as CameraApi and
                    // ICameraApi. If it exists, only that interface and then the class are
                    // searched; otherwise every interface, then the class.
                    var i = t.GetInterface(string.Concat("I", t.Name));
                    types = i == null ? t.GetInterfaces().ToList() : new List<Type>() { i };
                    types.Add(t);
                }
                catch
                {
                    types = new List<Type>() { GetType() };
                }

                bool succeeded = false;
                Exception lastRunException = null;

                foreach (var type in types)
                {
                    var methods = type.GetMethods().Where(i_X => (i_X.Name == jsInfo.FunctionName));
                    foreach (var mi in methods)
                    {
                        var methodParameterListInfo = mi.GetParameters();
                        //If the function's parameters are within our required bounds.
                        if (methodParameterListInfo.Where(i_X => !i_X.Attributes.HasFlag(ParameterAttributes.Optional | ParameterAttributes.HasDefault)).ToArray().Count() <= jsInfo.Parameters.Count() && jsInfo.Parameters.Count() <= methodParameterListInfo.Count())
                        {
                            var invokeParameters = new object[methodParameterListInfo.Length];
                            for (int index = 0; index < jsInfo.Parameters.Length; ++index)
                            {
                                var paramType = methodParameterListInfo[index].ParameterType;
                                // Page objects come in as dictionaries (or JObjects) and are read into the
                                // parameter's type the same way.
                                if (jsInfo.Parameters[index] is JObject || jsInfo.Parameters[index] is IDictionary<string, object>)
                                {
                                    // Page objects go through a JSON round trip into the parameter
                                    // type. An object parameter gets Json.NET's untyped result, a
                                    // JToken.
                                    var objectString = JsonConvert.SerializeObject(jsInfo.Parameters[index]);

                                    //fix object parameters
                                    if (paramType == typeof(object))
                                    {
                                        invokeParameters[index] = JsonConvert.DeserializeObject(objectString, null, ExtraConverters);
                                    }
                                    else
                                    {
                                        invokeParameters[index] = JsonConvert.DeserializeObject(objectString, paramType, ExtraConverters);
                                    }
                                }
                                else if (paramType.IsEnum) //CEF can't serialize enums - converting to string/int
                                {
                                    var strParam = jsInfo.Parameters[index] as string;
                                    if (strParam != null)
                                    {
                                        try
                                        {
                                            invokeParameters[index] = Enum.Parse(paramType, strParam, true);
                                            continue;
                                        }
                                        catch
                                        {
                                            invokeParameters[index] = Enum.ToObject(paramType, 0);
                                            continue;
                                        }
                                    }
                                    else if (jsInfo.Parameters[index] is int)
                                    {
                                        invokeParameters[index] = Enum.ToObject(paramType, (int)jsInfo.Parameters[index]);
                                    }
                                }
                                else
                                {
                                    // Typed arrays are converted element by element through
                                    // ToString and Parse, so ["1", 2] for int[] becomes [1, 2].
                                    // Null elements become "", 0 or false. If Parse or a null
                                    // first element throws, the raw object[] is passed on, and
                                    // Invoke then rejects it for a typed array.
                                    if (paramType.IsArray && jsInfo.Parameters[index] is object[])
                                    {
                                        try
                                        {
                                            object[] objArray = jsInfo.Parameters[index] as object[];
                                            if (paramType.GetElementType() == typeof(string))
                                            {
                                                invokeParameters[index] = Array.ConvertAll(objArray, x => (x == null) ? "" : x.ToString());
                                            }
                                            else if (paramType.GetElementType() == typeof(double))
                                            {
                                                invokeParameters[index] = Array.ConvertAll(objArray, x => (x == null) ? 0 : double.Parse(x.ToString()));
                                            }
                                            else if (paramType.GetElementType() == typeof(int))
                                            {
                                                invokeParameters[index] = Array.ConvertAll(objArray, x => (x == null) ? 0 : int.Parse(x.ToString()));
                                            }
                                            else if (paramType.GetElementType() == typeof(bool))
                                            {
                                                invokeParameters[index] = Array.ConvertAll(objArray, x => (x == null) ? false : bool.Parse(x.ToString()));
                                            }
                                            else if (objArray?.Length > 0 && objArray[0].GetType() == typeof(JObject))
                                            {
                                                var objectString = JsonConvert.SerializeObject(jsInfo.Parameters[index]);

                                                //fix object parameters
                                                if (paramType == typeof(object))
                                                {
                                                    invokeParameters[index] = JsonConvert.DeserializeObject(objectString, null, ExtraConverters);
                                                }
                                                else
                                                {
                                                    invokeParameters[index] = JsonConvert.DeserializeObject(objectString, paramType, ExtraConverters);
                                                }
                                            }
                                            else
                                            {
                                                invokeParameters[index] = jsInfo.Parameters[index];
                                            }
                                            continue;
                                        }
                                        catch
                                        {
                                            invokeParameters[index] = jsInfo.Parameters[index];
                                            continue;
                                        }
                                    }

                                    // A page callback given to a typed callback parameter becomes that typed callback.
                                    invokeParameters[index] = jsInfo.Parameters[index] is OWCefFunctionDescriptor function
                                        && paramType.IsGenericType && paramType.GetGenericTypeDefinition() == typeof(JSFunctionDescriptor<>)
                                        ? function.ToTyped(paramType.GetGenericArguments()[0])
                                        : jsInfo.Parameters[index];
                                }
                            }

                            try
                            {
                                // Missing trailing parameters take their declared defaults. An
                                // exception thrown by the method itself is also caught here, so
                                // the search moves on to the next same-named candidate.
                                for (int index = jsInfo.Parameters.Count(); index < methodParameterListInfo.Count(); ++index)
                                    invokeParameters[index] = methodParameterListInfo[index].DefaultValue;
                                mi.Invoke(objectToWorkOn, invokeParameters);
                                succeeded = true;
                                break;
                            }
                            catch (Exception e)
                            {
                                lastRunException = e;
                                Logger.LogVerboseEx("[" + DisplayName + "] RunJavascript JS error: " + jsInfo.FunctionName, e);
                            }

                            // Marked handled after every fitting candidate is tried, including
                            // ones that threw.
                            jsInfo.Handled = true;
                        }
                    }

                    if (succeeded)
                    {
                        break;
                    }
                }

                if (succeeded)
                {
                    jsInfo.Handled = true;
                }
                else
                {
                    // The page is told the call failed. The last exception is logged as critical,
                    // and an attached debugger breaks here.
                    IxneviaBasicCefClient.SendFailToInvokeMethodMessage(BrowserView, jsInfo.ObjectName, jsInfo.FunctionName, "Make sure the right parameters are passed.");
                    Logger.LogCriticalEx(string.Format("RunJavascript JS error: {0}", jsInfo.FunctionName), lastRunException ?? new Exception("RunJavascript JS error"));
                    if (System.Diagnostics.Debugger.IsAttached)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogErrorEx("OnRunJavascriptCallback error " + jsInfo.FunctionName, e);
            }
        }

        /// <summary>
        /// Hooks for derived classes, called with only the event name after the hierarchy filter.
        /// </summary>
        protected virtual void OnEventListenerAdded(string eventName)
        {

        }

        protected virtual void OnEventListenerRemoved(string eventName)
        {

        }
        #endregion

        /// <summary>
        /// Unlike a plain as-cast, this throws InvalidCastException instead of returning null when
        /// this instance is not a T.
        /// </summary>
        public T GetApiImpl<T>() where T : class, IApiInstance
        {
            var type = typeof(T);
            if (!(this is T)) throw new InvalidCastException("is not of type " + type.ToString());
            return this as T;
        }
    }
}
