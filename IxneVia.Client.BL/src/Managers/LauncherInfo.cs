/*
 * Presents a GameInfo as an ILauncherInfo: title, ids, command line and path are read from it on
 * each access, while process id, focus, position and handle are held here.
 */
using IxneVia.BL.Interfaces.Games;
using IxneVia.Client.CommonUtils.Utils;
using ODKv2API;
namespace IxneVia.Client.BL.Managers
{
	public class LauncherInfo : ILauncherInfo
	{
		internal GameInfo GameInfo { get; set; }

		internal bool DidNotifyExcute { get; set; }

		public LauncherInfo(GameInfo gameInfo)
		{
			processId = gameInfo.ProcessID;
			GameInfo = gameInfo;
		}

		/// <summary>
		/// Lets the process id differ from gameInfo.ProcessID; the other constructor copies it from
		/// there.
		/// </summary>
		public LauncherInfo(uint pid, GameInfo gameInfo)
		{
			processId = pid;
			GameInfo = gameInfo;
		}

		public string title => GameInfo.GameTitle;

		public int id => GameInfo.ID;

		public int classId => GameInfo.NativeID;

		public bool isInFocus { get; set; }

		public ODKRect position { get; set; }

		public long handle { get; set; }

		public string commandLine => GameInfo.ProcessCommandLine;

		public uint processId { get; private set; }

		public string path => GameInfo.LastKnownExecutionPath;

		public GameInfo GetInternalGameInfo()
		{
			return GameInfo;
		}
	}
}
