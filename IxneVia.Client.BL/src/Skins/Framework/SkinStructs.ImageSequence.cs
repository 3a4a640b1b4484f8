/*
 * Loads a numbered image sequence. FilePath names a pattern file. Every sibling file with the same
 * stem, an optional underscore and an integer, and the same extension, is loaded and ordered by
 * that integer.
 */
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace IxneVia.Client.BL.Skins.Framework
{
    public class ImageSequencePropertyDescription : SkinPropertyDescription
    {
        public bool ShouldFixDPI { get; set; }
        public string FilePath { get; set; }
        public bool ShouldFlipHorizontally { get; set; }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            IEnumerable<ImageSource> sortedImageSources = new List<ImageSource>();
            // Frames live in FilePath's directory under the skin root; a FilePath without a
            // directory part searches the root itself.
            string directoryPath = Path.Combine(i_CurrentSkinDirectoryPath, Path.GetDirectoryName(FilePath));
            bool isProvided;
            if (Directory.Exists(directoryPath))
            {
                // Marked provided as soon as the directory exists, even when no file matches and
                // the sequence is empty.
                isProvided = true;

                // <int,ImageSource> , int = the number of the image, it's respective imageSource
                var imageSourceDictionary = new Dictionary<int, ImageSource>();

                string expectedFileNameWithoutExtension = Path.GetFileNameWithoutExtension(FilePath);
                string expectedFileNameExtension = Path.GetExtension(FilePath);

                // Include files with or without the underscore, e.g. both InGameCounterClosed_00.png and InGameCounterClosed00.png
                foreach (string filePath in Directory.GetFiles(directoryPath, expectedFileNameWithoutExtension + "*"))
                {
                    // Example: with FilePath Anim/Frame.png, Frame_02.png and Frame1.png become
                    // frames 2 and 1. For duplicates such as Frame_1.png and Frame1.png, whichever
                    // file is listed first is kept.
                    SkinHelpers.AddFileToDictionaryIfValidFormat(imageSourceDictionary, filePath,
                        expectedFileNameWithoutExtension, expectedFileNameExtension, (i_FilePath) => {
                            return ImageUtils.LoadImageSourceFromPathOrDefault(i_FilePath, ShouldFixDPI, ShouldFlipHorizontally);
                        });
                }

                // Deferred query: the sort reruns each time SortedImageSources is enumerated, but
                // the images themselves are already loaded.
                sortedImageSources = imageSourceDictionary.OrderBy(entry => entry.Key).Select(entry => entry.Value);
            }
            else
            {
                isProvided = false;
            }

            return new ImageSequenceProperty(Name, sortedImageSources, isProvided);
        }
    }
}
