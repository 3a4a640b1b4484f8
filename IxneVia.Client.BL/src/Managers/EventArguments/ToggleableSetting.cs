/*
 * Names the two settings that can be switched: overlay and auto-launch.
 */
using Newtonsoft.Json;

namespace IxneVia.Client.BL.Managers.EventArguments
{
	public enum ToggleableSetting
	{
		[JsonProperty("overlay")]
		Overlay,
		[JsonProperty("auto_launch")]
		AutoLaunch
	}
}
