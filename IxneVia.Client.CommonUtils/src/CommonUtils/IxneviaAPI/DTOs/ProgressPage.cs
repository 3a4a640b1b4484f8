/*
 * A plain data holder pairing an integer progress value with a page string.
 */
namespace IxneVia.Client.CommonUtils.IxneviaAPI.DTOs
{
    public class ProgressPage
    {
        public int FromProgress { get; set; }
        public string Page { get; set; }
    }
}
