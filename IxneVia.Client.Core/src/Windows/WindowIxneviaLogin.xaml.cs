/*
 * Login window that closes itself as soon as the chat service reports a live connection. Outside
 * the designer, the constructor subscribes to the service model's ConnectionStatusChanged.
 */
using System.Windows;
using System.Windows.Controls;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.BaseAdapters;

using IxneVia.Client.Core.Utils;

namespace IxneVia.Client.Core.Windows
{
	public partial class WindowIxneviaLogin : WindowBase
	{
        public WindowIxneviaLogin()
        {
            InitializeComponent();

            if (!UIHelper.IsInDesignTime)
            {
                ((AccountServiceBase)LoginSession.Instance.IxneviaChatService).Model.ConnectionStatusChanged += Model_ConnectionStatusChanged;
            }
        }

        /// <summary>
        /// Each status change reads the model again, checks it for null and closes only when the
        /// status is Connected.
        /// </summary>
        void Model_ConnectionStatusChanged(object sender, System.EventArgs e)
        {
            if (((AccountServiceBase)LoginSession.Instance.IxneviaChatService).Model != null && ((AccountServiceBase)LoginSession.Instance.IxneviaChatService).Model.ConnectionStatus == eCSConnectionStatus.Connected)
            {
                Close();
            }
        }
    }
}
