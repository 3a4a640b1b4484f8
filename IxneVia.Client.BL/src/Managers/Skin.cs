/*
 * A skin is modelled as a tree: a Skin holds named elements, each element holds named properties,
 * and each property subclass carries one kind of payload (image, ordered images, a 2D image grid,
 * MP3 bytes, a string or a nullable color). Placeholder types carry only a name. These classes
 * only store values; nothing here loads, validates or looks up entries by name.
 */
using System.Collections.Generic;
using System.Windows.Media;
using IxneVia.Client.BL.Managers;

namespace IxneVia.Client.BL.Managers
{
    public class Skin
    {
        /// <summary>
        /// Left null by the constructor, so a caller must assign a list before adding elements.
        /// </summary>
        public List<SkinElement> SkinElements;
        public string FpsPNGFilePath { get; set; }
        public string CursorFolderPath { get; set; }

        public Skin()
        {
        }
    }

    public class SkinElement
    {
        public string Name { get; set; }
        public List<SkinProperty> SkinProperties;

        public SkinElement(string i_Name, params SkinProperty[] i_SkinProperties)
        {
            Name = i_Name;
            // The params array is copied into a new list, so calling with no properties yields an
            // empty list; an explicit null array makes the List constructor throw
            // ArgumentNullException.
            SkinProperties = new List<SkinProperty>(i_SkinProperties);
        }
    }

    public class PlaceholderSkinElement : SkinElement
    {
        public PlaceholderSkinElement(string i_Name, params SkinProperty[] i_SkinProperties)
            : base(i_Name, i_SkinProperties)
        {
        }
    }

    public abstract class SkinProperty
    {
        public string Name { get; set; }

        public SkinProperty(string i_Name)
        {
            Name = i_Name;
        }
    }

    public class ImageSkinProperty : SkinProperty
    {
        public ImageSource ImageSource { get; set; }

        public ImageSkinProperty(string i_Name, ImageSource i_ImageSource)
            : base(i_Name)
        {
            ImageSource = i_ImageSource;
        }
    }

    public class Mp3BytesSkinProperty : SkinProperty
    {
        public List<byte> Mp3SoundBytes { get; set; }

        public Mp3BytesSkinProperty(string i_Name, List<byte> i_Mp3SoundBytes)
            : base(i_Name)
        {
            // The caller's list is kept by reference, so later changes to it show through this
            // property.
            Mp3SoundBytes = i_Mp3SoundBytes;
        }
    }

    public class StringSkinProperty : SkinProperty
    {
        public string StringValue { get; set; }

        public StringSkinProperty(string i_Name, string i_string)
            : base(i_Name)
        {
            StringValue = i_string;
        }
    }

    public class ColorSkinProperty : SkinProperty
    {
        public Color? Color { get; set; }

        public ColorSkinProperty(string i_Name, Color? i_Color)
            : base(i_Name)
        {
            Color = i_Color;
        }
    }

    public class ImageSequenceProperty : SkinProperty
    {
        /// <summary>
        /// Stored as given and never sorted here, so callers must supply the images in order; a
        /// lazy sequence would be re-evaluated on each enumeration.
        /// </summary>
        public System.Collections.Generic.IEnumerable<ImageSource> SortedImageSources { get; set; }

        public ImageSequenceProperty(string i_Name, System.Collections.Generic.IEnumerable<ImageSource> i_SortedImageSources)
            : base(i_Name)
        {
            SortedImageSources = i_SortedImageSources;
        }
    }

    public class ImageMatrixProperty : SkinProperty
    {
        public ImageSource[,] ImageSourceMatrix { get; set; }

        public ImageMatrixProperty(string i_Name, ImageSource[,] i_ImageSourceMatrix)
            : base(i_Name)
        {
            // The array is kept by reference rather than copied.
            ImageSourceMatrix = i_ImageSourceMatrix;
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
