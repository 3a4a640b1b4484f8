/*
 * Answers store-resources URLs by splitting them into app icons and skin resources, both keyed by
 * an identifier in the third path segment and resolved through AppsManager's local app data. Each
 * lookup falls back in steps: the file on disk, then the first matching icon in the app's packages
 * cache folders, then a built-in default image. Skin requests can also ask for preview images, and
 * the fps preview is composed on the fly from two slices of one picture. Failures are logged
 * rather than thrown, and the handlers report true once the URL has enough segments.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using IxneVia.BL.Interfaces.Service.Store;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.ODKv2.Store;
using Xilium.CefGlue;
using LocalAppData = IxneVia.BL.Interfaces.Service.LocalAppData;
using Resources = IxneVia.Client.Core.Properties;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
    /// <summary>
    /// Handles store-resources:// urls.
    /// </summary>
    public class IxneviaStoreResourceResourceHandler : IxneviaResourcesResourceHandler
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Gets the URL host part.
        /// </summary>
        public override string Host
        {
            get
            {
                return "store-resources";
            }
        }

        /// <summary>
        /// Handles url.
        /// </summary>
        /// <param name="resourceHandler">The resource handler object.</param>
        /// <param name="request">The request object.</param>
        /// <param name="url">The URL to handle.</param>
        /// <param name="responseStream">The response stream.</param>
        /// <param name="responseLength">The response length.</param>
        /// <param name="redirectUrl">The redirect URL.</param>
        /// <returns>True if succeeded.</returns>
        public override bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl)
        {
            try
            {
                // Fewer than three segments is the only case where Open itself reports false; the
                // helpers add their own four-segment check.
                if (url.Segments.Length < 3)
                {
                    return false;
                }

                // A path like "/skin/abc/icon" splits into "/", "skin/", "abc/" and "icon", so
                // removing the last character of the second segment gives "skin".
                string resourceType = url.Segments[1].Remove(url.Segments[1].Length - 1);
                if (resourceType.Equals("skin", StringComparison.OrdinalIgnoreCase))
                {
                    //skin resource
                    return this.HandleSkinResourceUrl(url, ref responseStream);
                }
                else if (resourceType.Equals("app", StringComparison.OrdinalIgnoreCase))
                {
                    //app resource.
                    return this.handleAppResourceUrl(url, ref responseStream);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to handle store-resources {0}: {1}", url, ex);
            }

            // Unknown resource types and logged exceptions end here, leaving the response stream
            // as it was.
            return true;
        }

        /// <summary>
        /// Handles app-resources:// urls.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="responseStream">The response stream.</param>
        /// <returns>True if succeeded.</returns>
        /// <remarks>This will return the game icon in 32x32 resolution of a game in the Store.</remarks>
        private bool handleAppResourceUrl(Uri url, ref Stream responseStream)
        {
            try
            {
                if (url.Segments.Length < 4)
                {
                    return false;
                }

                // The identifier is the third segment minus its slash, "abc" for "/app/abc/icon".
                string uid = url.Segments[2].Remove(url.Segments[2].Length - 1);
                LocalAppData appData = AppsManager.Instance.GetAppData(uid);
                string iconPath = appData != null ? appData.IconPathOnDisk : null;
                // File.Exists returns false for a null path, so an unknown app goes to the
                // fallbacks; the ReadWrite share mode below lets the icon open while other handles
                // hold it for writing.
                if (File.Exists(iconPath))
                {
                    //read the relevant resource.
                    responseStream = new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                else
                {
                    // Try to load from the packages cache
                    Stream iconStream = appData != null ? TryToLoadIconFromPackagesCache(appData) : null;
                    // If neither the disk icon nor the packages cache has an image, the built-in
                    // default game icon is used.
                    if (iconStream != null)
                    {
                        responseStream = iconStream;
                    }
                    else
                    {
                        responseStream = new MemoryStream(Properties.Resources.DefaultGameIcon);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to handle app resource {0}: {1}", url, ex);
            }

            return true;
        }

        /// <summary>
        /// Attempts to load an icon PNG from the version folders
        /// of the app in the packages cache folder.
        /// </summary>
        /// <param name="appData">The local app data.</param>
        /// <returns>A stream with the icon image, or null if not found.</returns>
        private Stream TryToLoadIconFromPackagesCache(LocalAppData appData)
        {
            try
            {
                // Icons are searched one level below the app's folder, in
                // PackagesCacheFolder\<UID>\<subfolder>\.
                string uidFolder = Path.Combine(HelperCommonConfiguration.PackagesCacheFolder, appData.UID);
                if (!Directory.Exists(uidFolder))
                {
                    return null;
                }

                // Folders are visited in the order Directory.GetDirectories returns them, which is
                // not guaranteed to be sorted, so with several folders the chosen icon depends on
                // that order.
                string[] versionDirs = Directory.GetDirectories(uidFolder);

                // Names are tried in this priority within each folder, and the first existing file
                // ends both loops, so an earlier folder's icon.png beats a later folder's
                // IconMouseOver.png.
                string[] iconFileNames = new string[] { "IconMouseOver.png", "IconRegular.png", "icon.png" };

                foreach (string versionDir in versionDirs)
                {
                    foreach (string iconFileName in iconFileNames)
                    {
                        string iconPath = Path.Combine(versionDir, iconFileName);
                        if (File.Exists(iconPath))
                        {
                            return new FileStream(iconPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        }
                    }
                }
            }
            catch
            {
                // Best effort
            }

            // Any exception, including one from a null appData, ends in null so callers fall back
            // to their default image.
            return null;
        }


        private bool HandleSkinResourceUrl(Uri url, ref Stream responseStream)
        {
            // Tracks whether a stream was supplied; it only drives the not-found log, since the
            // method returns true either way.
            bool handled = false;

            try
            {
                if (url.Segments.Length < 4)
                {
                    return false;
                }

                string uid = url.Segments[2].Remove(url.Segments[2].Length - 1);
                LocalAppData appData = AppsManager.Instance.GetAppData(uid);

                // Empty strings instead of null keep Path.Combine below from throwing when the app
                // is unknown, and File.Exists simply reports false for them.
                string appPathOnDisk = "";
                string appIconPathOnDisk = "";
                if (appData != null)
                {
                    appPathOnDisk = appData.PathOnDisk ?? "";
                    appIconPathOnDisk = appData.IconPathOnDisk ?? "";
                }

                // Exactly four segments, as in "/skin/abc/icon", asks for the skin's icon; longer
                // paths carry a preview type in the fifth segment.
                if (url.Segments.Length == 4)
                {
                    //the app icon
                    if (File.Exists(appIconPathOnDisk))
                    {
                        handled = LoadFileToBuffer(appIconPathOnDisk, ref responseStream);
                    }
                    else
                    {
                        // Try to load from package cache, with dedicated skin fallback
                        Stream skinIconStream = TryToLoadIconFromPackagesCache(appData);
                        // Unlike app URLs, a skin without any icon gets the dedicated default skin
                        // image.
                        responseStream = skinIconStream ?? new MemoryStream(Resources.Store.Resources.DefaultSkinIcon);
                        handled = true;
                    }
                }
                else
                {
                    // The fifth segment is compared as it stands, so "/skin/abc/preview/dock"
                    // matches "dock" while a trailing slash would match nothing.
                    string previewType = url.Segments[4];
                    if (string.Equals(previewType, "dock", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(previewType, "windows", StringComparison.OrdinalIgnoreCase))
                    {
                        // This looks for previews\dockpreview.png or previews\windowspreview.png
                        // inside the skin folder, falling back to the matching built-in preview.
                        handled = LoadFileToBuffer(Path.Combine(appPathOnDisk, "previews\\" + previewType + "preview.png"), ref responseStream);

                        if (!handled)
                        {
                            if (string.Equals(previewType, "dock", StringComparison.OrdinalIgnoreCase))
                            {
                                responseStream = new MemoryStream(Resources.Store.Resources.DefaultDockPreview);
                            }
                            else
                            {
                                responseStream = new MemoryStream(Resources.Store.Resources.DefaultWindowsPreview);
                            }

                            handled = true; //always handled.
                        }
                    }
                    else if (string.Equals(previewType, "games", StringComparison.OrdinalIgnoreCase))
                    {
                        responseStream = new MemoryStream(Resources.Store.Resources.DefaultGamesPreview);
                        handled = true;
                    }
                    else if (string.Equals(previewType, "sounds", StringComparison.OrdinalIgnoreCase))
                    {
                        responseStream = new MemoryStream(Resources.Store.Resources.DefaultSoundsPreview);
                        handled = true;
                    }
                    else if (string.Equals(previewType, "fps", StringComparison.OrdinalIgnoreCase))
                    {
                        // Uses Images\FPS.png under the skin folder or a built-in picture; if
                        // composing fails, handled stays false and only the log records it.
                        handled = GenerateFpsPreview(Path.Combine(appPathOnDisk, "Images"), uid, ref responseStream);
                    }
                    else if (string.Equals(previewType, "cursors", StringComparison.OrdinalIgnoreCase))
                    {
                        // Cursors follow the dock pattern: the skin's own preview file, else the
                        // built-in default.
                        handled = LoadFileToBuffer(Path.Combine(appPathOnDisk, "previews\\cursorspreview.png"), ref responseStream);
                        if (!handled)
                        {
                            responseStream = new MemoryStream(Resources.Store.Resources.DefaultCursorsPreview);
                            handled = true;
                        }
                    }
                    else if (string.Equals(previewType, "colors", StringComparison.OrdinalIgnoreCase))
                    {
                        //not supported yet.
                    }
                }

                // This is reached for the "colors" type, for unrecognised types, for a failed fps
                // preview, and for an existing icon file that cannot be opened.
                if (!handled)
                {
                    _logger.LogError(string.Format("Resource/App not found for Uri {0}.", url), new object[0]);
                }
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to handle skin resource {0}: {1}", url, e);
            }

            return true;
        }

        /// <summary>
        /// Opens the file for reading into responseStream and returns true. An empty path, a
        /// missing file or an open failure returns false and leaves responseStream untouched, so
        /// callers pick their own fallback.
        /// </summary>
        private bool LoadFileToBuffer(string i_AppIconPathOnDisk, ref Stream responseStream)
        {
            if (string.IsNullOrEmpty(i_AppIconPathOnDisk) || !File.Exists(i_AppIconPathOnDisk))
            {
                return false;
            }

            try
            {
                responseStream = File.OpenRead(i_AppIconPathOnDisk);
            }
            catch
            {
                return false;
            }

            return true;
        }

        private bool GenerateFpsPreview(string i_AppPathOnDisk, string i_Uid, ref Stream responseStream)
        {
            try
            {
                // The as-cast yields null for non-Bitmap images, so the built-in preview also
                // covers that case.
                Bitmap bmpBackImage = null;
                if (File.Exists(Path.Combine(i_AppPathOnDisk, "FPS.png")))
                {
                    bmpBackImage = Image.FromFile(Path.Combine(i_AppPathOnDisk, "FPS.png")) as Bitmap;
                }

                if (bmpBackImage == null)
                {
                    bmpBackImage = (Bitmap)Image.FromStream(new MemoryStream(Resources.Store.Resources.DefaultFpsPreview));
                }

                // The left tile takes the 120x128 source region at (252,128) and the right tile
                // the region at (0,0), each stretched to 128x128 at x=4 and x=124. The tiles
                // overlap from 124 to 132, the right one is drawn on top, and a 4-pixel margin is
                // left at each edge.
                Bitmap imgFinal = new Bitmap(256, 128);
                using (Graphics grFinalImage = Graphics.FromImage(imgFinal))
                {
                    // High-quality settings matter because both slices are stretched from 120 to
                    // 128 pixels wide.
                    grFinalImage.SmoothingMode = SmoothingMode.HighQuality;
                    grFinalImage.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    grFinalImage.PixelOffsetMode = PixelOffsetMode.HighQuality;

                    //left image
                    grFinalImage.DrawImage(bmpBackImage, new Rectangle(4, 0, 128, 128), 252, 128, 120, 128, GraphicsUnit.Pixel);

                    //right image
                    grFinalImage.DrawImage(bmpBackImage, new Rectangle(124, 0, 128, 128), 0, 0, 120, 128, GraphicsUnit.Pixel);

                    //return the generated image as PNG
                    MemoryStream buffer = new MemoryStream();
                    imgFinal.Save(buffer, ImageFormat.Png);
                    // Save leaves the position at the end of the data, so rewinding lets the
                    // reader start at the first byte.
                    buffer.Position = 0;

                    responseStream = buffer;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any load or draw failure is logged at info level and returns false, leaving
                // responseStream as it was.
                _logger.LogInfo("Error while trying to generate FPS image for skin " + i_Uid + ": " + ex.Message, new object[0]);
            }

            return false;
        }
    }
}
