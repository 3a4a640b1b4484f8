/*
 * Groups capture, sound and general settings in one object, and defines DBKey, a
 * DescriptionAttribute under another name.
 */
namespace IxneVia.BL.Interfaces.Settings
{
	public class DBKey : System.ComponentModel.DescriptionAttribute
	{
		public DBKey(string description) : base(description)
		{
		}
	}

	public class Settings
	{
		public CaptureSettings Capture { get; set; }
		public SoundsSettings Sound { get; set; }
		public GeneralSettings General { get; set; }

		public Settings()
		{
		}
	}
}
