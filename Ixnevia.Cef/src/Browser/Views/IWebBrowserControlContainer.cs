/*
 * Container that exposes its hosted browser control and redeclares GetScreen with new so that it
 * returns a Windows Forms Screen.
 */
using System.Windows.Forms;
using IxneVia.BL.Interfaces.Web;

namespace Ixnevia.Cef.Browser.Views
{
    public interface IWebBrowserControlContainer : IBrowserViewContainer
    {
        IWebBrowserControl Browser { get; }

        new Screen GetScreen();
    }
}
