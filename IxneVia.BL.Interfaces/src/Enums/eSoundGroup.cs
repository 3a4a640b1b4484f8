/*
 * Ungrouped is the default zero, SFX is 1 and Speech is 2.
 */
namespace IxneVia.BL.Interfaces.Enums
{
	public enum eSoundGroup
	{
        Ungrouped = 0,
		SFX = 1,
        Speech = 2
	}


}
