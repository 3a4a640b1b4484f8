using IxneVia.BL.Interfaces.OWCommandLine;
using IxneVia.Client.BL;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Managers
{
    /// <summary>
    /// The command line of a second instance: it reaches this one as a SecondInstanceWithArguments
    /// message (one argument per line) on the listener window, and is applied as the start's own
    /// command line is.
    /// </summary>
    public partial class AppCenter
    {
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
