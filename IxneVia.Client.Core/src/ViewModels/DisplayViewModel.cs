/*
 * Describes one monitor for selection, built from display data plus an id the caller assigns.
 */
using System.Globalization;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.Utils;
using Ixnevia.ODK.Common.ODKv2API.Streaming;

namespace IxneVia.Client.Core.ViewModels
{
    public class DisplayViewModel : IUniqueObject
    {
        public DisplayViewModel(MonitorsUtils.Display i_Display, int i_MonitorId)
        {
            Name = i_Display.name;
            IsPrimary = i_Display.is_primary;
            MonitorId = i_MonitorId;
            // The handle is narrowed to int when it is stored.
            MonitorHandle = (int) i_Display.handle;
        }

        public string Name { get; set; }
        public bool IsPrimary { get; set; }
        public int MonitorId { get; set; }
        public int MonitorHandle { get; set; }

        public string DisplayName
        {
            // For MonitorId 2 and Name "Screen", this gives "2. Screen".
            get { return string.Format("{0}. {1}", MonitorId, Name); }
        }

        public object Key
        {
            // The key is zero-based, so MonitorId 1 gives "0". Invariant culture keeps the digits
            // free of local formatting.
            get { return (MonitorId - 1).ToString(CultureInfo.InvariantCulture); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
