/*
 * Holds crash-dialog results with their email text, and a generic two-value pair.
 */
namespace IxneVia.BL.Interfaces.DataStructures
{
    public class MessageBoxCrashResults : MessageBoxResults
    {
        public string EmailTextBoxText { get; set; }
    }
    public class Pair<TFirst, TSecond>
    {
        public TFirst A { get; set; }

        public TSecond B { get; set; }
    }
}
