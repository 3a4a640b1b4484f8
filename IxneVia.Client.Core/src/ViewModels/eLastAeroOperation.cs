/*
 * Internal enum; None is the zero default, ahead of TurnedOn and TurnedOff.
 */
namespace IxneVia.Client.Core.ViewModels
{
	enum eLastAeroOperation
	{
		None,
		TurnedOn,
		TurnedOff
	}
}
