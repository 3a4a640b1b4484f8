namespace IxneVia.BL.Interfaces.ODKv2
{
	/// <summary>
	/// Settings object for creating new IxneVia windows
	/// </summary>
	public class NewWindowSettings
	{
		/// <summary>
		/// URL of the HTML file to display in the new window. The path provided is relative to the manifest.json path of the app.
		/// </summary>
		public string url { get; set; }

		/// <summary>
		/// ID of the new window. Max length: 1024
		/// </summary>
		public string id { get; set; }

		/// <summary>
		/// Appears on the window title bar. Max length: 1024
		/// </summary>
		public string title { get; set; }

		/// <summary>
		/// Width of the new window
		/// </summary>
		public int? width { get; set; }

		/// <summary>
		/// Height of the new window
		/// </summary>
		public int? height { get; set; }

		/// <summary>
		/// Horizontal offset of the window position from the screen top left
		/// <para>Notes: both 0, the window will open as large as possible</para>
		/// <para>When unspecified or undefined, the window will open in the center of the screen</para>
		/// </summary>
		public int? x { get; set; }

		/// <summary>
		/// Vertical offset of the window position from the screen top left
		/// <para>Notes: both 0, the window will open as large as possible</para>
		/// <para>When unspecified or undefined, the window will open in the center of the screen</para>
		/// </summary>
		public int? y { get; set; }

		/// <summary>
		/// Default for width (not visible to the user)
		/// </summary>
		public int? default_width { get; set; }

		/// <summary>
		/// Default for height (not visible to the user)
		/// </summary>
		public int? default_height { get; set; }

		/// <summary>
		/// Default for x (not visible to the user). If the screen position was change and the x value has offset the window from the screen area, the x will be changed to fit into the screen area.
		/// </summary>
		public int? default_x { get; set; }

		/// <summary>
		/// Default for y (not visible to the user). If the screen position was change and the y value has offset the window from the screen area, the y will be changed to fit into the screen area.
		/// </summary>
		public int? default_y { get; set; }

		/// <summary>
		/// Sets whether the window is transparent (no border/background) (default: false)
		/// </summary>
		public bool? transparent { get; set; }

		/// <summary>
		/// Sets if the window can be resized (default: true)
		/// </summary>
		public bool? resizable { get; set; }

		/// <summary>
		/// Sets minimum width for resizing the window (at least 1)
		/// </summary>
		public int? min_width { get; set; }

		/// <summary>
		/// Sets minimum height for resizing the window (at least 1)
		/// </summary>
		public int? min_height { get; set; }

		/// <summary>
		/// Sets maximum width for resizing the window (0 - no limit). Setting this value to other than 0 will limit the client from creating wallpapers or HUDs on 2 monitors
		/// </summary>
		public int? max_width { get; set; }

		/// <summary>
		/// Sets maximum height for resizing the window (0 - no limit). Setting this value to other than 0 will limit the client from creating wallpapers or HUDs on 2 monitors
		/// </summary>
		public int? max_height { get; set; }

		/// <summary>
		/// The required window streaming mode
		/// </summary>
		public eStreamingMode? streaming_mode { get; set; }
	}
}
