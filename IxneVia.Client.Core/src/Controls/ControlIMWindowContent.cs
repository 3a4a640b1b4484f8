/*
 * Backs the IM window content: dependency properties carry styles, selection mode, a voice call
 * option, conference participants and view state for its template, and a plain property exposes
 * the session's VoiceCallManager. Applying the template clears any selection in the PART_BuddyList
 * list box when one is present. Beyond that the class keeps no state and reacts to none of its own
 * properties.
 */
using System;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using IxneVia.Client.BL;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.Core.ViewModels;
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.BL.ObjectModel;

namespace IxneVia.Client.Core.Controls
{
    public class ControlIMWindowContent : Control
    {
        /// <summary>
        /// Initialized before the static constructor body, so it is non-null when the registrations
        /// use it.
        /// </summary>
        private static readonly Type s_ThisType = typeof(ControlIMWindowContent);

        #region Dependency Properties

        public static readonly DependencyProperty StyleIMLoggedInUserProperty;
        public static readonly DependencyProperty StyleIMBuddyProperty;
        public static readonly DependencyProperty BuddyListSelectionModeProperty;
        public static readonly DependencyProperty VoiceCallOptionOnSelectedBuddiesProperty;
        public static readonly DependencyProperty ConferenceParticipantsProperty;
        public static readonly DependencyProperty AddFriendsButtonVisibilityProperty;
        public static readonly DependencyProperty BuddylistViewStateProperty;
        public static readonly DependencyProperty SwitchBuddylistViewStateWhenEmptyProperty;
        public static readonly DependencyProperty IsBuddylistEmptyProperty;

        public Style StyleIMLoggedInUser { get { return (Style)GetValue(StyleIMLoggedInUserProperty); } set { SetValue(StyleIMLoggedInUserProperty, value); } }
        public Style StyleIMBuddy { get { return (Style)GetValue(StyleIMBuddyProperty); } set { SetValue(StyleIMBuddyProperty, value); } }
        public SelectionMode BuddyListSelectionMode { get { return (SelectionMode)GetValue(BuddyListSelectionModeProperty); } set { SetValue(BuddyListSelectionModeProperty, value); } }
        public VoiceCallManager.eCurrentApplicableActions VoiceCallOptionOnSelectedBuddies { get { return (VoiceCallManager.eCurrentApplicableActions)GetValue(VoiceCallOptionOnSelectedBuddiesProperty); } set { SetValue(VoiceCallOptionOnSelectedBuddiesProperty, value); } }
        /// <summary>
        /// The registration creates no default instance, so this stays null until a dictionary is
        /// assigned or bound.
        /// </summary>
        public BOCDictionary<ICallable> ConferenceParticipants { get { return (BOCDictionary<ICallable>)GetValue(ConferenceParticipantsProperty); } set { SetValue(ConferenceParticipantsProperty, value); } }
        public Visibility AddFriendsButtonVisibility { get { return (Visibility)GetValue(AddFriendsButtonVisibilityProperty); } set { SetValue(AddFriendsButtonVisibilityProperty, value); } }
        public eIMBuddylistViewState BuddylistViewState { get { return (eIMBuddylistViewState)GetValue(BuddylistViewStateProperty); } set { SetValue(BuddylistViewStateProperty, value); } }
        /// <summary>
        /// Nothing in this class reads these two flags or changes BuddylistViewState from them.
        /// </summary>
        public bool SwitchBuddylistViewStateWhenEmpty { get { return (bool)GetValue(SwitchBuddylistViewStateWhenEmptyProperty); } set { SetValue(SwitchBuddylistViewStateWhenEmptyProperty, value); } }
        public bool IsBuddylistEmpty { get { return (bool)GetValue(IsBuddylistEmptyProperty); } set { SetValue(IsBuddylistEmptyProperty, value); } }

        #endregion

        #region Initialization

        static ControlIMWindowContent()
        {
            StyleIMLoggedInUserProperty = DependencyProperty.Register("StyleIMLoggedInUser", typeof(Style), s_ThisType);
            StyleIMBuddyProperty = DependencyProperty.Register("StyleIMBuddy", typeof(Style), s_ThisType);
            // Registered without metadata: SelectionMode and the two custom enums default to their
            // zero values, which for SelectionMode is Single, and Visibility defaults to Visible.
            BuddyListSelectionModeProperty = DependencyProperty.Register("BuddyListSelectionMode", typeof(SelectionMode), s_ThisType);
            VoiceCallOptionOnSelectedBuddiesProperty = DependencyProperty.Register("VoiceCallOptionOnSelectedBuddies", typeof(VoiceCallManager.eCurrentApplicableActions), s_ThisType);
            ConferenceParticipantsProperty = DependencyProperty.Register("ConferenceParticipants", typeof(BOCDictionary<ICallable>), s_ThisType);
            AddFriendsButtonVisibilityProperty = DependencyProperty.Register("AddFriendsButtonVisibility", typeof(Visibility), s_ThisType);
            BuddylistViewStateProperty = DependencyProperty.Register("BuddylistViewState", typeof(eIMBuddylistViewState), s_ThisType);
            SwitchBuddylistViewStateWhenEmptyProperty = DependencyProperty.Register("SwitchBuddylistViewStateWhenEmpty", typeof(bool), s_ThisType);
            IsBuddylistEmptyProperty = DependencyProperty.Register("IsBuddylistEmpty", typeof(bool), s_ThisType);

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlIMWindowContent), new FrameworkPropertyMetadata(typeof(ControlIMWindowContent)));
        }

        /// <summary>
        /// Only defers to the base class; no extra work happens on initialization.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        #endregion

        #region Properties

        public VoiceCallManager VoiceCallManager
        {
            // Read from LoginSession.Instance on every access and not a dependency property, so
            // bindings get no change notification if the session's manager is replaced.
            get { return LoginSession.Instance.VoiceCallManager; }
        }

        #endregion

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template without PART_BuddyList, or with a non-ListBox element of that name, is
            // accepted; the step is then skipped.
            ListBox buddyListBox = Template.FindName("PART_BuddyList", this) as ListBox;
            if (buddyListBox != null)
            {
                // Each newly applied template starts with no buddy selected.
                buddyListBox.SelectedItem = null;
            }
        }

        #endregion
    }
}
