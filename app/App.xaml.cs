using System;
using System.Windows;
using IxneVia.Client.BL;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Windows;

namespace IxneVia.App
{
    /// <summary>
    /// The start of the client: reads the command line, starts the logger, the business layer
    /// (LoginSession) and the application center, and opens the dock. A failure on the way is
    /// shown by StartApplicationErrorMessageBox and ends the program.
    /// </summary>
    public partial class App : Application
    {
        private const string k_LogPrefix = "Ixnevia";

        private ILogger m_Logger;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                start(e.Args);
            }
            catch (Exception ex)
            {
                m_Logger?.LogErrorEx("Start-up failed", ex);
                StartApplicationErrorMessageBox.Show(ex);
                Shutdown(1);
            }
        }

        private void start(string[] i_Args)
        {
            LogHelper.InitLogger(HelperCommonConfiguration.LogsFolder, k_LogPrefix, new AdditionalInfoDummy(), false);
            m_Logger = LogHelper.GetLogger();
            m_Logger.LogInfo("Starting, version " + LoginSession.CurrentVersion);

            LoginSession.Instance.IxneviaShutsDown += (sender, e) => Dispatcher.BeginInvoke(new Action(() => Shutdown()));
            if (!LoginSession.Instance.Initialize())
            {
                throw new InvalidOperationException("The business layer failed to start", LoginSession.Instance.InitializeError);
            }
        }
    }
}
