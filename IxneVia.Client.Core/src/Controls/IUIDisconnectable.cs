/*
 * Contract for UI that exposes its child visuals and can disconnect its UI.
 */
using System.Windows.Media;

namespace IxneVia.Client.Core.Controls
{
	public interface IUIDisconnectable
	{
		Visual[] GetInternalChildren();
		void DisconnectUI();
	}
}
