using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using IxneVia.Client.Core.Controls;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// The buttons of the dock, in dock order. A button removed from the dock is kept, so it can
    /// be found again and put back.
    /// </summary>
    public class DockButtonsManager
    {
        private readonly ObservableCollection<ButtonDock> m_RemovedButtons = new ObservableCollection<ButtonDock>();
        private readonly Dictionary<string, string> m_BubbliconServices = new Dictionary<string, string>();

        /// <summary>
        /// The buttons shown in the dock.
        /// </summary>
        public ObservableCollection<ButtonDock> Buttons { get; } = new ObservableCollection<ButtonDock>();

        /// <summary>
        /// The button of the given name in the dock; with i_IncludeRemoved also one removed from
        /// it. Null when there is none.
        /// </summary>
        public ButtonDock GetButton(string i_Name, bool i_IncludeRemoved = true)
        {
            ButtonDock button = Buttons.FirstOrDefault(b => b.Name == i_Name);
            if (button == null && i_IncludeRemoved)
            {
                button = m_RemovedButtons.FirstOrDefault(b => b.Name == i_Name);
            }

            return button;
        }

        public bool ButtonExistsInDock(string i_Name)
        {
            return Buttons.Any(b => b.Name == i_Name);
        }

        /// <summary>
        /// Puts the button in the dock (at the end, or first with i_AsFirst); with i_BringIntoView
        /// the dock scrolls to it.
        /// </summary>
        public void AddDockButton(ButtonDock i_Button, bool i_WithAnimation, bool i_AsFirst, bool i_BringIntoView = false)
        {
            if (Buttons.Contains(i_Button))
            {
                return;
            }

            m_RemovedButtons.Remove(i_Button);
            if (i_AsFirst)
            {
                Buttons.Insert(0, i_Button);
            }
            else
            {
                Buttons.Add(i_Button);
            }

            if (i_BringIntoView)
            {
                i_Button.BringIntoView();
            }

            i_Button.OnAddedToDock();
        }

        /// <summary>
        /// Whether the dock button of the given name shows the count of a bubblicon service.
        /// </summary>
        public bool IsDockButtonAssociatedWithBubbliconService(string i_ButtonName)
        {
            return m_BubbliconServices.ContainsKey(i_ButtonName);
        }

        /// <summary>
        /// The dock button of the given name shows the count of the given bubblicon service.
        /// </summary>
        public void AssociateDockButtonWithBubbliconService(string i_ButtonName, string i_ServiceName)
        {
            m_BubbliconServices[i_ButtonName] = i_ServiceName;
        }

        /// <summary>
        /// Takes the button out of the dock; with i_KeepButton it is kept, to be found and put back
        /// later.
        /// </summary>
        public void RemoveDockButton(ButtonDock i_Button, bool i_WithAnimation, bool i_KeepButton)
        {
            if (i_Button == null || !Buttons.Remove(i_Button))
            {
                return;
            }

            if (i_KeepButton)
            {
                m_RemovedButtons.Add(i_Button);
            }

            i_Button.OnRemovedFromDock();
        }
    }
}
