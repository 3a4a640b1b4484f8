using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The command line: the start's own, and that of a second instance, which reaches this one as
    /// a SecondInstanceWithArguments message (one argument per line) on the listener window and
    /// is applied the same way.
    /// </summary>
    public partial class AppCenter
    {
        static partial void applyCommandLine(string[] i_Args)
        {
            CommandLineParser.ApplyCommandLineArguments(i_Args);
        }

        /// <summary>
        /// Once the dock is up: what the start's command line asks for (install, uninstall,
        /// launch an app, open a store page).
        /// </summary>
        partial void handleStartCommandLine()
        {
            CommandLineParser.HandleCommandLineArgumentsRegardlessOfDockReadiness(IxneviaCommandLine.ForCurrentProcess);
            CommandLineParser.HandleCommandLineArgumentsAfterDockReady(LoginSession.CommandLineArgumentStartSilent);
        }

        partial void startListeningToOtherInstances()
        {
            CommonWindowsManager.WindowMessageReceived += onWindowMessageReceived;
            SilentListenerDockSubstitute.Start();
        }

        private void onWindowMessageReceived(eWindowMessageType i_Type, string i_Text)
        {
            if (i_Type != eWindowMessageType.SecondInstanceWithArguments)
            {
                return;
            }

            string[] args = string.IsNullOrEmpty(i_Text) ? new string[0] : i_Text.Split('\n');
            CommandLineParser.ApplyCommandLineArguments(args);
            CommandLineParser.HandleCommandLineArgumentsRegardlessOfDockReadiness(CommandLineModel.Parse(args));
            CommandLineParser.HandleCommandLineArgumentsAfterDockReady(LoginSession.CommandLineArgumentStartSilent);
        }
    }
}
