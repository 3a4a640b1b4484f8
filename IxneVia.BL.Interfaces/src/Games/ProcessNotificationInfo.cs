/*
 * Describes a process launch as it was reported. Name, id, folder, command line and launch timing
 * are fixed by the constructor, while window handle, window text and the detection flag can be set
 * later.
 */
using System;
using IxneVia.Client.CommonUtils.SharedFramework;
using System.IO;

namespace IxneVia.BL.Interfaces.Games
{
	public class ProcessNotificationInfo
	{
		public string Name { get; private set; }

		public string Folder { get; private set; }

		public uint ProcessID { get; private set; }

		public string CommandLine { get; private set; }

		public TimingToken LaunchedTime { get; private set; }

		public IntPtr Window { get; set; }

		public string WindowText { get; set; }

		public bool HelperDetection { get; set; }

		/// <summary>
		/// Built with Path.Combine, e.g. folder C:\Games and name game.exe give C:\Games\game.exe;
		/// a null Folder or Name throws.
		/// </summary>
		public string ProcessFullPath => Path.Combine(Folder, Name);

		public ProcessNotificationInfo(string i_Name, uint i_ProcessId, string i_Folder, string i_CommandLine, TimingToken i_TimingToken)
		{
			Name = i_Name;
			ProcessID = i_ProcessId;
			Folder = i_Folder;
			CommandLine = i_CommandLine;
			LaunchedTime = i_TimingToken;
		}
	}
}
