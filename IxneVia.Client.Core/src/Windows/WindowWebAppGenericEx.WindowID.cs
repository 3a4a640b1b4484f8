using System;
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowWebAppGenericEx
    {
        /// <summary>
        /// The window's id as the eWindowID it is opened by; WindowBase keeps it as the id's name
        /// (WindowIDAsString), by which the window managers find the window.
        /// </summary>
        public new eWindowID WindowID
        {
            get { return (eWindowID)Enum.Parse(typeof(eWindowID), base.WindowID); }
            set { base.WindowID = value.ToString(); }
        }
    }
}
