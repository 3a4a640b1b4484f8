using System.IO;
using IxneVia.Client.CommonUtils.SharedFramework;

namespace IxneVia.Client.BL.Managers
{
    /// <summary>
    /// This class holds the information about a process running on the box
    /// </summary>
    public class ProcessNotificationInfo
    {
        /// <summary>
        /// The name of the process (no including the full path)
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The process full name
        /// </summary>
        public string ProcessFullPath { get { return Path.Combine(Folder, Name); } }

        /// <summary>
        /// The folder where the exe being run is in
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// The process Id
        /// </summary>
        public uint ProcessID { get; private set; }

        /// <summary>
        /// The command line that was used to start the process, null if not known
        /// </summary>
        public string CommandLine { get; private set; }

        /// <summary>
        /// Taken from the session timing manager when this object is built, not read from the
        /// process itself.
        /// </summary>
        public TimingToken LaunchedTime { get; private set; }

        public ProcessNotificationInfo(string i_Name, uint i_ProcessId, string i_Folder, string i_CommandLine)
        {
            Name = i_Name;
            ProcessID = i_ProcessId;
            Folder = i_Folder;
            CommandLine = i_CommandLine;
            // LoginSession.Instance and its TimingManager must exist before any instance is
            // constructed.
            LaunchedTime = LoginSession.Instance.TimingManager.CurrentTime;
        }
    }
}
