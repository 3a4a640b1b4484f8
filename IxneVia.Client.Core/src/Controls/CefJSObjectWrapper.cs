/*
 * Mirrors a JavaScript object tree for a CEF browser view. Each wrapper keeps local tables of
 * child objects, property values and method callbacks, and reports each creation, property set and
 * method registration to the renderer process as a named process message. An object is named by
 * its dotted path from the root wrapper, rebuilt from the parent chain for every message.
 * InvokeCustomMethod runs a registered callback on the browser view's dispatcher thread.
 */
using IxneVia.BL.Interfaces.Web;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxneVia.Client.Core.Controls
{
    class CefJSObjectWrapper : IJSObjectWrapper
    {
        ControlBrowserView m_BrowserView;        
        CefJSObjectWrapper m_Parent;

        Dictionary<string, IJSObjectWrapper> m_Objects = new Dictionary<string, IJSObjectWrapper>();
        Dictionary<string, IJSValue> m_Properties = new Dictionary<string, IJSValue>();
        Dictionary<string, JSCallbackDelegate> m_Methods = new Dictionary<string, JSCallbackDelegate>();

        /// <summary>
        /// The renderer is told about the object during construction, so the parent must be passed
        /// in here; a null parent makes this wrapper a root.
        /// </summary>
        public CefJSObjectWrapper(string i_Name, ControlBrowserView i_BrowserView, CefJSObjectWrapper i_Parent)
        {
            Name = i_Name;
            m_BrowserView = i_BrowserView;            
            m_Parent = i_Parent;

            createObjectRemotely();
        }

        private void createObjectRemotely()
        {
            var processMessage = Xilium.CefGlue.CefProcessMessage.Create("CreateObject");
            string objName = getHierarchyString();
            processMessage.Arguments.SetString(0, objName);

            m_BrowserView.SendProcessMessage(Xilium.CefGlue.CefProcessId.Renderer, processMessage);
        }

        private string getHierarchyString()
        {
            // Names are pushed from this object up to the root, and a Stack's ToArray returns them
            // in pop order, so the root comes first. Example: root app, child ui and grandchild
            // menu give app.ui.menu.
            Stack<string> hierarchyStack = new Stack<string>();
            hierarchyStack.Push(Name);

            CefJSObjectWrapper parent = m_Parent;

            while (parent != null)
            {
                hierarchyStack.Push(parent.Name);
                parent = parent.m_Parent;
            }
                                    
            string hierarchy = string.Join(".", hierarchyStack.ToArray());
            return hierarchy;
        }

        public string Name { get; private set; }

        public void SetProperty(string i_PropertyName, IJSValue i_JSValue)
        {
            // The indexer overwrites an existing entry, so setting the same name twice keeps the
            // last value and sends a second message.
            m_Properties[i_PropertyName] = i_JSValue;

            setPropertyRemotely(i_PropertyName, i_JSValue);
        }

        private void setPropertyRemotely(string i_PropertyName, IJSValue i_JSValue)
        {
            var processMessage = Xilium.CefGlue.CefProcessMessage.Create("SetProperty");
            string objName = getHierarchyString();
            string propStr = objName + "." + i_PropertyName;

            processMessage.Arguments.SetString(0, propStr);
            // Only the string form of the value is sent. Argument 0 is the full dotted path, for
            // example app.ui.title.
            processMessage.Arguments.SetString(1, i_JSValue.AsString());
            
            m_BrowserView.SendProcessMessage(Xilium.CefGlue.CefProcessId.Renderer, processMessage);  
        }

        public void SetCustomMethod(string i_MethodName, JSCallbackDelegate i_Callback)
        {
            // Only the dotted path goes to the renderer; the callback itself stays in this process
            // in m_Methods.
            m_Methods[i_MethodName] = i_Callback;

            setMethodRemotely(i_MethodName);
        }

        private void setMethodRemotely(string i_MethodName)
        {
            var processMessage = Xilium.CefGlue.CefProcessMessage.Create("SetCustomMethod");
            string objName = getHierarchyString();
            string methodStr = objName + "." + i_MethodName;

            processMessage.Arguments.SetString(0, methodStr);
            
            m_BrowserView.SendProcessMessage(Xilium.CefGlue.CefProcessId.Renderer, processMessage);
        }

        /// <summary>
        /// Unknown method names are ignored. Dispatcher.Invoke is synchronous, so the caller waits
        /// until the callback finishes on the UI thread. The callback receives this object's dotted
        /// path, the method name and the raw arguments.
        /// </summary>
        public void InvokeCustomMethod(string i_MethodName, object[] i_Args)
        {
            JSCallbackDelegate jSCallbackDelegate;

            if (m_Methods.TryGetValue(i_MethodName, out jSCallbackDelegate))
            {
                string parrentName = getHierarchyString();

                m_BrowserView.Dispatcher.Invoke(jSCallbackDelegate, parrentName, i_MethodName, i_Args);
            }
        }

        private IJSValue[] convertArgs(object[] i_Args)
        {
            var convertedValue = new IJSValue[i_Args.Length];

            for (int i = 0; i < i_Args.Length; i++)
            {
                object arg = i_Args[i];
                Type argType = arg.GetType();

                if (argType == typeof(string))
                {
                    convertedValue[i] = new CefJSValue((string)arg);
                }
            }

            return convertedValue;
        }

        public IJSObjectWrapper GetOrCreateObject(string i_ObjectName)
        {
            IJSObjectWrapper obj;

            // Children are cached by name, so only the first request creates a wrapper and sends
            // CreateObject; later calls return the same instance.
            if (!m_Objects.TryGetValue(i_ObjectName, out obj))
            {
                var name = new CefJSObjectWrapper(i_ObjectName, m_BrowserView, this);
                m_Objects.Add(i_ObjectName, name);
                obj = name;
            }

            return obj;
        }
        
        public IJSObjectWrapper GetObject(string i_ObjectName)
        {
            IJSObjectWrapper obj;
            // Returns null when no child with that name was created through GetOrCreateObject.
            m_Objects.TryGetValue(i_ObjectName, out obj);

            return obj;
        }

        public void RecreateObjectOnBrowser()
        {
        }

    }
}
