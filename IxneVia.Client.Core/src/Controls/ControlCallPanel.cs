/*
 * Shows and hides a call window's control panel as the pointer moves over the template's parts,
 * and hands the template's drag thumb to the enclosing WindowCallPanel. OnApplyTemplate resolves
 * the named parts and storyboards, then wires mouse and drag events on the drag area, control
 * panel and close button to three storyboards. Two flags coordinate the handlers: a drag blocks
 * show and hide and plays the quick hide once, and after a drag the next mouse leave is ignored.
 * DisconnectUI unhooks those handlers and drops the references.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IxneVia.Client.Core.Utils;
using IxneVia.Client.Core.ViewModels;

using System.Windows.Interactivity;
using IxneVia.BL.Interfaces;
using IxneVia.Client.Core.Windows;
using IxneVia.Client.Core.Controls;

namespace IxneVia.Client.Core.Controls
{
    public class ControlCallPanel : Control, IUIDisconnectable
    {
        private static readonly Type s_ThisType = typeof(ControlCallPanel);

        /// <summary>
        /// Drag thumb from the template, used both for window dragging and as one of the three
        /// hover targets, so it must be resolved before the show/hide wiring runs.
        /// </summary>
        private Thumb m_PART_WindowDragArea;
        private Control m_PART_ControlPanel;
        /// <summary>
        /// Set only when a WindowCallPanel ancestor is found; DisconnectUI does its cleanup only
        /// while this is non-null.
        /// </summary>
        private WindowCallPanel m_ParentWindow;

        private Button m_PART_ButtonClose;

        /// <summary>
        /// These come from resource lookup rather than the template, so they may be defined on this
        /// control or on any ancestor's resources.
        /// </summary>
        private Storyboard m_PART_StoryboardControlPanelShow;
        private Storyboard m_PART_StoryboardControlPanelHide;
        private Storyboard m_PART_StoryboardControlPanelHideQuickly;

        /// <summary>
        /// True from the first DragDelta of a drag until DragCompleted; while true, hover enter and
        /// leave start no animation.
        /// </summary>
        private bool isWindowDragInProgress = false;
        /// <summary>
        /// Set when a drag ends so the first MouseLeave afterwards does not start the hide
        /// animation; that same leave clears it again.
        /// </summary>
        private bool shouldNotShowControPanelUntilFirstMouseLeave = false;

        #region Initialization

        static ControlCallPanel()
        {
            // Makes WPF look up the default style, and with it the template holding the PART_
            // elements, by this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlCallPanel), new FrameworkPropertyMetadata(typeof(ControlCallPanel)));
        }

        #endregion Initialization

        #region Overrides

        public override void OnApplyTemplate() 
        {
            base.OnApplyTemplate();

            // Order matters: the show/hide setup checks m_PART_WindowDragArea, which only the drag
            // setup assigns.
            initializeWindowDragLogic();
            initializeControlPanelAutoShowHideLogic();
        }

        #endregion
		
        #region Private Methods

        private void initializeWindowDragLogic()
        {
            m_PART_WindowDragArea = Template.FindName("PART_WindowDragArea", this) as Thumb;

            if (m_PART_WindowDragArea != null)
            {
                // If no WindowCallPanel is found, the thumb is still kept for the hover wiring but
                // is not handed to any window.
                m_ParentWindow = TreeHelper.TryFindParent<WindowCallPanel>(this);

                if (m_ParentWindow != null)
                {
                    m_ParentWindow.HookWindowDragLogicToThumb(m_PART_WindowDragArea);
                }
            }
        }

        private void initializeControlPanelAutoShowHideLogic()
        {
            m_PART_StoryboardControlPanelShow = TryFindResource("PART_StoryboardControlPanelShow") as Storyboard;
            m_PART_StoryboardControlPanelHide = TryFindResource("PART_StoryboardControlPanelHide") as Storyboard;
            m_PART_StoryboardControlPanelHideQuickly = TryFindResource("PART_StoryboardControlPanelHideQuickly") as Storyboard;
           
            m_PART_ControlPanel = Template.FindName("PART_ControlPanel", this) as Control;

            m_PART_ButtonClose = Template.FindName("PART_ButtonClose", this) as Button;

            // All six pieces must exist or no handler is attached at all and the panel never
            // animates; a single missing storyboard disables the whole feature.
            if (m_PART_StoryboardControlPanelShow != null &&
                m_PART_StoryboardControlPanelHide != null &&
                m_PART_StoryboardControlPanelHideQuickly != null &&
                m_PART_WindowDragArea != null &&
                m_PART_ControlPanel != null &&
                m_PART_ButtonClose != null)
            {
                //show animation
                m_PART_WindowDragArea.MouseEnter += m_PART_MouseEnter;
                m_PART_WindowDragArea.MouseLeave += m_PART_MouseLeave;
                m_PART_ControlPanel.MouseEnter += m_PART_MouseEnter;
                m_PART_ControlPanel.MouseLeave += m_PART_MouseLeave;
                m_PART_ButtonClose.MouseEnter += m_PART_MouseEnter;
                m_PART_ButtonClose.MouseLeave += m_PART_MouseLeave;

                //hide quickly animation
                m_PART_WindowDragArea.DragDelta += m_PART_WindowDragArea_DragDelta;
                m_PART_WindowDragArea.DragCompleted += m_PART_WindowDragArea_DragCompleted;
           }
        }

        #endregion 

        #region Event Handlers

        #region Auto Show/Hide control panel

        private void m_PART_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering any of the three parts shows the panel, except during a drag, which keeps
            // the panel hidden.
            if (!isWindowDragInProgress)
            {
                startControlPanelShowAnimation();
            }
        }

        private void m_PART_MouseLeave(object sender, MouseEventArgs e)
        {
            // Example: a drag ends with the pointer still over the thumb, so leaving the thumb
            // plays no hide; the flag is cleared below either way, so the following leave, outside
            // a drag, hides normally.
            if (!isWindowDragInProgress && !shouldNotShowControPanelUntilFirstMouseLeave)
            {
                startControlPanelHideAnimation();
              }

            shouldNotShowControPanelUntilFirstMouseLeave = false;
        }

        private void m_PART_WindowDragArea_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // DragDelta fires repeatedly during one drag; the flag makes the quick hide start only
            // on the first one.
            if (!isWindowDragInProgress)
            {
                isWindowDragInProgress = true;
                startControlPanelHideQuicklyAnimation();
            }
        }

        private void m_PART_WindowDragArea_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            isWindowDragInProgress = false;
            // The panel stays as the quick hide left it until the pointer next enters one of the
            // three parts.
            shouldNotShowControPanelUntilFirstMouseLeave = true;
        }

        #endregion

        private void startControlPanelShowAnimation()
        {
            if (m_PART_StoryboardControlPanelShow != null)
            {
                // Begins against elements inside this control's template and as controllable, so
                // the storyboard's targets resolve by name within the template.
                m_PART_StoryboardControlPanelShow.Begin(this, Template, true);
            }
        }

        private void startControlPanelHideAnimation()
        {
            if (m_PART_StoryboardControlPanelHide != null)
            {
                m_PART_StoryboardControlPanelHide.Begin(this, Template, true);
            }
        }

        private void startControlPanelHideQuicklyAnimation()
        {
            if (m_PART_StoryboardControlPanelHideQuickly != null)
            {
                m_PART_StoryboardControlPanelHideQuickly.Begin(this, Template, true);
            }
        }


        #endregion

        #region IUIDisconnectable Members

        public Visual[] GetInternalChildren()
        {
            // Reports no child visuals of its own for disconnection.
            return new Visual[] { };
        }

        public void DisconnectUI()
        {
            // All unhooking depends on a parent window having been found; handlers come off the
            // same three parts they were added to and every reference is nulled, so a second call
            // does nothing.
            if (m_ParentWindow != null)
            {
                if (m_PART_WindowDragArea != null)
                {
                    m_PART_WindowDragArea.MouseEnter -= m_PART_MouseEnter;
                    m_PART_WindowDragArea.MouseLeave -= m_PART_MouseLeave;
                    m_PART_WindowDragArea.DragDelta -= m_PART_WindowDragArea_DragDelta;
                    m_PART_WindowDragArea.DragCompleted -= m_PART_WindowDragArea_DragCompleted;

                    m_PART_WindowDragArea = null;
                }

                if (m_PART_ControlPanel != null)
                {
                    m_PART_ControlPanel.MouseEnter -= m_PART_MouseEnter;
                    m_PART_ControlPanel.MouseLeave -= m_PART_MouseLeave;

                    m_PART_ControlPanel = null;
                }

                if (m_PART_ButtonClose != null)
                {
                    m_PART_ButtonClose.MouseEnter -= m_PART_MouseEnter;
                    m_PART_ButtonClose.MouseLeave -= m_PART_MouseLeave;
                    m_PART_ButtonClose = null;
                }

                m_ParentWindow = null;

                m_PART_StoryboardControlPanelShow = null;
                m_PART_StoryboardControlPanelHide = null;
                m_PART_StoryboardControlPanelHideQuickly = null;
            }   
        }

        #endregion
    }
}
