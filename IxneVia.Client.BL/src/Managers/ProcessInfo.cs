/*
 * Carries one process's name, command line, numeric id and a name-match flag.
 */
using IxneVia.Client.BL.Framework;

namespace IxneVia.Client.BL.Managers
{
	public class ProcessInfo
	{
		public string ProcessName;
		public string ProcessCommandLine;
		public uint ProcessId;
		public bool CommandLineContainsProcessName;
	}
}
