/*
 * Says whether mixed mode is allowed; the default zero allows it.
 */
namespace IxneVia.BL.Interfaces.Games
{
	public enum eGameConfigurationsControlModes
	{
		AllowMixedMode    = 0,
		NotAllowMixedMode = 1
	}
}
