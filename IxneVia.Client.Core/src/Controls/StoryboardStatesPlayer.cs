using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// The wildcard stands for the naming scheme that fetchTemplateStoryboards reads. Storyboards
    /// are looked up by key in Template.Resources, not as named template elements.
    /// </summary>
    [TemplatePart(Name = "PART_StateStoryboard_*", Type = typeof(Storyboard))]
    [TemplatePart(Name = "PART_TransitionStoryboard_*", Type = typeof(Storyboard))]
    public class StoryboardStatesPlayer : Control, IUIDisconnectable
    {
        #region fields

        private static readonly Type s_ThisType = typeof(StoryboardStatesPlayer);
        /// <summary>
        /// key - state enum, value - IList<StoryboardsSequence> as a state can havemore the 1 storyboard
        /// </summary>
        private Dictionary<System.Enum, List<StoryboardsSequence>> m_StateStoryboards;
        /// <summary>
        /// Null when the template defines no transition storyboards. A state change then starts the
        /// state storyboards directly.
        /// </summary>
        private List<StoryboardsSequence> m_TransitionStoryboards;
        /// <summary>
        /// The sequences now playing. stopCurrentStoryboards stops them before any other set
        /// starts.
        /// </summary>
        private List<StoryboardsSequence> m_CurrentStoryboards;
        private bool m_IsInitialized;
        /// <summary>
        /// State sequences are built with !v_HookToSequenceCompletedEvent and transition sequences
        /// with this value. So only transition completions reach sbSequence_SequenceCompleted.
        /// </summary>
        private bool v_HookToSequenceCompletedEvent = true;
        /// <summary>
        /// Counts finished transition sequences. They all start together, so the state storyboards
        /// wait for the last one to finish.
        /// </summary>
        private int m_TransitionStoryboardsCompletedCount;

        #endregion

        #region ctors

        static StoryboardStatesPlayer()
        {
            // Registered as System.Enum so any enum type can drive the player. The names of that
            // enum define the storyboard keys.
            SelectedStateProperty = DependencyProperty.Register("SelectedState", typeof(System.Enum), s_ThisType,
                new PropertyMetadata(SelectedState_PropertyChanged));

            IsInTransitionProperty = DependencyProperty.Register("IsInTransition", typeof(bool), s_ThisType,
                new PropertyMetadata());

            DefaultStyleKeyProperty.OverrideMetadata(typeof(StoryboardStatesPlayer), new FrameworkPropertyMetadata(typeof(StoryboardStatesPlayer)));
        }
        
        #endregion

        #region overrides

        /// <summary>
        /// Order matters: the storyboards of the new template must be fetched before the current
        /// state is played, because handleStateChanged ignores states until m_IsInitialized is set.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            //base template was just applied and storyboards need to be initialized.
            initializeStoryboards();

            //playing current defalut state. Should be called after current stroyboards are initialized.
            handleStateChanged(this.SelectedState);
        }

        #endregion

        #region private methods

        private void initializeStoryboards()
        {
            // Without a selected state the enum type is unknown, so nothing is fetched and
            // m_IsInitialized stays false. State changes are then ignored until the template is
            // applied again.
            if (null != this.SelectedState && this.SelectedState != DependencyProperty.UnsetValue)
            {
                Type selectedStateType = this.SelectedState.GetType();

                m_StateStoryboards = new Dictionary<Enum, List<StoryboardsSequence>>();

                // Each enum name is tried as a key suffix. A value Idle, for example, looks for
                // PART_StateStoryboard_Idle, PART_StateStoryboard_Idle_1 or
                // PART_StateStoryboard_Idle_1_1.
                string[] stateNames = System.Enum.GetNames(selectedStateType);

                foreach (string currState in stateNames)
                {
                    string lookupPrefix = "PART_StateStoryboard_" + currState;

                    List<StoryboardsSequence> storyboards = fetchTemplateStoryboards(lookupPrefix, !v_HookToSequenceCompletedEvent);

                    // A state with no matching storyboards gets no dictionary entry.
                    if (null != storyboards)
                    {
                        m_StateStoryboards.Add((Enum)Enum.Parse(selectedStateType, currState, true), storyboards);
                    }
                }

                //fetch all transition storyboards
                string lookupKey = "PART_TransitionStoryboard";
                // One transition set is shared by all states and plays before the storyboards of
                // whichever state is selected.
                m_TransitionStoryboards = fetchTemplateStoryboards(lookupKey, v_HookToSequenceCompletedEvent);

                m_IsInitialized = true;
            }
        }

        /// <summary>
        /// fetch state/transition storyboards based on naming convetion which support 2 levels.
        /// level 1 (optional) - index is base on natural numbers
        /// level 2 (optional) - index is based on natural numbers and will be interperted as an internal sequence within level 1 storyboards (from left to right)
        /// the index base is 1.
        /// *     *   *   *   *   *
        /// |     |   |   |   |   |    
        /// |     |   |   |   |   L___ PART_SOME_TYPE_1_4
        /// |     |   |   |   |_PART_SOME_TYPE_1_3
        /// |     |   |   |_PART_SOME_TYPE_1_2
        /// |     |   |_PART_SOME_TYPE_1_1
        /// |     |_PART_SOME_TYPE_1
        /// |__PART_SOME_TYPE   
        /// Legal Naming Scenarios: e.g - PART_SOME_TYPE_1_1, PART_SOME_TYPE_1, PART_SOME_TYPE
        /// Illesal Naming Scenarios: e.g - PART_SOME_TYPE_1_2, PART_SOME_TYPE_1_4_2.
        /// Explanation: storyboards with index 1 should exist if the set contains an index 2 storyboard (thus e.g - PART_SOME_TYPE_1_2 alone is illegal).
        /// </summary>
        private List<StoryboardsSequence> fetchTemplateStoryboards(string i_KeyPrefix, bool i_HookToSequenceCompletedEvent)
        {

            // Stays null when no key matches. Callers treat null as nothing to play.
            List<StoryboardsSequence> storyboards = null; //return value
            Storyboard fetchedStoryboard = null;
            if (!string.IsNullOrEmpty(i_KeyPrefix))
            {
                //search for cases where previous key names are not followed by numeric suffix e.g :  PART_SOME_TYPE, 
                string currStoryboardKey = i_KeyPrefix;

                // A key without a suffix takes precedence. When it exists, numbered keys with the
                // same prefix are never read.
                fetchedStoryboard = this.Template.Resources[currStoryboardKey] as Storyboard;
                if (null != fetchedStoryboard)
                {
                    storyboards = new List<StoryboardsSequence>();

                    // Each storyboard is cloned before its Name is set, so the resource instance
                    // in the template is left unchanged and each control gets its own copy.
                    fetchedStoryboard = fetchedStoryboard.Clone();
                    fetchedStoryboard.Name = currStoryboardKey;
                    StoryboardsSequence storyboardSequence = new StoryboardsSequence(new List<Storyboard> { fetchedStoryboard }, this);

                    //store only the base storybards for the hook to the SequenceCompleted event
                    if (i_HookToSequenceCompletedEvent)
                    {
                        storyboardSequence.SequenceCompleted += sbSequence_SequenceCompleted;
                    }
                    storyboards.Add(storyboardSequence);

                }
                else
                {
                    //search for cases where previous key names are  followed by numeric suffix e.g :  PART_SOME_TYPE_1, PART_SOME_TYPE_1_1
                    int level1 = 1;
                    // Walks level-1 indexes 1, 2, 3 and so on until an index has neither PART_X_n
                    // nor PART_X_n_1. Example: PART_X_1, PART_X_2_1 and PART_X_2_2 give two
                    // sequences, [X_1] and [X_2_1, X_2_2], and the search stops at index 3.
                    while (true)
                    {
                        // Declared inside the loop, so every level-1 index builds its own list and
                        // therefore its own sequence.
                        List<Storyboard> level0Storyboards = null;

                        currStoryboardKey = string.Format("{0}_{1}", i_KeyPrefix, level1);
                        fetchedStoryboard = this.Template.Resources[currStoryboardKey] as Storyboard;

                        if (null != fetchedStoryboard)
                        {
                            if (null == storyboards)
                            {
                                storyboards = new List<StoryboardsSequence>();
                            }

                            if (null == level0Storyboards)
                            {
                                level0Storyboards = new List<Storyboard>();
                            }

                            fetchedStoryboard = fetchedStoryboard.Clone();
                            fetchedStoryboard.Name = currStoryboardKey;
                            level0Storyboards.Add(fetchedStoryboard);
                            // A plain level-1 storyboard forms a sequence of its own. All
                            // sequences of a set start at once, so PART_X_1 and PART_X_2 play in
                            // parallel.
                            StoryboardsSequence storyboardSequence = new StoryboardsSequence(level0Storyboards, this);

                            //store only the base storybards for the hook to the SequenceCompleted event
                            if (i_HookToSequenceCompletedEvent)
                            {
                                storyboardSequence.SequenceCompleted += sbSequence_SequenceCompleted;
                            }
                            storyboards.Add(storyboardSequence);
                            level1++;
                        }
                        else
                        {
                            //search for cases where previous key names are  followed by numeric suffix e.g  : PART_SOME_TYPE_1_1

                            int level0 = 1;
                            bool isLevel0Exist = false;
                            // Collects PART_X_n_1, PART_X_n_2 and so on into one list, which the
                            // sequence plays one after another. The first gap ends the list, so
                            // PART_X_n_3 is not read without PART_X_n_2.
                            while (true)
                            {

                                currStoryboardKey = string.Format("{0}_{1}_{2}", i_KeyPrefix, level1, level0);
                                fetchedStoryboard = this.Template.Resources[currStoryboardKey] as Storyboard;

                                if (null != fetchedStoryboard)
                                {
                                    if (null == storyboards)
                                    {
                                        storyboards = new List<StoryboardsSequence>();
                                    }

                                    if (null == level0Storyboards)
                                    {
                                        level0Storyboards = new List<Storyboard>();
                                    }

                                    fetchedStoryboard = fetchedStoryboard.Clone();
                                    fetchedStoryboard.Name = currStoryboardKey;
                                    level0Storyboards.Add(fetchedStoryboard);

                                    level0++;
                                }
                                else
                                {
                                    // isLevel0Exist is true only when PART_X_n_1 itself was not
                                    // found.
                                    isLevel0Exist = (1 == level0);

                                    if (!isLevel0Exist)
                                    {
                                        StoryboardsSequence storyboardSequence = new StoryboardsSequence(level0Storyboards, this);

                                        //store only the base storybards for the hook to the SequenceCompleted event
                                        if (i_HookToSequenceCompletedEvent)
                                        {
                                            storyboardSequence.SequenceCompleted += sbSequence_SequenceCompleted;
                                        }

                                        storyboards.Add(storyboardSequence);
                                        // Reset so the next level-1 index starts a new list.
                                        level0Storyboards = null;
                                    }

                                    level1++;
                                    break;
                                }
                                
                            }

                            // Ends the outer loop at the first level-1 index that has no
                            // storyboard in either form.
                            if (isLevel0Exist)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            return storyboards;
        }

        private void startStoryboards(List<StoryboardsSequence> i_Storyboards)
        {
            // Stops the current set first, so two sets started here never run at once.
            stopCurrentStoryboards();

            if (null != i_Storyboards)
            {
                m_CurrentStoryboards = i_Storyboards;
                startCurrentStoryboards();
            }
        }

        private void startCurrentStoryboards()
        {
            foreach (StoryboardsSequence storyboardSequence in m_CurrentStoryboards)
            {
                storyboardSequence.StartStoryboardSequence();
            }
        }

        private void stopCurrentStoryboards()
        {
            if (null != m_CurrentStoryboards)
            {
                foreach (StoryboardsSequence storyboardSequence in m_CurrentStoryboards)
                {
                    storyboardSequence.StopStoryboardSequnece();
                }

                m_CurrentStoryboards = null;
            }
        }


        /// <summary>
        /// this method is being called when the state is switched via binding
        /// </summary>
        private static void SelectedState_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StoryboardStatesPlayer thisStoryboardStatesPlayer = d as StoryboardStatesPlayer;
            System.Enum currState = e.NewValue as System.Enum;

            //start the storyboards which are associated to the current state (or transition storyboards
            thisStoryboardStatesPlayer.handleStateChanged(currState);
        }


        /// <summary>
        /// start the storyboards which are associated to the current state
        /// </summary>
        private void handleStateChanged(System.Enum i_NewState)
        {
            // ignore unset state or if SelectedState was changed before OnApplyTemplate was cvalled
            if ((null != i_NewState) && m_IsInitialized)
            {
                // Transitions take precedence. The state storyboards are started from
                // sbSequence_SequenceCompleted once every transition sequence has finished.
                if (null != m_TransitionStoryboards)
                {
                    IsInTransition = true;
                    // A new transition starts over, so completions of the previous one no longer count.
                    m_TransitionStoryboardsCompletedCount = 0;
                    startStoryboards(m_TransitionStoryboards);
                }
                else if (null != m_StateStoryboards)
                {
                    // A state with no storyboards of its own has no entry, and only stops the
                    // current ones.
                    startStoryboards(m_StateStoryboards.ContainsKey(i_NewState) ? m_StateStoryboards[i_NewState] : null);
                }
            }
        }        
       

        //assumption - transition storyboard is a single storyboard (which is not consists of multiple parts/scenes).
        private void sbSequence_SequenceCompleted(object sender, EventArgs e)
        {
            if (this.IsInTransition && (null !=  m_StateStoryboards))
            {
                // Only transition sequences raise this event, because state sequences are created
                // without the hook.
                m_TransitionStoryboardsCompletedCount++;

                if (m_TransitionStoryboards.Count == m_TransitionStoryboardsCompletedCount)
                {
                    //transition is completed 
                    IsInTransition = false;
                    // Reset so the next transition counts from zero.
                    m_TransitionStoryboardsCompletedCount = 0;
                    // Reads SelectedState at completion time, so the state selected last is the
                    // one that plays.
                    startStoryboards(m_StateStoryboards.ContainsKey(this.SelectedState) ? m_StateStoryboards[this.SelectedState] : null);
                }
            }
        }


       
     #endregion
        #region IUIDisconnectable Members

        public Visual[] GetInternalChildren()
        {
            // This control has no internal visual children to hand over.
            return new Visual[] { };
        }

        public void DisconnectUI()
        {
            // Stops every sequence and removes its Completed handlers, so the cloned storyboards
            // no longer call back into this control.
            if (null != m_StateStoryboards)
            {
                foreach (List<StoryboardsSequence> storyboards in m_StateStoryboards.Values)
                {
                    unhookStoryboards(storyboards);
                }
            }
            if (null != m_TransitionStoryboards)
            {
                unhookStoryboards(m_TransitionStoryboards);
            }

            m_StateStoryboards = null;
            m_TransitionStoryboards = null;
            m_CurrentStoryboards = null;
            this.IsInTransition = false;
            // With m_IsInitialized false, state changes are ignored until OnApplyTemplate fetches
            // the storyboards again.
            m_IsInitialized = false;
        }

        private void unhookStoryboards(List<StoryboardsSequence> sequences)
        {
            foreach (StoryboardsSequence sequence in sequences)
            {
                // Stop has to run before Clear, because Clear nulls the storyboard list and the
                // containing control that Stop uses.
                sequence.StopStoryboardSequnece();
                sequence.Clear();
                sequence.SequenceCompleted -= sbSequence_SequenceCompleted;
            }
        }

        #endregion

        #region props

        /// <summary>
        /// The SelectedState property is of type System.Enum and is used to determine which state is currently selecetd,
        /// this will trigger the appropriate storyboards to be played on selected state directly when SelectedState is set via binding
        /// execpt for the initial selected state (where STBs are not initialized yet) will be played once the OnApplyTemplate will be called.
        /// </summary>

        public System.Enum SelectedState
        {
            get
            {
                return (System.Enum)GetValue(SelectedStateProperty);
            }
            set
            {
                SetValue(SelectedStateProperty, value);
            }
        }
        public static readonly DependencyProperty SelectedStateProperty;


        /// <summary>
        /// The IsInTransition property is of type boolean and is used to determine when SelectedState prop has changed,
        /// (if there is a transition storyBoarsd collection to play such storyboards they will be played first)
        /// storyboards are played on demand according too the current state (execpt for the initail state where the STBs will start from
        /// when OnApplyTemplate() will be called automatically).
        /// </summary>
        public bool IsInTransition
        {
            get
            {
                return (bool)GetValue(IsInTransitionProperty);
            }
            set
            {
                SetValue(IsInTransitionProperty, value);
            }
        }
        public static readonly DependencyProperty IsInTransitionProperty;


        #endregion

    }
}
