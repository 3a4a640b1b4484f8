using System;
using System.Drawing;
using System.Windows.Media;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// Small string and image helpers shared by the BL.
    /// </summary>
    public static class GeneralUtils
    {
        /// <summary>
        /// Cuts i_Prefix off the start of io_Text when it is there; returns whether it was.
        /// </summary>
        public static bool RemoveSubstringFromStartIfExists(ref string io_Text, bool i_IgnoreCase, string i_Prefix)
        {
            if (io_Text == null || !io_Text.StartsWith(i_Prefix, comparison(i_IgnoreCase)))
            {
                return false;
            }
            io_Text = io_Text.Substring(i_Prefix.Length);
            return true;
        }

        /// <summary>
        /// Cuts each prefix, in the given order, that io_Text starts with at that point.
        /// </summary>
        public static bool RemoveSubstringsFromStartIfExist(ref string io_Text, bool i_IgnoreCase, string[] i_Prefixes)
        {
            bool removed = false;
            foreach (string prefix in i_Prefixes)
            {
                removed |= RemoveSubstringFromStartIfExists(ref io_Text, i_IgnoreCase, prefix);
            }
            return removed;
        }

        /// <summary>
        /// Cuts i_Suffix off the end of io_Text when it is there; returns whether it was.
        /// </summary>
        public static bool RemoveSubstringFromEndIfExists(ref string io_Text, bool i_IgnoreCase, string i_Suffix)
        {
            if (io_Text == null || !io_Text.EndsWith(i_Suffix, comparison(i_IgnoreCase)))
            {
                return false;
            }
            io_Text = io_Text.Substring(0, io_Text.Length - i_Suffix.Length);
            return true;
        }

        /// <summary>
        /// A frozen WPF copy of the bitmap, so it can be used from any thread.
        /// </summary>
        public static ImageSource ConvertBitmapToImageSourceAndFreeze(this Bitmap i_Bitmap)
        {
            ImageSource source = i_Bitmap.LoadImageSourceFromBitmap(false);
            source.Freeze();
            return source;
        }

        private static StringComparison comparison(bool i_IgnoreCase)
        {
            return i_IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        }

        /// <summary>
        /// The name of an app's dock button: a built-in app's own name, any other "Extension_"
        /// plus its id.
        /// </summary>
        public static string GetButtonNameByButtonType(global::Ixnevia.Extensions.IExtensionData i_Extension)
        {
            if (i_Extension.Type == global::Ixnevia.Extensions.ExtensionType.BuiltIn)
            {
                return i_Extension.Name;
            }
            return "Extension_" + i_Extension.UID;
        }
    }
}
