/*
 * Looks for a bundled client executable in a short list of candidate folders and starts the first
 * copy it finds. Candidates are the running process folder, the app data folder and a versioned
 * folder under the install directory. When no copy exists, a message box lists every path
 * searched. The action does nothing unless the configured partner ID matches the one check at its
 * top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Framework.Settings;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.CommonUtils.SharedFramework;
using IxneVia.Client.Core.Data;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Web;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.Core.CEF;
using IxneVia.Client.Core.Windows;
using System.Diagnostics;


namespace IxneVia.Client.Core.Actions
{
    public class ActionOpenCalnetroClient : TriggerAction<UIElement>
    {
        protected override void Invoke(object parameter)
        {
            InvokeManual();
        }

        public void InvokeManual()
        {
            // The client library is only needed for a single partner. Let's return instead of breaking the button for others.
            if ((int)SettingsBL.StaticGeneral.Partner_ID != 3323) return;
            try
            {
                string clientGameExecutablePath = @"ZENLibrary\app.exe";
                var possibleDirectoryLocations = new List<string>()
                {
                    System.IO.Path.Combine(FilesHelper.CurrentProcessRunningDir(), clientGameExecutablePath).ToLower(),
                    System.IO.Path.Combine(SettingsManager.IxneviaAppDataFolder, clientGameExecutablePath).ToLower(),
                };

                // The install-folder candidate is added only when it differs from the first two;
                // for example, if the install directory plus the current version equals the
                // process folder, the list keeps just two entries.
                string pathFromIxneviaInstall = System.IO.Path.Combine(System.IO.Path.Combine(TelviZa.CommonUpdaterMethods.GetIxneviaInstallDirectory(), LoginSession.CurrentVersion), clientGameExecutablePath).ToLower();
                if (!possibleDirectoryLocations.Contains(pathFromIxneviaInstall)) possibleDirectoryLocations.Add(pathFromIxneviaInstall);

                // Paths are tried in list order, so the copy next to the running process wins over
                // the app data and install copies.
                foreach (var path in possibleDirectoryLocations)
                {
                    if (File.Exists(path))
                    {
                        // The working directory is set to the executable's own folder, so files it
                        // opens by relative path are found beside it.
                        new Process() { StartInfo = { FileName = path, WorkingDirectory = System.IO.Path.GetDirectoryName(path) } }.Start();
                        // Success! We're done here.
                        return;
                    }
                }

                // Technically we shoudln't get here... but who knows what the future brings.
                var messageBoxProperties = new MessageBoxWindowProperties();
                messageBoxProperties.MessageTitleText = "Failed to find file";
                messageBoxProperties.MessageBodyText = "Failed to find client file.\nSearching in:";
                foreach (var s in possibleDirectoryLocations)
                {
                    // Each searched path is appended on its own line, so the message shows exactly
                    // the list that was checked.
                    messageBoxProperties.MessageBodyText += "\n* " + s;
                }

                WindowsManager.Instance.MessageAndErrorWindowsManagerObj.OpenMessageBoxWindow(messageBoxProperties, eWindowID.Settings);
            }
            catch (Exception ex) { WindowErrorMsg.ShowUnexpectedError(null, ex, "ActionOpenSettingsWindow"); }
        }
    }
}
