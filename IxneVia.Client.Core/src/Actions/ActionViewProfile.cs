using System.Windows.Interactivity;
using IxneVia.Client.Core.ViewModels;
using IxneVia.Client.BL;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Actions
{
	public class ActionViewProfile : TriggerAction<Control>
	{
		protected override void Invoke(object parameter)
		{
            // Always shows the not-implemented message, whatever the trigger parameter.
            WindowErrorMsg.Show(null, "Sorry, This feature is not implemented yet..", "Alpha - Feature Not Implemented");
		}
	}
}
