using System.Text;

namespace IxneVia.Client.CommonUtils.Logging
{
    /// <summary>
    /// Keeps a message that comes from outside on one log line: line breaks and other control
    /// characters become spaces, so the text cannot forge further log entries.
    /// </summary>
    public static class LogSanitizer
    {
        public static string SanitizeLogMessage(string i_Message)
        {
            if (string.IsNullOrEmpty(i_Message))
            {
                return i_Message;
            }

            var result = new StringBuilder(i_Message.Length);
            foreach (char c in i_Message)
            {
                result.Append(char.IsControl(c) && c != '\t' ? ' ' : c);
            }
            return result.ToString();
        }
    }
}
