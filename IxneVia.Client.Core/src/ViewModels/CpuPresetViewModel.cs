/*
 * Pairs a fixed preset key with changeable display text. ToString returns that text, so lists show
 * Text.
 */
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.Client.Core.ViewModels
{
    public class CpuPresetViewModel : IUniqueObject
    {
        private readonly string m_Key;

        public CpuPresetViewModel(string i_Key, string i_Text)
        {
            m_Key = i_Key;
            Text = i_Text;
        }

        public string Text { get; set; }

        public object Key => m_Key;

        public override string ToString()
        {
            return Text;
        }
    }
}
