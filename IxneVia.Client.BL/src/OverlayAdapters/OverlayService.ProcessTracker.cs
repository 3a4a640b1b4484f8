/*
 * Event arguments that pair an OWProcessInfo with its new eProcessStateValue. ID, Name,
 * CommandLine, IsAdmin, Is64Bit and ProcessCreationTime read through to that object, so it must
 * not be null when they are read.
 */
using System;
using IxneVia.Client.CommonUtils;

namespace IxneVia.Client.BL.OverlayAdapters
{
    public class ProcessStateChangedEventArguments : EventArgs
    {
        public ProcessStateChangedEventArguments(OWProcessInfo process, eProcessStateValue processState)
        {
            Process = process;
            ProcessState = processState;
        }

        public OWProcessInfo Process { get; private set; }
        public UInt32 ID { get { return Process.ID; } }
        public String Name { get { return Process.Name; } }
        public String CommandLine { get { return Process.CommandLine; } }
        public Boolean IsAdmin { get { return Process.IsAdmin; } }
        public Boolean Is64Bit { get { return Process.Is64Bit; } }
        public Int64 ProcessCreationTime { get { return Process.ProcessCreationTime; } }
        public eProcessStateValue ProcessState { get; private set; }
    }
}
