/*
 * Declares the XAML-constructible description tree that SkinLoader consumes: a SkinDescription
 * maps components to lists of SkinElementDescription, and each of those holds
 * SkinPropertyDescription objects. Each concrete description builds its SkinProperty from the skin
 * directory. Image descriptions read an image and may cut it into a grid, trim its transparent
 * border or split it into window patches. The sound description reads a main sound and its
 * numbered alternatives. Image descriptions share FilePath and ShouldFixDPI from
 * ImageSkinPropertyDescription.
 */
using System.Collections.Generic;
using System.Windows.Markup;
using Newtonsoft.Json.Linq;
using IxneVia.Client.BL.Utils;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IxneVia.Client.BL.Skins.Framework
{
    #region Skin Description enum helpers
    /// <summary>
    /// List that contains elements of type SkinElementDescription and a constructor which initializes the type as SkinElementDescriptionList
    /// This is needed for the construction of SkinElementComponentsDictionary with xaml, since xaml doesn't support nested square brackets (aka generic types)
    /// </summary>
    public class SkinElementDescriptionList : List<SkinElementDescription>
    {
        public SkinElementDescriptionList() { }
    }

    /// <summary>
    /// Dictionary that contains elements of values of type SkinElementDescriptionList and a constructor which initializes the type as SkinElementComponentsDictionary
    /// This is needed for the construction of SkinDescription with xaml, since xaml doesn't support nested square brackets (aka generic types)
    /// </summary>
    public class SkinElementComponentsDictionary : Dictionary<SkinComponentsEnum, SkinElementDescriptionList>
    {
        public SkinElementComponentsDictionary() { }
    }
    #endregion

    /// <summary>
    /// ContentProperty lets XAML children of a SkinDescription fill SkinElementComponents directly.
    /// The property stays null unless the XAML sets it, and SkinLoader rejects a null value.
    /// </summary>
    [ContentProperty("SkinElementComponents")]
    public class SkinDescription
    {
        public SkinElementComponentsDictionary SkinElementComponents { get; set; }
        /// <summary>
        /// Relative to SkinParameters.PathOnDisk; null or empty means there is no definitions file.
        /// </summary>
        public string DefinitionsRelativePath { get; set; }

        public SkinDescription() { }
    }

    /// <summary>
    /// XAML children become entries of SkinPropertyDescriptions; the parameterless constructor
    /// provides the empty list they are added to.
    /// </summary>
    [ContentProperty("SkinPropertyDescriptions")]
    public class SkinElementDescription
    {
        public string Name { get; set; }
        public List<SkinPropertyDescription> SkinPropertyDescriptions { get; set; }

        public SkinElementDescription(string i_Name, params SkinPropertyDescription[] i_SkinPropertyDescriptions)
        {
            Name = i_Name;
            SkinPropertyDescriptions = new List<SkinPropertyDescription>(i_SkinPropertyDescriptions);
        }

        public SkinElementDescription()
        {
            SkinPropertyDescriptions = new List<SkinPropertyDescription>();
        }
    }

    public abstract class SkinPropertyDescription
    {
        /// <summary>
        /// Called once per property in each skin load, with the skin root directory and the parsed
        /// definitions, which may be null.
        /// </summary>
        public abstract SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions);
        public string Name { get; set; }
        public SkinPropertyDescription(string i_Name)
        {
            Name = i_Name;
        }
        /// <summary>
        /// XAML creates descriptions through this constructor and sets Name afterwards as a
        /// property.
        /// </summary>
        public SkinPropertyDescription()
        {
        }
    }

    public class ImageSkinPropertyDescription : SkinPropertyDescription
    {
        /// <summary>
        /// Relative to the skin root passed to GenerateProperty.
        /// </summary>
        public string FilePath { get; set; }
        public bool ShouldFixDPI { get; set; }

        protected BitmapImage LoadBitmapImage(string i_CurrentSkinDirectoryPath)
        {
            return LoadBitmapImage(i_CurrentSkinDirectoryPath, ShouldFixDPI);
        }

        protected BitmapImage LoadBitmapImage(string i_CurrentSkinDirectoryPath, bool i_ShouldFixDPI)
        {
            return ImageUtils.LoadBitmapImageFromPathOrDefault(Path.Combine(i_CurrentSkinDirectoryPath, FilePath), i_ShouldFixDPI);
        }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            BitmapImage bitmapImage = LoadBitmapImage(i_CurrentSkinDirectoryPath);
            // A null load result marks the property not provided.
            return new ImageSkinProperty(Name, bitmapImage, bitmapImage != null);
        }
    }

    public class WindowPatchImagesPropertyDescription : ImageSkinPropertyDescription
    {
        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            WindowPatchImages windowPatch = null;
            // Loads with i_ShouldFixDPI false; ShouldFixDPI is passed on only to the cropped
            // sections.
            BitmapSource bitmapImage = LoadBitmapImage(i_CurrentSkinDirectoryPath, i_ShouldFixDPI: false);
            if (bitmapImage != null)
            {
                // Converted to a System.Drawing bitmap because the splitter reads pixels with
                // GetPixel.
                windowPatch = WindowPatchImageSplitter.CreateSplitPatchImagesOrDefault(ImageUtils.BitmapSourceToBitmap(bitmapImage), ShouldFixDPI);
            }
            return new WindowPatchImagesProperty(Name, windowPatch);
        }
    }
    
    public class ImageMatrixPropertyDescription : ImageSkinPropertyDescription
    {
        public int Rows { get; set; }
        public int Columns { get; set; }
        public int ColumnWidth { get; set; }
        public int RowHeight { get; set; }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            // Loaded directly rather than through LoadBitmapImage, but with the same path and
            // ShouldFixDPI handling.
            BitmapImage bitmapImage = ImageUtils.LoadBitmapImageFromPathOrDefault(Path.Combine(i_CurrentSkinDirectoryPath, FilePath), ShouldFixDPI);
            ImageSource[,] bitmapImageMatrix = new ImageSource[Rows, Columns];

            if (bitmapImage != null)
            {
                for (int rowIndex = 0; rowIndex < Rows; rowIndex++)
                {
                    for (int columnIndex = 0; columnIndex < Columns; columnIndex++)
                    {
                        // Cell [r, c] is cut at x = c * ColumnWidth and y = r * RowHeight; with
                        // 32x16 cells, [2, 3] starts at (96, 32).
                        CroppedBitmap croppedBitmap = new CroppedBitmap(bitmapImage,
                            new Int32Rect(columnIndex * ColumnWidth, rowIndex * RowHeight, ColumnWidth, RowHeight));
                        // Frozen so the cropped image is immutable and usable from other threads.
                        croppedBitmap.Freeze();
                        
                        bitmapImageMatrix[rowIndex, columnIndex] = croppedBitmap;
                    }
                }
            }
            return new ImageMatrixProperty(Name, bitmapImageMatrix);
        }
    }

    public class WhitespaceSeparatedImagePropertyDescription : ImageSkinPropertyDescription
    {
        public bool ShouldSeparateHorizontally { get; set; }
        public bool ShouldSeparateVertically { get; set; }

        public WhitespaceSeparatedImagePropertyDescription()
        {
            // XAML sets only the attributes it names, so both directions are trimmed unless
            // disabled explicitly.
            ShouldSeparateHorizontally = true;
            ShouldSeparateVertically = true;
        }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            ImageSource imageSource = null;
            Thickness whitespace = new Thickness(0);
            bool isProvided = false;

            // As with window patches, the raw pixels are scanned and ShouldFixDPI applies only to
            // the trimmed result.
            BitmapSource bitmapImage = LoadBitmapImage(i_CurrentSkinDirectoryPath, i_ShouldFixDPI: false);
            if (bitmapImage != null)
            {
                WhitespaceSeparatedImage whitespaceSeparatedImage =
                    WhitespaceSeparatedImage.CreateWhitespaceSeparatedImageOrDefault(ImageUtils.BitmapSourceToBitmap(bitmapImage), ShouldFixDPI, ShouldSeparateHorizontally, ShouldSeparateVertically);
                if (whitespaceSeparatedImage != null)
                {
                    imageSource = whitespaceSeparatedImage.Image;
                    whitespace = whitespaceSeparatedImage.Whitespace;
                    // Not provided when the file can't be loaded or an enabled direction is fully
                    // transparent; the Thickness then stays 0.
                    isProvided = true;
                }
            }
            return new WhitespaceSeparatedImageProperty(Name, imageSource, whitespace, isProvided);
        }
    }

    public class Mp3SoundEffectSkinPropertyDescription : SkinPropertyDescription
    {
        public string FilePath { get; set; }

        public override SkinProperty GenerateProperty(string i_CurrentSkinDirectoryPath, JToken i_Definitions)
        {
            // Alternatives are searched in the main file's own directory, using its name as the
            // stem; SkinHelpers holds the naming rule.
            string directoryPath = Path.Combine(i_CurrentSkinDirectoryPath, Path.GetDirectoryName(FilePath));
            string fileFullPath = Path.Combine(i_CurrentSkinDirectoryPath, FilePath);
            string fileName = Path.GetFileName(FilePath);

            // Null when the main file is missing or unreadable; the alternatives are loaded
            // regardless.
            List<byte> mainMp3SoundBytes = SkinHelpers.LoadByteListFromPathOrDefault(fileFullPath);
            var alternativeMp3SoundBytes = SkinHelpers.LoadAlternativeMp3SoundBytes(fileName, directoryPath).ToList();

            return new Mp3SoundEffectSkinProperty(Name, mainMp3SoundBytes, alternativeMp3SoundBytes);
        }
    }
}
