using System.Collections.Generic;

namespace System.Windows.Input
{
	/// <summary>
	/// Collection of one or more CommandParameter objects.
	/// </summary>
	public class CommandParameterCollection : List<CommandParameter>
	{

	}
}
