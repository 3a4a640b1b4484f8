/*
 * Mirrors a tree of JavaScript objects from the host into the CEF renderer process. Each wrapper
 * knows its name and parent, and sends a process message naming its dotted path from the root when
 * it is constructed, when a property is set and when a method is registered. Properties, callbacks
 * and child wrappers are also kept in local dictionaries, and children made through
 * GetOrCreateObject share this wrapper's browser view. InvokeCustomMethod later runs a registered
 * callback on the view's dispatcher thread. With no browser present, the remote steps are skipped
 * but the local state is still stored.
 */
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using Ixnevia.Cef.Common.Protocol;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.Core.Controls;
using System.Collections.Generic;
using Xilium.CefGlue;

namespace IxneVia.Client.Core
{
    class CefJSObjectWrapper : IJSObjectWrapper
    {
        /// <summary>
        /// Child wrappers keyed by name, so asking again for the same name returns the same
        /// instance and the creation message is not resent.
        /// </summary>
        private Dictionary<string, IJSObjectWrapper> m_Objects = new Dictionary<string, IJSObjectWrapper>();
        private ControlBrowserView m_BrowserView = null;
        private CefJSObjectWrapper m_Parent = null;

        /// <summary>
        /// Stored before the remote call, so these records exist even when no browser is present to
        /// send to.
        /// </summary>
        private Dictionary<string, IJSValue> m_Properties = new Dictionary<string, IJSValue>();
        private Dictionary<string, JSCallbackDelegate> m_Methods = new Dictionary<string, JSCallbackDelegate>();

        public CefJSObjectWrapper(string i_Name, ControlBrowserView i_BrowserView, CefJSObjectWrapper i_Parent)
        {
            Name = i_Name;
            m_BrowserView = i_BrowserView;
            m_Parent = i_Parent;

            // Sends at once, so a child's creation request always follows its parent's, because
            // the parent was constructed earlier.
            createObjectRemotely();
        }

        private void createObjectRemotely()
        {
            // Without a browser nothing is sent or queued for later; the object then exists only
            // on the host side.
            if (m_BrowserView.WebBrowser == null)
                return;
            using (var l_Message = MessagesFactory.CreateBrowserMessage(BrowserMessage.ProtocolCreateObjectRequest))
            {
                using (CefListValue l_Args = l_Message.Arguments)
                {
                    string l_Hierarchy = getHierarchyString();
                    l_Args.SetString(0, l_Hierarchy);
                    m_BrowserView.WebBrowser.SendProcessMessage(CefProcessId.Renderer, l_Message, "");
                }
            }
        }
        private string getHierarchyString()
        {
            // Walks up the parent chain, pushing each name. Popping therefore puts the root first:
            // grandchild "menu" under "ui" under "app" yields "app.ui.menu".
            Stack<string> l_Stack = new Stack<string>();
            l_Stack.Push(Name);
            CefJSObjectWrapper l_Parent = m_Parent;
            while (l_Parent != null)
            {
                l_Stack.Push(l_Parent.Name);
                l_Parent = l_Parent.m_Parent;
            }
            return string.Join(".", l_Stack.ToArray());
        }

        public string Name
        {
            get;
            private set;
        }
        public void SetProperty(string i_PropertyName, IJSValue i_JSValue)
        {
            m_Properties[i_PropertyName] = i_JSValue;
            setPropertyRemotely(i_PropertyName, i_JSValue);
        }
        private void setPropertyRemotely(string i_PropertyName, IJSValue i_JSValue)
        {
            if (m_BrowserView.WebBrowser == null)
                return;
            using (var l_Message = MessagesFactory.CreateBrowserMessage(BrowserMessage.ProtocolSetPropertyRequest))
            {
                using (CefListValue l_Args = l_Message.Arguments)
                {
                    string l_Hierarchy = getHierarchyString();
                    // Argument 0 is the full property path, e.g. "app.ui.title", and argument 1 is
                    // the value's AsString result, the only form the value takes in this message.
                    l_Args.SetString(0, l_Hierarchy + "." + i_PropertyName);
                    l_Args.SetString(1, i_JSValue.AsString());
                    m_BrowserView.WebBrowser.SendProcessMessage(CefProcessId.Renderer, l_Message, "");
                }
            }
        }

        public void SetCustomMethod(string i_MethodName, JSCallbackDelegate i_Callback)
        {
            // Registering an existing name replaces its callback and sends the request again.
            m_Methods[i_MethodName] = i_Callback;
            setMethodRemotely(i_MethodName);
        }
        private void setMethodRemotely(string i_MethodName)
        {
            if (m_BrowserView.WebBrowser == null)
                return;
            using (var l_Message = MessagesFactory.CreateBrowserMessage(BrowserMessage.ProtocolSetMethodRequest))
            {
                string l_Hierarchy = getHierarchyString();
                using (CefListValue l_Args = l_Message.Arguments)
                {
                    // Only the path goes to the renderer; the delegate itself stays on the host
                    // and is reached through InvokeCustomMethod.
                    l_Args.SetString(0, l_Hierarchy + "." + i_MethodName);
                    m_BrowserView.WebBrowser.SendProcessMessage(CefProcessId.Renderer, l_Message, "");
                }
            }
        }
        public void InvokeCustomMethod(string i_MethodName, object[] i_Args)
        {
            JSCallbackDelegate l_Delegate = null;
            // Names with no registered callback are ignored without any error.
            if (m_Methods.TryGetValue(i_MethodName, out l_Delegate))
            {
                string l_Hierarchy = getHierarchyString();
                // Dispatcher.Invoke is synchronous, so the caller blocks until the callback has
                // run on the view's thread; the callback receives the path, the method name and
                // the raw arguments.
                m_BrowserView.Dispatcher.Invoke(l_Delegate, l_Hierarchy, i_MethodName, i_Args);
            }
                
        }
        private IJSValue[] convertArgs(object[] i_Args)
        {
            IJSValue[] l_IJSVals = new IJSValue[i_Args.Length];
            for (int i = 0; i < i_Args.Length; i++)
            {
                var arg = i_Args[i];
                var type = arg.GetType();
                if (type == typeof(string))
                {
                    l_IJSVals[i] = new CefJSValue((string)arg);
                }
            }
            return l_IJSVals;
        }

        public IJSObjectWrapper GetOrCreateObject(string i_ObjectName)
        {
            IJSObjectWrapper l_MapObject;
            // Only the first request for a name constructs a wrapper, which sends its creation
            // request; later requests return the stored one.
            if (!m_Objects.TryGetValue(i_ObjectName, out l_MapObject))
            {
                CefJSObjectWrapper l_CefJSObjectWrapper = new CefJSObjectWrapper(i_ObjectName, m_BrowserView, this);
                
                m_Objects.Add(i_ObjectName, l_CefJSObjectWrapper);
                l_MapObject = l_CefJSObjectWrapper;
            }
            return l_MapObject;
        }
        public IJSObjectWrapper GetObject(string i_ObjectName)
        {
            IJSObjectWrapper l_MapObject;
            // Returns null for an unknown name and never creates a wrapper.
            m_Objects.TryGetValue(i_ObjectName, out l_MapObject);
            return l_MapObject;
        }

        public void RecreateObjectOnBrowser()
        {
        }
    }
}
