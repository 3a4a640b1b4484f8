/*
 * Serves media requests for a CEF resource handler by mapping URI path segments to local files,
 * in-memory screenshot bytes or cached JPEG data. Open asks GetInternalUriMedia to resolve the
 * URI; that method dispatches on the first path segment to helpers that yield either a ready
 * stream or a file path. Open then opens file paths as FileStreams, fills the MIME type and
 * length, and calls HandleStreamHeader. Screenshot and thumbnail paths are built under the
 * configured capture folders and rejected if they resolve outside them. GetIxneviaMedia is a
 * second lookup that returns a path or byte array instead of a stream, and most helpers log
 * exceptions and return null or false.
 */
using System;
using System.IO;
using System.Linq;
using IxneVia.Client.CommonUtils.Helper;
using IxneVia.Client.CommonUtils.Logging;
using OW = IxneVia.Client.Core;
using Xilium.CefGlue;
using Ixnevia.Cef;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.BL;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.Client.Core.Web.CEF.Handlers.IxneviaResourceHandlers
{
  public class IxneviaMediaUrlResourceHandler : IIxneviaResourceHandler
  {

    private static readonly ILogger _logger = LogHelper.GetLogger();

  public string Host
    {
      // Fixed host name this handler reports.
      get { return "media"; }
    }

  public bool Open(IxneviaCefResourceHandler resourceHandler, CefRequest request, Uri url, ref Stream responseStream, ref long responseLength, ref string redirectUrl)
    {
      // Seeded from the handler, so the ?? fallbacks in GetInternalUriMedia only replace a null
      // value and an existing type wins.
      string mimeType = resourceHandler.MimeType;
      // An unresolved URI still returns true, with responseStream left null by the out parameter.
      if (!GetInternalUriMedia(url, ref mimeType, out responseStream, out redirectUrl))
      {
        return true;
      }
      // Helpers for replays, videos and recordings return a path rather than a stream; it is
      // opened here and the redirect cleared, so a missing file leaves both the stream and the
      // redirect null.
      if (responseStream == null && !string.IsNullOrEmpty(redirectUrl))
      {
        if (File.Exists(redirectUrl))
        {
          responseStream = new FileStream(redirectUrl, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        redirectUrl = null;
      }

      if (string.IsNullOrEmpty(resourceHandler.MimeType))
      {
        resourceHandler.MimeType = mimeType;
      }

      // Main-frame requests never keep a redirect.
      if (request.ResourceType == CefResourceType.MainFrame)
      {
        redirectUrl = null;
      }

      if (!string.IsNullOrEmpty(redirectUrl))
      {
        redirectUrl = "file://" + redirectUrl;
        resourceHandler.AddFileRequestToWhiteList(request);
      }

      // -1 is reported whenever there is no stream to measure.
      responseLength = (responseStream != null) ? responseStream.Length : -1;

      // HEAD requests keep the length computed above but never carry a redirect.
      if (request.Method == "HEAD")
      {
        if (redirectUrl != null)
        {
          responseStream?.Dispose(); 
          responseStream = null;
        }
        redirectUrl = null;
      }

      resourceHandler.HandleStreamHeader(request);
      
      return true;
     
    }

    /// <summary>
    /// Convenience overload that guesses the MIME type from the URL text and discards the file
    /// path.
    /// </summary>
    internal static bool GetInternalUriMedia(Uri i_Uri, out string o_MimeType, out Stream o_Stream)
    {
      o_MimeType = CefUtils.GetUrlMimeType(i_Uri?.ToString() ?? string.Empty); 
      return GetInternalUriMedia(i_Uri, ref o_MimeType, out o_Stream, out _);
    }

    internal static bool GetInternalUriMedia(Uri i_Uri, ref string o_MimeType, out Stream o_Stream,out string o_filePath)
    {
      o_Stream = null;
      o_filePath = null;
      // The URI must have a segment after the root, otherwise indexing throws here; e.g.
      // /replays/a.mp4 gives Segments ["/", "replays/", "a.mp4"], so this is "replays/".
      string segment = i_Uri.Segments[1].ToLower();

      // No return on failure: a "memoryscreenshots/" segment contains none of the words below, so
      // it drops to the else branch, where the custom-screenshot check tests it again.
      if (segment.Contains("memoryscreenshots"))
      {
        byte[] buffer = GetMemoryScreenshot(i_Uri);
        if (buffer != null)
        {
          o_MimeType = o_MimeType ?? "image/bmp";
          o_Stream = new MemoryStream(buffer);
          return true;
        }
      }

      if (segment.Contains("replays"))
      {
        o_filePath = GetReplayPath(i_Uri);
        if (!string.IsNullOrEmpty(o_filePath))
        {
          o_MimeType = o_MimeType ?? "video/mp4";
          return true;
        }

      }
      else if (segment.Contains("videos"))
      {
        o_filePath = GetVideoPath(i_Uri);
        if (!string.IsNullOrEmpty(o_filePath))
        {
          o_MimeType = o_MimeType ?? "video/mp4";
          return true;
        }
      }
      else if (segment.Contains("thumbnails"))
      {
        Stream thumbnailStream = GetThumbnailStream(i_Uri);

        if (thumbnailStream != null)
        {
          o_MimeType = o_MimeType ?? "image/jpeg";
          o_Stream = thumbnailStream;
          return true;
        }
      }
      else if(segment.Contains("recordings"))
      {
        o_filePath = GetRecordingPath(i_Uri);
        if (!string.IsNullOrEmpty(o_filePath))
        {
          o_MimeType = o_MimeType ?? "video/mp4";
          return true;
        }
      }
      else
      {
        string path, mimeType;
        // Custom screenshot URLs return directly without trying the local-path route; the type
        // detected goes to a local, so o_MimeType keeps the value passed in.
        if (GetScreenshotFilePathCustomUrl(i_Uri, out path))
        {
          return GetCustomScreenShot(path, out mimeType, out o_Stream);
        }
        // Plain screenshot URLs resolve under the screen captures folder; the file's own
        // extension, not o_MimeType, decides whether it is served.
        string localPath = ConvertIxneviaMediaUriToLocalPath(i_Uri);
        if (localPath != null)
        {
          if (GetLocalMediaImage(localPath, out mimeType, out o_Stream))
            return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Expects /memoryscreenshots/{id}/{name}: e.g. /memoryscreenshots/42/shot1 parses id 42 and
    /// only returns data if the screenshot found has the name "shot1".
    /// </summary>
    internal static byte[] GetMemoryScreenshot(Uri uri)
    {
      try
      {
        if (!uri.Segments[1].Equals("memoryscreenshots/", StringComparison.OrdinalIgnoreCase))
          return null;

        int id;
        // The id segment still carries its trailing slash, so it is decoded and stripped before
        // parsing.
        if (!Int32.TryParse(HttpUtility.UrlDecode(uri.Segments[2]).Replace("/", ""), out id))
          return null;

        var screenshot = LoginSession.Instance.MediaManager.MemoryScreenshotCapturerObj.GetScreenshotByInternalId(id, true);

        if (screenshot == null || screenshot.Name != HttpUtility.UrlDecode(uri.Segments[3]))
          return null;

        return screenshot.Data;

      }
      catch (Exception e)
      {
        _logger.LogError("Could not get memory screenshot [url:{0}].", uri?.ToString() ?? "");
        _logger.HandleCatch(e);
      }

      return null;
    }

    /// <summary>
    /// The path lookup is delegated with the full URI string; the segment test here is exact,
    /// unlike the Contains test used by callers.
    /// </summary>
    internal static string GetReplayPath(Uri uri)
    {
      try
      {
        if (uri.Segments[1].Equals("replays/", StringComparison.OrdinalIgnoreCase))
        {
          return Capture.Helpers.GetReplaySrouceFilePath(uri.ToString());
        }
      }
      catch (Exception e)
      {
        _logger.LogError("Could not get replay path [url:{0}].", uri?.ToString() ?? "");
        _logger.HandleCatch(e);
      }
      return null;
    }

    private static string GetVideoPath(Uri uri)
    {
      try
      {
        if (uri.Segments[1].Equals("videos/", StringComparison.OrdinalIgnoreCase))
        {
          return IxneviaVideos.GetVideoResourcePath(uri.ToString());
        }
      }
      catch (Exception e)
      {
        _logger.LogError("Could not get video path [url:{0}].", uri?.ToString() ?? "");
        _logger.HandleCatch(e);
      }
      return null;
    }

    /// <summary>
    /// Derives the thumbnail from the video path: e.g. thumbnails/clip.mp4 maps into the video
    /// captures folder, then to a sibling Thumbnails folder with clip.jpg.
    /// </summary>
    private static Stream GetThumbnailStream(Uri uri)
    {
      try
      {
        string pathVideo = ConvertIxneviaMediaUriToLocalPath(uri);
        // File.Exists returns false for a null path, so an unmapped URI ends here with a log
        // entry.
        if (!File.Exists(pathVideo))
        {
          _logger.LogError($"Couldn't find video for thumbnail: {uri} ({pathVideo})");
          return null;
        }

        var fileInfo = new FileInfo(pathVideo);
        var fileName = fileInfo.Name;
        // The last four characters of the file name are taken as the extension and swapped for
        // ".jpg" by string Replace over the combined path.
        string pathThumb=Path.Combine(Path.Combine(Directory.GetParent(pathVideo).FullName,"Thumbnails"),fileName).Replace(fileName.Substring(fileName.Length-4,4),".jpg");
        if (!File.Exists(pathThumb))
        {
          _logger.LogError($"Couldn't find thumbnail: {pathThumb}");
          return null;
        }
        return new FileStream(pathThumb, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Error on GetThumbnailStream with url: " + uri, ex);
      }
      return null;
    }

    private static string GetRecordingPath(Uri uri)
    {
      try
      {
        if (uri.Segments[1].Equals("recordings/", StringComparison.OrdinalIgnoreCase))
        {
          return IxneviaStreaming.GetVideoResourcePath(uri.ToString());
        }
      }
      catch (Exception e)
      {
        _logger.LogError("Could not get recording path [url:{0}].", uri?.ToString() ?? "");
        _logger.HandleCatch(e);
      }
      
      return null;
    }

    /// <summary>
    /// Checks existence first, then lets GetLocalMediaImage pick the type and open the file.
    /// </summary>
    private static bool GetCustomScreenShot(string filePath, out string o_MimeType, out Stream o_Stream)
    {
      o_Stream = null;
      o_MimeType = string.Empty;

      try
      {
        if (!File.Exists(filePath))
        {
          return false;
        }

        return GetLocalMediaImage(filePath, out o_MimeType, out o_Stream);
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Error on get custom screen host: " + filePath, ex);
        return false;
      }
    }

    /// <summary>
    /// An existing file is served only for jpg, jpeg, png or bmp extensions; a path that is not a
    /// file is instead treated as a key into the session's screenshot collection.
    /// </summary>
    private static bool GetLocalMediaImage(string path, out string o_MimeType, out Stream o_Stream)
    {
      o_Stream = null;
      o_MimeType = string.Empty;
      try
      {
        if (string.IsNullOrEmpty(path))
        {
          return false;
        }

        if (File.Exists(path))
        {
          string extension = new FileInfo(path).Extension.ToLower();

          if (extension == ".jpg" || extension == ".jpeg")
          {
            o_MimeType = "image/jpeg";
          }
          else if (extension == ".png")
          {
            o_MimeType = "image/png";
          }
          else if (extension == ".bmp")
          {
            o_MimeType = "image/bmp";
          }
          else
          {
            return false;
          }

          o_Stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
          return true;
        }
        else
        {
          SCapture screenshot;

          // The collection is cast to BOCDictionary; a different runtime type throws and is caught
          // below as false.
          if (((BOCDictionary<string, SCapture>)LoginSession.Instance.MediaManager.Screenshots).TryGetValue(path, out screenshot))
          {
            var jpegData = screenshot.JpegRawData;

            // Empty JPEG data counts as not found.
            if (jpegData == null || jpegData.Length == 0)
              return false;

            o_MimeType = "image/jpeg";

            o_Stream = new MemoryStream(jpegData);
            return true;
          }
        }

        return false;

      }
      catch (Exception e)
      {
        _logger.LogErrorEx("Could not get local media url: " + path, e);
        return false;
      }
    }

    /// <summary>
    /// Requires /…screenshots…/…custom…/rest: segments from index 3 on are joined as they stand,
    /// since each keeps its trailing slash, e.g. "dir/", "a.png" gives "dir/a.png".
    /// </summary>
    internal static bool GetScreenshotFilePathCustomUrl(Uri uri, out string filePath)
    {
      filePath = string.Empty;
      try
      {
        if (uri == null)
          return false;
        if (uri.Segments.Length < 4)
          return false;
        if (!uri.Segments[1].ToLower().Contains("screenshots"))
          return false;
        if (!uri.Segments[2].ToLower().Contains("custom"))
          return false;
        for (var i = 3; i < uri.Segments.Length; i++)
        {
          filePath = filePath + uri.Segments[i];
        }
        filePath = Uri.UnescapeDataString(filePath);
        // filePath is left set even when the file is missing and false is returned.
        if (!File.Exists(filePath))
          return false;
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Error on get custom screenshot url: " + uri.ToString(), ex);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Only exact "screenshots/" or "thumbnails/" first segments map to a path; anything else, or
    /// fewer than three segments, yields null.
    /// </summary>
    public static string ConvertIxneviaMediaUriToLocalPath(Uri uri)
    {
      if (uri.Segments.Length < 3)
      {
        return null;
      }

      string segment = uri.Segments[1];

      if (segment.Equals("screenshots/", StringComparison.OrdinalIgnoreCase) || segment.Equals("thumbnails/", StringComparison.OrdinalIgnoreCase))
      {
        string path = string.Empty;
        // Segments already end in "/", so this adds a second one: /screenshots/sub/x.jpg builds
        // "sub//x.jpg", which the Replace below turns into "sub\x.jpg".
        for (int i = 2; i < uri.Segments.Length; i++)
        {
          path += uri.Segments[i];
          if (i < uri.Segments.Length - 1)
          {
            path += "/";
          }
        }

        path = HttpUtility.UrlDecode(path);

        // A thumbnails URL ending in .mp4 points at a video, so it resolves under the video
        // captures folder; all other cases use the screen captures folder.
        string baseFolder = uri.Segments[1].Equals("thumbnails/", StringComparison.OrdinalIgnoreCase) && uri.ToString().ToLower().EndsWith(".mp4") ? IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticGeneral.Folders_VideoCapturesFolder : IxneVia.Client.BL.Framework.Settings.SettingsBL.StaticGeneral.Folders_ScreenCapturesFolder;
        string localPath = Path.Combine(baseFolder, Uri.UnescapeDataString(path)).Replace("//", "\\");
        // Rejects paths such as sub/../../x.jpg whose full form leaves the base folder.
        if (!IsInsideFolder(baseFolder, localPath))
        {
          return null;
        }

        return localPath;
      }

      return null;
    }

    private static bool IsInsideFolder(string folder, string path)
    {
      try
      {
        // An empty folder means the current directory; the added separator stops "C:\Shots" from
        // matching "C:\ShotsOld\x".
        string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
          root += Path.DirectorySeparatorChar;
        }

        string fullPath = Path.GetFullPath(path);
        // Comparison ignores case.
        return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// o_Result is a file path string on success from the path lookup, or a byte array for a memory
    /// screenshot; false leaves it null.
    /// </summary>
    public static bool GetIxneviaMedia(Uri uri, out object o_Result, out string o_MimeType)
    {
      o_Result = null;
      o_MimeType = null;
      bool result = false;
      try
      {
        string path;
        result = GetIxneviaMediaLocalPath(uri, out path, out o_MimeType);
        if (result)
        {
          o_Result = path;
        }
        else if (uri.ToString().ToLower().Contains("memoryscreenshots"))
        {
          byte[] buffer = GetMemoryScreenshot(uri);
          if (buffer != null)
          {
            o_MimeType = "image/bmp";
            o_Result = buffer;
            return true;
          }
        }
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Error on GetIxneviaMedia:", ex);
      }

      return result;
    }

    /// <summary>
    /// Tests the whole lowercased URI rather than the first segment, so the first word found in
    /// this order wins, even one inside a file name.
    /// </summary>
    private static bool GetIxneviaMediaLocalPath(Uri uri, out string o_Path, out string o_MimeType)
    {
      o_Path = null;
      o_MimeType = null;
      try
      {
        if (uri.ToString().ToLower().Contains("replays"))
        {
          o_Path = GetReplayPath(uri);
          // The MIME type is set even when no path is found.
          o_MimeType = "video/mp4";
          if (!string.IsNullOrEmpty(o_Path))
            return true;
        }
        else if (uri.ToString().ToLower().Contains("videos"))
        {
          o_Path = GetVideoPath(uri);
          o_MimeType = "video/mp4";
          if (!string.IsNullOrEmpty(o_Path))
            return true;
        }
        else if (uri.ToString().ToLower().Contains("thumbnails"))
        {
          o_Path = ConvertIxneviaMediaUriToLocalPath(uri);
          o_MimeType = "image/jpeg";
          if (!string.IsNullOrEmpty(o_Path))
            return true;
        }
        else if (uri.ToString().ToLower().Contains("recordings"))
        {
          o_Path = GetRecordingPath(uri);
          o_MimeType = "video/mp4";
          if (!string.IsNullOrEmpty(o_Path))
            return true;
        }
        else
        {
          o_Path = ConvertIxneviaMediaUriToLocalPath(uri);
          // "gifs" anywhere in the URI selects image/gif; everything else in this branch is
          // reported as JPEG.
          if (uri.ToString().ToLower().Contains("gifs"))
          {
            o_MimeType = "image/gif";
          }
          else
          {
            o_MimeType = "image/jpeg";
          }
          if (!string.IsNullOrEmpty(o_Path))
            return true;
        }
      }
      catch (Exception ex)
      {
        _logger.LogErrorEx("Error on GetIxneviaMediaLocalPath:", ex);
      }

      return false;
    }
  }
}
