/*
 * Holds one track's metadata and album cover. The path constructor reads the file's ID3 tags with
 * UltraID3Lib. The cover is first looked for as a jpg in the song's folder whose name contains the
 * GUID from a private tag frame. If none is found, an embedded picture frame is used, preferring
 * the front cover. FetchAlbumCoverFromFolder also works on its own with any folder and name
 * fragment. Dispose drops the cover and tag references and can force a garbage collection.
 */
using System;
using System.Linq;
using IxneVia.Client.CommonUtils.Logging;
using HundredMilesSoftware.UltraID3Lib;
using System.Net;
using Newtonsoft.Json;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.MusicPlayerControllerAdapters
{
    public class Song : IDisposable
    {
        private const String k_LastFMUrl = "http://ws.audioscrobbler.com/2.0/?method=album.getinfo&api_key=YOUR_LASTFM_API_KEY&artist={0}&album={1}&autocorrect=1";
        private static readonly ILogger s_Logger = LogHelper.GetLogger();

        #region Properties

        /// <summary>
        /// Leaves FilePath, FileUri and the cover unset; callers fill in the tag fields themselves.
        /// </summary>
        public Song()
        {
        }

        /// <summary>
        /// new Uri needs an absolute path and throws otherwise. Tag-reading errors are swallowed
        /// inside parseID3Tag, so an unreadable tag leaves Title, Artist and Album null.
        /// </summary>
        public Song(string i_Path)
        {
            FilePath = i_Path;
            FileUri = new Uri(FilePath);
            parseID3Tag();
        }

        public string FilePath { get; set; }
        public Uri FileUri { get; set; }

        public string Title { get; set; }
        public string Album { get; set; }
        public string Artist { get; set; }
        public string Year { get; set; }
        public string Comment { get; set; }
        public string Genre { get; set; }
        public UltraID3 UltraID3 { get; set; }
        /// <summary>
        /// Stays Guid.Empty unless a matching private frame is found.
        /// </summary>
        public Guid WMCollectionID { get; set; }

        public string AlbumCoverPath { get; set; }
        public System.Windows.Media.ImageSource m_AlbumCover;

        public System.Windows.Media.ImageSource AlbumCover
        {
            get { return m_AlbumCover; }
            set
            {
                // The comparison only skips a redundant assignment; no change notification is
                // raised.
                if (m_AlbumCover != value)
                {
                    m_AlbumCover = value;
                }
            }
        }

        public string ArtistAndAlbum
        {
            get
            {
                // Yields "Artist - Album", or just Artist when Album is null or empty.
                if (!String.IsNullOrEmpty(Album))
                {
                    return Artist + " - " + Album;
                }

                return Artist;
            }
        }

        public string AlbumArtKey
        {
            get
            {
                // Each part is dropped when it is empty or not a valid file name, because the key
                // is used as a file name. Album "A" with Artist "B" gives "A_B", and when both are
                // missing the key is "_".
                string album = (!String.IsNullOrEmpty(Album) && FileUtil.IsValidFileName(Album)) ? Album : String.Empty;
                string artist = (!String.IsNullOrEmpty(Artist) && FileUtil.IsValidFileName(Artist)) ? Artist : String.Empty;

                return album + "_" + artist;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Scans the folder's top-level jpg files in the order GetFiles returns them. When a name
        /// fragment is given, the first file whose lowercased name contains it wins and no other
        /// rule applies. Otherwise the last name containing "cover", "album" or "front" wins, but
        /// "albumartsmall.jpg" stops the scan at once. Returns null when nothing matches or loading
        /// fails.
        /// </summary>
        public static System.Windows.Media.ImageSource FetchAlbumCoverFromFolder(string i_Path, string i_RequestedFileNamePart)
        {
            System.Windows.Media.ImageSource albumCoverImageSource = null;
            try
            {
                if (System.IO.Directory.Exists(i_Path))
                {
                    // If access is denied, this array of nulls stays in place; the first ToLower
                    // call in the loop then throws, the outer catch logs it, and null is returned.
                    string[] files = new string[100];

                    try
                    {
                        files = System.IO.Directory.GetFiles(i_Path, "*.jpg", System.IO.SearchOption.TopDirectoryOnly);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        s_Logger.LogInfo("Unable to load cover file from HD: " + ex);
                    }
                    
                    string coverFilePath = string.Empty;

                    // file name containg "cover" or "album" or "front"
                    foreach (string file in files)
                    {
                        string fileName = System.IO.Path.GetFileName(file);
                        if (!string.IsNullOrEmpty(i_RequestedFileNamePart))
                        {
                            // The fragment is not lowercased here, so it only matches if the
                            // caller passes it in lowercase; a Guid's ToString output already is.
                            if(fileName.ToLower().Contains(i_RequestedFileNamePart))
                            {
                                coverFilePath = file;
                                break;
                            }
                            else
                            {
                                continue;
                            }
                        }

                        if (fileName.ToLower().Contains("cover") ||
                            fileName.ToLower().Contains("album") ||
                            fileName.ToLower().Contains("front"))
                        {
                            coverFilePath = file;
                            if (fileName.ToLower().Equals("albumartsmall.jpg"))
                            {
                                break;
                            }
                        }
                    }

                    if (!String.IsNullOrEmpty(coverFilePath))
                    {
                        try
                        {
                            System.Drawing.Bitmap bmp = null;
                            // The image is copied into a new Bitmap inside the using block, so the
                            // copy stays usable after the file stream is closed.
                            using(System.IO.Stream fs = System.IO.File.Open(coverFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                System.Drawing.Image img = System.Drawing.Image.FromStream(fs);
                                bmp = new System.Drawing.Bitmap(img);
                            }
                            if (bmp != null)
                            {
                               albumCoverImageSource =  GeneralUtils.ConvertBitmapToImageSourceAndFreeze(bmp);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            s_Logger.LogInfo("Unable to load cover file from HD: " + ex);
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                s_Logger.HandleCatch(ex, "Unable to load cover file from HD");
            }

            return albumCoverImageSource;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any exception ends parsing silently, so the fields read before it are kept.
        /// </summary>
        private void parseID3Tag()
        {
            try
            {
                UltraID3 = new UltraID3();
                UltraID3.Read(FilePath);

                // An empty title falls back to the file name; for "C:\m\01.mp3" the Title is
                // "01.mp3".
                Title = (!String.IsNullOrEmpty(UltraID3.Title)) ? UltraID3.Title : System.IO.Path.GetFileName(FilePath);
                Artist = UltraID3.Artist;
                Album = UltraID3.Album;
                
                // Add this section for finding the cover art.
                // Windows Media Player adds some information about the album art and that location of the img file - We are using this.
                foreach (ID3v2Frame id3v2Frame in UltraID3.ID3v2Tag.Frames)
                {
                    ID3v23PrivateFrame privFrame = id3v2Frame as ID3v23PrivateFrame;
                    if (privFrame != null)
                    {
                        if (privFrame.OwnerIdentifier == "WM/WMCollectionID")
                        {
                            // new Guid(byte[]) needs exactly 16 bytes. Any other length throws,
                            // and the outer catch then also skips the embedded-picture search
                            // below.
                            WMCollectionID = new Guid(privFrame.PrivateData);
                            AlbumCover = FetchAlbumCoverFromFolder(System.IO.Path.GetDirectoryName(FilePath),WMCollectionID.ToString());
                        }
                    }
                }

                //// Add this section for finding the cover art in the id3v2 tags
                if (AlbumCover == null)
                {
                    // Keeps the last picture frame it sees unless a front cover comes first, which
                    // stops the loop. For frames [back, front, other] it picks front; for [back,
                    // other] it picks other.
                    System.Drawing.Bitmap imageBitmap = null;
                    ID3FrameCollection id3FrameCollection = UltraID3.ID3v2Tag.Frames.GetFrames(HundredMilesSoftware.UltraID3Lib.CommonMultipleInstanceID3v2FrameTypes.Picture);
                    foreach (HundredMilesSoftware.UltraID3Lib.ID3v2Frame id3v2Frame in id3FrameCollection)
                    {
                        HundredMilesSoftware.UltraID3Lib.ID3v2PictureFrame pictureFrame =
                            (HundredMilesSoftware.UltraID3Lib.ID3v2PictureFrame)id3v2Frame;

                        imageBitmap = pictureFrame.Picture;

                        if ((HundredMilesSoftware.UltraID3Lib.PictureTypes.CoverFront ==
                                pictureFrame.PictureType))
                            break;
                    }
                    if (imageBitmap != null)
                    {
                        AlbumCover = imageBitmap.ConvertBitmapToImageSourceAndFreeze();
                        // The Bitmap is disposed once it has been converted to an ImageSource.
                        imageBitmap.Dispose();
                        imageBitmap = null;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private static byte[] downloadData(string url)
        {
            // Returns an empty array, not null, when the request fails, because every exception is
            // caught and logged.
            byte[] retVal = new byte[0];
            try
            {
                System.Net.WebRequest webReq = System.Net.WebRequest.Create(url);
                using (System.Net.WebResponse resp = webReq.GetResponse())
                {
                    using (System.IO.Stream stream = resp.GetResponseStream())
                    {
                        // Copies the response in 1024-byte chunks until Read returns 0, which
                        // marks the end of the stream.
                        byte[] buffer = new byte[1024];
                        using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
                        {
                            while (true)
                            {
                                int bytesRead = stream.Read(buffer, 0, buffer.Length);
                                if (bytesRead == 0)
                                {
                                    break;
                                }
                                memoryStream.Write(buffer, 0, bytesRead);
                            }
                            retVal = memoryStream.ToArray();
                            stream.Close();
                            memoryStream.Close();
                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_Logger.HandleCatch(ex, "");
            }

            return retVal;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Forces a garbage collection; openMediaFolder calls Dispose(false) on each song so that
        /// only one collection runs for the whole playlist.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        public void Dispose(bool i_Collect)
        {
            // Only the references are dropped; the image and tag objects are left for the garbage
            // collector.
            if (AlbumCover != null)
            {
                AlbumCover = null;
            }

            UltraID3 = null;

            if (i_Collect)
            {
                GC.Collect();
            }
        }

        #endregion
    }
}
