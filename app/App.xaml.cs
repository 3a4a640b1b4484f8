using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Ixnevia.Cef;
using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers.Login;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.Windows;

namespace IxneVia.App
{
    /// <summary>
    /// The start of the client: one instance per user (a second one hands its command line to the
    /// first and ends; a restart waits for the first to end), then the command line, the logger, the
    /// browser engine (CEF), the business layer
    /// (LoginSession) and the application center, which shows the dock. A failure on the way is shown by
    /// StartApplicationErrorMessageBox and ends the program.
    /// </summary>
    public partial class App : Application
    {
        private const string k_LogPrefix = "Ixnevia";
        private const string k_SingleInstanceMutexName = "Local\\Ixnevia_Client_SingleInstance";
        private const string k_ListenerWindowTitle = "Ixnevia Quick Launcher";
        private const int WM_COPYDATA = 74;

        private ILogger m_Logger;
        private Mutex m_SingleInstanceMutex;

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A process started as CEF's crash handler does not start the client.
            if (CefInit.IsCefCrashHandler(e.Args))
            {
                Shutdown(0);
                return;
            }

            try
            {
                bool createdNew;
                m_SingleInstanceMutex = new Mutex(true, k_SingleInstanceMutexName, out createdNew);
                if (!createdNew && IxneviaCommandLine.ForCurrentProcess.IsWaitingExit)
                {
                    // A restart (-wait_for_exit, AppCenter.ApplicationRestart) takes over once the
                    // instance it replaces has ended.
                    createdNew = waitForRunningInstanceToExit();
                }

                if (!createdNew)
                {
                    handOverToRunningInstance(e.Args);
                    Shutdown(0);
                    return;
                }

                start(e.Args);
            }
            catch (Exception ex)
            {
                m_Logger?.LogErrorEx("Start-up failed", ex);
                StartApplicationErrorMessageBox.Show(ex);
                Shutdown(1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            LoginConnectivityHelper.Stop();
            m_SingleInstanceMutex?.Dispose();
            base.OnExit(e);
        }

        private void start(string[] i_Args)
        {
            IxneviaCommandLine.Instance.Init();
            AppCenter.ApplyCommandLine(i_Args);
            LogHelper.InitLogger(HelperCommonConfiguration.LogsFolder, k_LogPrefix, new AdditionalInfoDummy(), false);
            m_Logger = LogHelper.GetLogger();
            m_Logger.LogInfo("Starting, version " + LoginSession.CurrentVersion);
            // The install record names this client for the apps' URL-scheme launchers (IxneviaLauncherProxy).
            ClientIxneviaInfo.CurrentSession.ClientPath = System.Reflection.Assembly.GetEntryAssembly().Location;
            AppCenter.InitializeBrowser();
            AppCenter.FollowBusinessLayerStart();

            if (!LoginSession.Instance.Initialize())
            {
                throw new InvalidOperationException("The business layer failed to start", LoginSession.Instance.InitializeError);
            }

            AppCenter.Create().Start();

            // The stored session signs in once the login server answers; the check repeats every
            // five minutes, and a session that is signed in or has no token ignores it.
            LoginConnectivityHelper.LoginAvailabilityChanged += available => LoginSession.Instance.NewLoginService.Login();
            LoginConnectivityHelper.StartCheckConnectivity();
        }

        private bool waitForRunningInstanceToExit()
        {
            try
            {
                return m_SingleInstanceMutex.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // The instance ended without releasing the mutex; it is this one's now.
                return true;
            }
        }

        /// <summary>
        /// Sends this instance's arguments (one per line) to the running instance's listener
        /// window as a SecondInstanceWithArguments message.
        /// </summary>
        private static void handOverToRunningInstance(string[] i_Args)
        {
            IntPtr listener = FindWindow(null, k_ListenerWindowTitle);
            if (listener == IntPtr.Zero)
            {
                return;
            }

            string text = string.Join("\n", i_Args ?? new string[0]) + "\0";
            IntPtr data = Marshal.StringToHGlobalAnsi(text);
            try
            {
                COPYDATASTRUCT copyData = new COPYDATASTRUCT
                {
                    dwData = new IntPtr((int)eWindowMessageType.SecondInstanceWithArguments),
                    cbData = System.Text.Encoding.Default.GetByteCount(text),
                    lpData = data,
                };
                SendMessage(listener, WM_COPYDATA, IntPtr.Zero, ref copyData);
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }
    }
}
