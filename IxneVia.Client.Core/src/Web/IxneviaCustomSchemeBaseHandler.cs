/*
 * Decides whether a custom-scheme resource handler may serve a requested path. In unrestricted
 * mode every path is allowed. In restricted mode the browser's extension must be an
 * ExtensionWebApp. The normalized path must also start with one of that app's videos, pictures or
 * app-data folders, looked up by its display name. When the app has a dock button title, its plain
 * name is also checked.
 */
using System;
using Ixnevia.Cef.Browser.Handlers;
using Ixnevia.Cef.Browser.Views;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.Core.ODKv2;
using Xilium.CefGlue;

namespace IxneVia.Client.Core.Web
{
	internal class IxneviaCustomSchemeBaseHandler : CefResourceHandlerBase
	{
		protected bool _isRestricted;
		protected readonly IWebBrowser _webBrwoser;

		public IxneviaCustomSchemeBaseHandler(bool isRestricted, IWebBrowser webBrwoser)
		{
			this._isRestricted = isRestricted;
			// The browser is kept only in restricted mode, so unrestricted handlers hold null and
			// never consult it.
			this._webBrwoser = (this._isRestricted ? webBrwoser : null);
		}

		protected bool AllowRestrictedPath(string path)
		{
			if (!this._isRestricted)
			{
				return true;
			}
			// This is reached only when a restricted handler was built with a null browser; access
			// is denied and the path is logged.
			if (this._webBrwoser == null)
			{
				CefResourceHandlerBase.s_Logger.LogError("webbrowser is null '" + path + "'", Array.Empty<object>());
				return false;
			}
			ExtensionWebApp extensionWebApp = this._webBrwoser.Extension as ExtensionWebApp;
			if (extensionWebApp == null)
			{
				return false;
			}
			// Normalizing here lets the prefix tests compare the path with folder paths normalized
			// the same way.
			path = IxneVia.Client.CommonUtils.PathUtils.NormalizePath(path);
			// The Name check runs only when DockButtonTitle is non-empty, so a path under a
			// Name-based folder passes only for such apps.
			return IxneviaCustomSchemeBaseHandler.IsRestrictedPath(path, extensionWebApp.ExtensionData.DisplayName) || (!string.IsNullOrEmpty(extensionWebApp.ExtensionData?.DockButtonTitle) && IxneviaCustomSchemeBaseHandler.IsRestrictedPath(path, extensionWebApp.ExtensionData?.Name));
		}

		protected static bool IsRestrictedPath(string path, string appName)
		{
			try
			{
				string extensionVideosFolder = IxneVia.Client.CommonUtils.PathUtils.NormalizePath(ExtensionUtils.GetExtensionVideosFolder(appName));
				// The prefix match ignores case, so folder F itself and anything beneath it match.
				if (path.StartsWith(extensionVideosFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
				string extensionPicturesFolder = IxneVia.Client.CommonUtils.PathUtils.NormalizePath(ExtensionUtils.GetExtensionPicturesFolder(appName));
				if (path.StartsWith(extensionPicturesFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
				string extensionAppDataFolder = IxneVia.Client.CommonUtils.PathUtils.NormalizePath(ExtensionUtils.GetExtensionAppDataFolder(appName));
				if (path.StartsWith(extensionAppDataFolder, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				// Any failure while resolving or comparing folders denies access instead of
				// propagating.
				CefResourceHandlerBase.s_Logger.LogErrorEx("error response stream error: '" + path + "' ('" + appName + "')", e);
				return false;
			}
		}
	}
}
