/*
 * Event data that carries the Windows Forms screen a monitor property change refers to.
 */
using System;
using System.Windows.Forms;

namespace Ixnevia.Cef.Browser.Views.Controls
{
    public class MonitorPropertyChangedEventsArgs : EventArgs
    {
        public MonitorPropertyChangedEventsArgs(Screen screen)
        {
            Monitor = screen;
        }
        
        public Screen Monitor { get; private set; }
    }
}
