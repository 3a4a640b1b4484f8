/*
 * Exposes deletion to internal callers on absolute paths used as given, with no storage-space root
 * and no path check. delete validates its argument and probes the disk to choose between a file
 * and a directory. It then hands off to DeleteFile or DeleteDirectory, each of which reports its
 * own outcome to the optional callback.
 */
using System;
using System.IO;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Windows;
using Ixnevia.Cef.Browser.Views;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2
{
	internal class IxneviaInternalIO : ODKv2APILocalHelper, ODKv2API.Internal.IIxneviaInternalIO
	{
		public IxneviaInternalIO(IWebBrowser i_BrowserView, IExtension extension, ODKv2APILocalHelper parent) : base(i_BrowserView, extension, parent)
		{
		}

		/// <summary>
		/// Returns the same name as the extension-facing IO helper.
		/// </summary>
		protected override string Name
		{
			get { return "io"; }
		}

		private void DeleteDirectory(ODKv2API.Internal.DeleteParameters args, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			try
			{
				DirectoryInfo info = new DirectoryInfo(args.Path);
				// Recursive defaults to false when omitted. A non-empty directory then fails to
				// delete, and the exception message is returned.
				info.Delete(args.Recursive ?? false);
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			if (callback != null)
			{
				callback.Invoke(new ODKv2API.JSFunctionBaseResult
				{
					Success = true
				});
			}
		}

		private void DeleteFile(string path, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			try
			{
				var file = new FileInfo(path);
				file.Delete();
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = e.Message
					});
				}

				return;
			}

			if (callback != null)
			{
				callback.Invoke(new ODKv2API.JSFunctionBaseResult
				{
					Success = true
				});
			}
		}

		public void delete(ODKv2API.Internal.DeleteParameters args, ODKv2API.JSFunctionDescriptor<ODKv2API.JSFunctionBaseResult> callback)
		{
			try
			{
				// The null-conditional access catches null args as well as a null or empty path.
				if (string.IsNullOrEmpty(args?.Path))
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.JSFunctionBaseResult
						{
							Success = false,
							Error = "Missing path parameter"
						});
					}
					return;
				}

				// File.Exists and Directory.Exists return false rather than throwing for paths
				// they cannot reach, so those paths fall into the not-found branch.
				if (File.Exists(args.Path))
				{
					DeleteFile(args.Path, callback);
				}
				else if (Directory.Exists(args.Path))
				{
					DeleteDirectory(args, callback);
				}
				else
				{
					if (callback != null)
					{
						callback.Invoke(new ODKv2API.JSFunctionBaseResult
						{
							Success = false,
							Error = "Could not find file or directory"
						});
					}
				}
			}
			catch (Exception e)
			{
				if (callback != null)
				{
					callback.Invoke(new ODKv2API.JSFunctionBaseResult
					{
						Success = false,
						Error = e.Message
					});
				}
			}
		}
	}
}
