/*
 * The default zero value means the OS is supported.
 */
namespace IxneVia.BL.Interfaces.Games
{
    public enum eGameConfigurations_OSSupport 
	{
		Supported    = 0,
		NotSupported = 1
	}
}
