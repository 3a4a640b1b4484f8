/*
 * Wraps a file for the dialog listing. Its size, type description and small icon are computed once
 * at construction, with a shared file icon used when no icon is found.
 */
namespace IxneVia.Client.Core.ViewModels.FileDialog
{
    using IxneVia.Client.Core.Helpers;
    using System;
    using System.IO;
    using System.Windows.Media;

    public class FileInfoWrapper : FileSystemInfoWrapper
    {
        private string m_TypeText;

        public bool IsShortcut { get; private set; }

        public string ShortcutLocation { get; private set; }

        public long SizeInKiloBytes { get; private set; }

        public override string TypeText {
            get { return m_TypeText; }
        }

        private ImageSource m_Image;

        public override ImageSource Image {
            get { return m_Image; }
        }

        /// <summary>
        /// Loaded once for the type and shared by every file that gets no icon of its own.
        /// </summary>
        protected static ImageSource s_FileFallbackImage = GetIcon("File");

        public FileInfoWrapper(FileInfo fileInfo) : base(fileInfo)
        {
            // Rounds to the nearest kilobyte using Math.Round's default round-half-to-even rule:
            // 1536 bytes gives 2, 2560 bytes also gives 2, and 500 bytes gives 0.
            this.SizeInKiloBytes = (long)Math.Round(fileInfo.Length / 1024.0);
            m_TypeText = FileDialogHelper.GetFileTypeDescription(fileInfo.FullName);

            InitImage();
        }

        private void InitImage()
        {
            m_Image = FileDialogHelper.GetFileTypeSmallIconImageSource(Path);
            if(m_Image is null)
            {
                m_Image = s_FileFallbackImage;
            }
        }

        public override string MajorTypeText
        {
            get { return "File"; }
        }
    }
}
