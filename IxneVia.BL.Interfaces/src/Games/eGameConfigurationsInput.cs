/*
 * Bit flags: Default means no bits, and DInput8 | DInput is 3.
 */
using System;

namespace IxneVia.BL.Interfaces.Games
{
	[Flags]
	public enum eGameConfigurationsInput
	{
		Default = 0,
		DInput8 = 1 << 0,
		DInput  = 1 << 1
	}
}
