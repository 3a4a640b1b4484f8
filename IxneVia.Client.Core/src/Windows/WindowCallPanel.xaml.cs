/*
 * Hosts a call panel window: the constructor gives each instance its own new view model as
 * DataContext, and the template hook runs initializePTTIndication only when not in the designer.
 */
using System.Windows;
using System.Windows.Controls;
using IxneVia.Client.Core.Utils;


namespace IxneVia.Client.Core.Windows
{
    public partial class WindowCallPanel : WindowBase
    {

        #region Initialization and Overrides

        public WindowCallPanel()
        {
            InitializeComponent();
            DataContext = new ViewModels.WindowCallPanelViewModel();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Design-time rendering skips the setup call, so the designer never runs it.
            if (!UIHelper.IsInDesignTime)
            {
                this.initializePTTIndication();

            }

        }

        /// <summary>
        /// Left empty, so OnApplyTemplate does nothing beyond the base call.
        /// </summary>
        private void initializePTTIndication()
        {

        }
        #endregion



    }

}
