using System;
using System.IO;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Managers.Games
{
    /// <summary>
    /// Snapshot of a launched process; the values given at construction are fixed, the window
    /// data can be attached later.
    /// </summary>
    public class ProcessNotificationInfo
    {
        public ProcessNotificationInfo(string i_Name, uint i_ProcessId, string i_Folder, string i_CommandLine, TimingToken i_TimingToken)
        {
            Name = i_Name;
            ProcessID = i_ProcessId;
            Folder = i_Folder;
            CommandLine = i_CommandLine;
            LaunchedTime = i_TimingToken;
        }

        public string Name { get; private set; }

        public string Folder { get; private set; }

        public uint ProcessID { get; private set; }

        public string CommandLine { get; private set; }

        public TimingToken LaunchedTime { get; private set; }

        public IntPtr Window { get; set; }

        /// <summary>The main window's title, once read; null until then.</summary>
        public string WindowText { get; set; }

        /// <summary>Set when the overlay's helper reported the process as a potential game.</summary>
        public bool HelperDetection { get; set; }

        /// <summary>
        /// Built on each read from Folder and Name, e.g. "C:\Games" and "game.exe" give
        /// "C:\Games\game.exe".
        /// </summary>
        public string ProcessFullPath { get { return Path.Combine(Folder, Name); } }
    }
}
