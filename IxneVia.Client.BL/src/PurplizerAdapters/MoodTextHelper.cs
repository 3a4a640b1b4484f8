using System;

namespace IxneVia.Client.BL.Utils
{
    /// <summary>
    /// The "using Ixnevia" promotion on the mood text (status line) of the chat services: the
    /// text sent to a network carries a suffix, the settings keep the plain text, and the text
    /// read back from a network is cleaned of the suffix before it is stored as the user's own.
    /// </summary>
    public static class MoodTextHelper
    {
        /// <summary>The promotion that a mood text carries when the service takes part in it.</summary>
        public const string UsingIxneviaMoodText = "Using Ixnevia";

        private const string k_SuffixSeparator = " - ";

        /// <summary>Whether the text holds anything besides white space.</summary>
        public static bool IsSet(this string i_Text)
        {
            return !string.IsNullOrWhiteSpace(i_Text);
        }

        /// <summary>
        /// The mood text with the promotion added; an empty mood text becomes the promotion alone.
        /// </summary>
        public static string ConvertToUsingIxneviaMoodText(string i_MoodText)
        {
            if (!i_MoodText.IsSet())
            {
                return UsingIxneviaMoodText;
            }

            return i_MoodText.TrimEnd() + k_SuffixSeparator + UsingIxneviaMoodText;
        }

        /// <summary>
        /// The mood text without the promotion that this app adds (alone or after the text),
        /// however many times it was added.
        /// </summary>
        public static string GetCleanMoodTextWithoutSuffixes(this string i_MoodText)
        {
            if (i_MoodText == null)
            {
                return null;
            }

            string text = i_MoodText.TrimEnd();
            while (true)
            {
                if (text.EndsWith(k_SuffixSeparator + UsingIxneviaMoodText, StringComparison.OrdinalIgnoreCase))
                {
                    text = text.Substring(0, text.Length - k_SuffixSeparator.Length - UsingIxneviaMoodText.Length).TrimEnd();
                }
                else if (text.Equals(UsingIxneviaMoodText, StringComparison.OrdinalIgnoreCase))
                {
                    return string.Empty;
                }
                else
                {
                    return text;
                }
            }
        }
    }
}
