/*
 * Opens the embedded browser's developer tools, either as a tab or in a separate window, using the
 * remote-debugging endpoint on localhost at the port from Settings. OpenDevTool checks the feature
 * and browser switches, then calls OpenDevtool inline or on a pool thread. That method reads the
 * endpoint's JSON target list and picks the entry whose URL contains the host's current URL. On
 * the UI thread it then either browses a named tab to that entry's frontend URL or falls back to
 * OpenOldStyleDevToolsWindow. Dispose and the window's Closed handler clear the tab name and
 * window fields, so a second Dispose does nothing.
 */
using Newtonsoft.Json;
using IxneVia.Client.BL.Framework;
using IxneVia.Client.CommonUtils.Features;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Actions;
using IxneVia.Client.Core.Properties;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Cef.Browser.Views.Controls.WPF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
  partial class DevToolsHelper : IDisposable
  {
    const string k_OwDevToolsSuffix = "Ixnevia Developer Tools";

    internal static string DevToolsRemoteUrl;
    static readonly string k_DevToolsJsonListUrl;

    string _devToolsUrl;
    string _devToolsTabName;
    private readonly IWebBrowserControl _browser;

    public WindowODKGeneric DevToolsWindow;

    const int k_DevToolsWindowWidth = 800;
    const int k_DevToolsWindowHeight = 350;

    static DevToolsHelper()
    {
      DevToolsRemoteUrl = string.Format("http://localhost:{0}/",
                                        Settings.Default.CefRemoteDebuggingPort);
      k_DevToolsJsonListUrl = DevToolsRemoteUrl + "json/list";

      System.Threading.ThreadPool.QueueUserWorkItem((state) =>
      {
        try
        {
          using (var request = System.Net.WebRequest.Create(k_DevToolsJsonListUrl).GetResponse())
          {
          }
        }
        catch { }
      });
    }

    public static void Init()
    {
    }

    public DevToolsHelper(IWebBrowserControl browser)
    {
      _browser = browser;
    }

    /// <summary>
    /// Resolves the stored frontend path against DevToolsRemoteUrl. A path starting with "/"
    /// replaces any path on the base and keeps its scheme, host and port.
    /// </summary>
    public string FullDevToolsUrl
    {
      get { return new Uri(new Uri(DevToolsRemoteUrl), _devToolsUrl).ToString(); }
    }

    /// <summary>
    /// Returns quietly when dev tools are turned off globally or for this browser. Every exception
    /// is swallowed: the outer catch covers the synchronous path, and the pool-thread path has its
    /// own catch.
    /// </summary>
    public void OpenDevTool(string appName, string windowName, bool async = true, bool openAsCEFDefaultStyle = false)
    {
      try
      {
        if (!CommonFeatures.kEnableDevtools)
        {
          return;
        }

        if (_browser.WebBrowser.DisableDevTools)
        {
          return;
        }

        bool isStandardWindow = _browser.WebBrowser.IsIxneviaWebBrowser;

        if (!async)
        {
          OpenDevtool(appName, windowName);
        }
        else
        {
          ThreadPool.QueueUserWorkItem((a) =>
              {
                try
                {
                  OpenDevtool(appName, windowName);
                }
                catch { }
              });
        }
      }
      catch { }
    }

    private void OpenDevtool(string appName, string windowName)
    {
      string startUrl;
      DevToolsItem relevantItem;
      // Blocking HTTP GET on the caller's thread, which is a pool thread when async is true. A
      // non-OK status or a null deserialized list ends the call without opening anything.
      using (var resp = (HttpWebResponse)System.Net.WebRequest.Create(k_DevToolsJsonListUrl).GetResponse())
      {
#region Fix Security & Quality issues
        if (resp.StatusCode != System.Net.HttpStatusCode.OK)
        {
          return;
        }
        //-- get response stream
        var respStream = resp.GetResponseStream();
        //-- prepare stream reader
        StreamReader sr;
        if (resp.CharacterSet == null)
        {
          sr = new StreamReader(respStream);
        }
        else
        {
          sr = new StreamReader(respStream, Encoding.GetEncoding(resp.CharacterSet));
        }
        //-- read all respponse text
        var respText = sr.ReadToEnd();
        //-- close streams
        resp.Close();
        sr.Dispose();
#endregion

        List<DevToolsItem> items = JsonConvert.DeserializeObject<List<DevToolsItem>>(respText);

        if (items == null) return;

        startUrl = _browser.WebBrowser.HostCurrentUrl?.ToLower();

        relevantItem = null;

        // Picks the first target whose Url contains the host's current URL, ignoring case. If
        // nothing matches, _devToolsUrl keeps the value from an earlier call, which may be null.
        if (!String.IsNullOrEmpty(startUrl))
        {
          relevantItem =
            items.FirstOrDefault(x => !string.IsNullOrEmpty(x.Url) && x.Url.IndexOf(startUrl, StringComparison.OrdinalIgnoreCase) != -1);
        }

        // The remaining steps run through RunOnGUI.RunGUIAsyncWithError, so _devToolsUrl is
        // assigned and the tab or window is opened there rather than on the request thread.
        RunOnGUI.RunGUIAsyncWithError(() =>
        {
          if (relevantItem != null && relevantItem.DevtoolsFrontendUrl != null)
            _devToolsUrl = relevantItem.DevtoolsFrontendUrl;

          // The tab path is skipped whenever OpenAsIxneviaWindow is true. When the tab path
          // returns false, the old-style window opens instead.
          if (!OpenAsIxneviaWindow && OpenDevToolsInOwBrowser(appName, windowName))
            return;

          OpenOldStyleDevToolsWindow();
        });
      }
    }

    /// <summary>
    /// True if the browser is an Ixnevia browser, or if the control asks for old-style or windowed
    /// dev tools.
    /// </summary>
    private bool OpenAsIxneviaWindow => _browser.WebBrowser.IsIxneviaWebBrowser ||
      _browser.IsOldStyleDevTools || _browser.DevToolsAsWindow;

    private bool OpenDevToolsInOwBrowser(string appName, string windowName)
    {
      try
      {
        if (string.IsNullOrEmpty(_devToolsUrl))
          return false;

        // With window "Main" and app "Chat", the name is "Main - Chat - Ixnevia Developer Tools".
        // Dispose closes the tab by this name.
        _devToolsTabName = string.Format("{0} - {1} - {2}", windowName, appName, k_OwDevToolsSuffix);
        // If both CurrentUrl and StartUrl are null, Replace throws, the catch returns false, and
        // the caller falls back to the window.
        var currentUrl = _browser.CurrentUrl ?? _browser.StartUrl;

        new ActionBrowseToUri()
        {
          URL = new Uri(new Uri(DevToolsRemoteUrl), _devToolsUrl).ToString(),
          TargetTabName = _devToolsTabName,
          IsDevTools = true,
          DevToolsUrl = currentUrl.Replace("ixnevia-extension", "devtools")
        }.InvokeManual();

        return true;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Runs when the dev-tools window closes and asks the host to close its dev tools. The finally
    /// block unsubscribes and clears the field even when Host is null or the call throws.
    /// </summary>
    void m_DevToolsWindow_Closed(object sender, EventArgs e)
    {
      try
      {
        if (_browser.WebBrowser.Host == null) return;
        _browser.WebBrowser.Host.CloseDevTools();
      }
      catch
      {
      }
      finally
      {
        if (DevToolsWindow != null)
          DevToolsWindow.Closed -= m_DevToolsWindow_Closed;
        DevToolsWindow = null;
      }
    }

    /// <summary>
    /// Closes the window only when its Tag points to this helper, so a window tagged for another
    /// helper is left open.
    /// </summary>
    public void Dispose()
    {
      if (!string.IsNullOrEmpty(_devToolsTabName))
      {
        ViewModels.WindowsManager.Instance.BrowserManagerObj.CloseTabByName_OBT(_devToolsTabName);
        _devToolsTabName = string.Empty;
      }

      if (DevToolsWindow != null && DevToolsWindow.Tag == this)
      {
        lock (DevToolsWindow)
        {
          DevToolsWindow.Tag = null;

          DevToolsWindow.Close();

          DevToolsWindow = null;
        }
      }
    }



    /// <summary>
    /// Maps one entry of the endpoint's JSON target list. Only Url and DevtoolsFrontendUrl are read
    /// here.
    /// </summary>
    public class DevToolsItem
    {
      [JsonProperty("description")]
      public string Description { get; set; }

      [JsonProperty("devtoolsFrontendUrl")]
      public string DevtoolsFrontendUrl { get; set; }

      [JsonProperty("id")]
      public string Id { get; set; }

      [JsonProperty("title")]
      public string Title { get; set; }

      [JsonProperty("type")]
      public string Type { get; set; }

      [JsonProperty("url")]
      public string Url { get; set; }

      [JsonProperty("webSocketDebuggerUrl")]
      public string WebSocketDebuggerUrl { get; set; }
    }
  }
}
