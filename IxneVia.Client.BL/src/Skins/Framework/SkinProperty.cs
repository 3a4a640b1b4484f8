/*
 * Typed values a skin element can carry, with one subclass per kind of resource that the matching
 * property description produces. The base holds the property's name and IsProvided, which reports
 * whether the skin actually supplied the value. Subclasses whose constructors take no flag leave
 * IsProvided true.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace IxneVia.Client.BL.Skins.Framework
{
    public abstract class SkinProperty
    {
        public string Name { get; private set; }
        /// <summary>
        /// Defaults to true. Descriptions pass false when the file, the definition entry or the
        /// parse was missing, and the value is then null, empty or zero.
        /// </summary>
        public bool IsProvided { get; private set; }
        public SkinProperty(string i_Name, bool i_IsProvided = true)
        {
            Name = i_Name;
            IsProvided = i_IsProvided;
        }
    }

    public class ImageSkinProperty : SkinProperty
    {
        public ImageSource ImageSource { get; private set; }

        public ImageSkinProperty(string i_Name, ImageSource i_ImageSource, bool i_IsProvided):base(i_Name, i_IsProvided)
        {
            ImageSource = i_ImageSource;
        }
    }
    /// <summary>
    /// The main sound and the alternatives come from separately loaded files. MainMp3SoundBytes is
    /// null when the main file is missing or unreadable, and IsProvided stays true either way.
    /// </summary>
    public class Mp3SoundEffectSkinProperty : SkinProperty
    {
        public List<byte> MainMp3SoundBytes { get; set; }
        public List<List<byte>> AlternativeMp3SoundBytes { get; set; }

        public Mp3SoundEffectSkinProperty(string i_Name, List<byte> i_MainMp3SoundBytes, List<List<byte>> i_AlternativeMp3SoundBytes)
            : base(i_Name)
        {
            MainMp3SoundBytes = i_MainMp3SoundBytes;
            AlternativeMp3SoundBytes = i_AlternativeMp3SoundBytes;
        }
    }
    /// <summary>
    /// Also used for enum values, stored as the enum member's name.
    /// </summary>
    public class StringSkinProperty : SkinProperty
    {
        public string StringValue { get; set; }

        public StringSkinProperty(string i_Name, string i_string, bool i_IsProvided):base(i_Name, i_IsProvided)
        {
            StringValue = i_string;
        }
    }
    public class ColorSkinProperty : SkinProperty
    {
        /// <summary>
        /// Null when no valid color was found.
        /// </summary>
        public Color? Color { get; set; }

        public ColorSkinProperty(string i_Name, Color? i_Color, bool i_IsProvided) : base(i_Name, i_IsProvided)
        {
            Color = i_Color;
        }
    }

    public class ImageSequenceProperty : SkinProperty
    {
        /// <summary>
        /// Frames in ascending number order; this may be a deferred LINQ query over images that are
        /// already loaded.
        /// </summary>
        public IEnumerable<ImageSource> SortedImageSources { get; set; }

        public ImageSequenceProperty(string i_Name, IEnumerable<ImageSource> i_SortedImageSources,
            bool i_IsProvided) : base(i_Name, i_IsProvided)
        {
            SortedImageSources = i_SortedImageSources;
        }
    }

    public class ImageMatrixProperty : SkinProperty
    {
        /// <summary>
        /// Indexed [row, column]; every cell is null when the source image could not be loaded.
        /// </summary>
        public ImageSource[,] ImageSourceMatrix { get; set; }

        public ImageMatrixProperty(string i_Name, ImageSource[,] i_ImageSourceMatrix)
            : base(i_Name)
        {
            ImageSourceMatrix = i_ImageSourceMatrix;
        }
    }
    
    public class WindowPatchImagesProperty : SkinProperty
    {
        /// <summary>
        /// Null when the image is missing or its markers can't be found, although IsProvided
        /// remains true.
        /// </summary>
        public WindowPatchImages WindowPatch { get; set; }

        public WindowPatchImagesProperty(string i_Name, WindowPatchImages i_WindowPatchImages) 
            : base(i_Name)
        {
            WindowPatch = i_WindowPatchImages;
        }
    }

    public class WhitespaceSeparatedImageProperty : SkinProperty
    {
        public ImageSource ImageSource { get; set; }
        /// <summary>
        /// Number of transparent source pixels trimmed from each side of ImageSource.
        /// </summary>
        public Thickness Whitespace { get; set; }

        public WhitespaceSeparatedImageProperty(string i_Name, ImageSource i_ImageSource, Thickness i_Whitespace, bool i_IsProvided)
            : base(i_Name, i_IsProvided)
        {
            ImageSource = i_ImageSource;
            Whitespace = i_Whitespace;
        }
    }
    public class PlaceholderSkinProperty : SkinProperty
    {
        public PlaceholderSkinProperty(string i_Name)
            : base(i_Name)
        {
        }
    }
}
