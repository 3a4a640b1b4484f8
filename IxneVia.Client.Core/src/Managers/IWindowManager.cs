/*
 * Declares a resource-lookup delegate and a button-update callback, plus enums for window message
 * types, hidden-state summaries and dock button operations.
 */
using IxneVia.Client.Core.Controls;
using IxneVia.Client.Core.Managers;
using IxneVia.Client.Core.ODKv2;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Windows.Dock;
using IxneVia.Kernel32;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Managers
{
    public delegate object TryFindResource(string i_Name);
    /// <summary>
    /// The callback receives the button, the operation to apply, and whether the button starts in
    /// preloader mode.
    /// </summary>
    public delegate void UpdateButton(ButtonDock i_Button, eButtonOperation i_Operation, bool i_StartInPreloaderMode);

    public enum eWindowMessageType
    {
        Unkown,
        SecondInstanceWithArguments,
        CommandFromStore,
    }

    public enum eWindowHiddenState
    {
        AllHidden,
        AllHiddenButExluded,
        SomeVisible,
    }

    /// <summary>
    /// Adding and removing each come in animated and unanimated forms; refresh, bring-into-view and
    /// simulated removal are separate members.
    /// </summary>
    public enum eButtonOperation
    {
        NewButtonWithAnimation,
        NewButtonWithOutAnimation,
        RemoveButtonWithAnimation,
        RemoveButtonWithOutAnimation,
        RefreshAllButtons,
        BringButtonIntoView,
        SimulateRemove,
    }
}
