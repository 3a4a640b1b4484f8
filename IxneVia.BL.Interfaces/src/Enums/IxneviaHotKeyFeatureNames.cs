/*
 * Holds hotkey feature names as string constants, and every value is spelled exactly like its
 * member name.
 */
namespace IxneVia.BL.Interfaces.Enums
{
	/// <summary>
	/// Because these are const fields, the compiler copies each value into every assembly that uses
	/// it, so changing a string here reaches other assemblies only after they are rebuilt.
	/// </summary>
	public static class IxneviaHotKeyFeatureNames
	{
		/// <summary>
		/// This is an ordinary non-empty string, not null, so code that checks for it must compare
		/// against this exact text.
		/// </summary>
		public const string None = "None";

		public const string Screen_Shot = "Screen_Shot";

		public const string Show_Hide_Overlay = "Show_Hide_Overlay";

		public const string Control_Overlay = "Control_Overlay";

		public const string PTT = "PTT";

		public const string Show_Hide_Browser_Window = "Show_Hide_Browser_Window";

		public const string Show_Hide_MultiIM_Window = "Show_Hide_MultiIM_Window";

		public const string Show_Hide_Chat_Window = "Show_Hide_Chat_Window";

		public const string Show_Hide_MediaPlayer_Window = "Show_Hide_MediaPlayer_Window";

		public const string Show_Hide_MediaRecorder_Window = "Show_Hide_MediaRecorder_Window";

		public const string Show_Hide_Teamspeak_Window = "Show_Hide_Teamspeak_Window";

		public const string Start_Stop_VideoRecording = "Start_Stop_VideoRecording";

		public const string Enable_Disable_FPS_Monitor = "Enable_Disable_FPS_Monitor";

		public const string Push_To_Record = "Push_To_Record";

		public const string Show_Hide_Teamspeak_Channel_Window = "Show_Hide_Teamspeak_Channel_Window";

		public const string Show_Hide_Twitch_Window = "Show_Hide_Twitch_Window";

		public const string Twitch_Chat_Message = "Twitch_Chat_Message";

		public const string Twitch_Play_Commercial = "Twitch_Play_Commercial";

		/// <summary>
		/// Default string equality is ordinal and case-sensitive, so a new entry needs text
		/// distinct from every other value here.
		/// </summary>
		public const string Show_Hide_Dock = "Show_Hide_Dock";
	}
}
