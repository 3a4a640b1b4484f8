using Newtonsoft.Json.Linq;

namespace IxneVia.Client.Core.Capture
{
    /// <summary>
    /// The video options beyond the fixed ones that a capture hands to the overlay engine (as the
    /// video options' extra JSON): the app's custom and encoder parameters, colour and file format.
    /// </summary>
    public class ExtraVideoParams
    {
        public JObject CustomParameters { get; set; }

        public JObject CustomEncoderParameters { get; set; }

        public string ColorSpace { get; set; }

        public string ColorFormat { get; set; }

        public bool? FragmentedVideoFile { get; set; }
    }
}
