/*
 * Turns encoder data into a selectable codec entry. The key is the encoder name and the shown text
 * is its display name. The CPU preset dictionary starts empty and is left for callers to fill.
 */
using IxneVia.BL.Interfaces.DataStructures;
using Ixnevia.ODK.Common.ODKv2API.Streaming;
using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.Core.ViewModels
{
    public class CodecViewModel : IUniqueObject
    {
        private readonly string m_Key;

        public CodecViewModel(EncoderData i_EncoderData, bool i_IsBeta = false)
        {
            m_Key = i_EncoderData.name;
            Text = i_EncoderData.display_name;
            IsEnabled = i_EncoderData.enabled;
            // Nothing in EncoderData sets this. It stays false unless the caller passes true.
            IsBeta = i_IsBeta;
            CpuPresets = new BOCDictionary<string, CpuPresetViewModel>();
        }

        public string Text { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsBeta { get; set; }
        public BOCDictionary<string, CpuPresetViewModel> CpuPresets { get; set; }

        public object Key => m_Key;

        public override string ToString()
        {
            return Text;
        }
    }
}
