/*
 * Loops a storyboard from the control template, now and then swapping in an alternate one chosen
 * at random by weight. OnApplyTemplate collects clones of the default and alternate storyboards
 * from Template.Resources and reads the weights array. From then on, each storyboard's Completed
 * event picks and starts the next run, but only while StartStopStoryboards is true. Between two
 * draws the default plays a random number of times in a row. The elapsed and required counters
 * hold that state between the Completed callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace IxneVia.Client.Core.Controls
{
    //NOTE - for now , assumption: only one storyboard for each part should be evailable at any given time
    [TemplatePart(Name = "PART_DefaultStoryboard", Type = typeof(Storyboard))]
    [TemplatePart(Name = "PART_AlternateStoryboards_0", Type = typeof(Storyboard))]
    public class CyclicStoryboardRandomizer : Control, IUIDisconnectable
    {
        #region fields

        private static readonly Type s_ThisType = typeof(CyclicStoryboardRandomizer);
        private bool isInitialized = false;
        /// <summary>
        /// Begin is called with this as isControllable, which makes the storyboards controllable so
        /// the later Stop(this) calls can stop them.
        /// </summary>
        private bool v_IsStoryboardControllable = true;


        /// <summary>
        /// Always a single storyboard once initialized; startStoryboards tells a default run apart
        /// by comparing against this list's reference.
        /// </summary>
        private List<Storyboard> m_DefaultStoryboard;
        /// <summary>
        /// Each inner list is one alternate group; group i is paired with weight i of
        /// m_AlternateStoryboardsWeights, in discovery order.
        /// </summary>
        private List<List<Storyboard>> m_AlternateStoryboards;
        private double[] m_AlternateStoryboardsWeights;
        private List<Storyboard> m_CurrentStoryboards;
        private const int s_InitialNumberOfConsecutiveDefaultRuns = 4;
        private const int s_MaxNumberOfConsecutiveDefaultRuns = 6;
        /// <summary>
        /// Random.Next excludes its upper bound, so a new required count is always 3, 4 or 5, never
        /// 6.
        /// </summary>
        private const int s_MinNumberOfConsecutiveDefaultRuns = 3;

        /// <summary>
        /// Counts default starts since the last non-default start; a non-default start resets it to
        /// 0.
        /// </summary>
        private int m_NumberOfConsecutiveDefaultStoryboardRuns_Elapsed;
        private int m_NumberOfConsecutiveDefaultStoryboardRuns_Required;

        #endregion

        #region ctors

        static CyclicStoryboardRandomizer()
        {
            StartStopStoryboardsProperty = DependencyProperty.Register("StartStopStoryboards", typeof(bool), s_ThisType,
                new PropertyMetadata(StartStopStoryboards_PropertyChanged));

            // Makes the default style lookup use this type as its key.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CyclicStoryboardRandomizer), new FrameworkPropertyMetadata(typeof(CyclicStoryboardRandomizer)));
        }
        #endregion

        #region overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            initializeStoryboards();
            initializeProbabilityWeights();
            m_NumberOfConsecutiveDefaultStoryboardRuns_Required = s_InitialNumberOfConsecutiveDefaultRuns;
            isInitialized = true;
            // If StartStopStoryboards is already true, the default starts here and counts as the
            // first default run.
            ToggleAnimation();
        }

        #endregion

        #region private method

        private void initializeStoryboards()
        {
            Storyboard sb;
            string currKey = "PART_DefaultStoryboard";

            // The template must define PART_DefaultStoryboard; there is no null check before
            // Clone.
            sb = this.Template.Resources[currKey] as Storyboard;
            // The clone gives this control its own copy to name and hook, instead of changing the
            // template's resource.
            sb = sb.Clone();
            sb.Name = currKey;
            sb.Completed += storyboard_Completed;
            m_DefaultStoryboard = new List<Storyboard> { sb };
            sb = null;

            m_AlternateStoryboards = new List<List<Storyboard>>();
            int i = 0;
            // Index i takes either a single PART_AlternateStoryboards_i or a group
            // PART_AlternateStoryboards_i.1, .2 and so on. For example, keys _0, _1.1, _1.2 and _2
            // give three groups, and the scan stops at index 3.
            while (true)
            {
                currKey = string.Format("PART_AlternateStoryboards_{0}", i);
                sb = this.Template.Resources[currKey] as Storyboard;
                List<Storyboard> currAlternateStoryboardsCollection = new List<Storyboard>();
                if (null != sb)
                {
                    sb = sb.Clone();
                    sb.Completed += storyboard_Completed;
                    sb.Name = currKey;
                    currAlternateStoryboardsCollection.Add(sb);
                    m_AlternateStoryboards.Add(currAlternateStoryboardsCollection);
                }
                else
                {
                    bool isCollectionEnabled = true;
                    int j = 1;
                    currAlternateStoryboardsCollection = new List<Storyboard>();
                    while (true)
                    {

                        currKey = string.Format("PART_AlternateStoryboards_{0}.{1}", i, j);

                        sb = this.Template.Resources[currKey] as Storyboard;
                        if (null != sb)
                        {
                            // Only the first member of a group is cloned and gets the Completed
                            // handler, so that storyboard's completion is what triggers the next
                            // choice.
                            if (1 == j)
                            {
                                sb = sb.Clone();
                                sb.Completed += storyboard_Completed;
                                // The dotted key is not used as the name; for example _1.1 becomes
                                // PART_AlternateStoryboards_1_1.
                                sb.Name = currKey.Replace(".", "_");
                            }
                            currAlternateStoryboardsCollection.Add(sb);
                        }
                        else
                        {
                            if (currAlternateStoryboardsCollection.Count > 0)
                            {
                                m_AlternateStoryboards.Add(currAlternateStoryboardsCollection);
                            }
                            break;
                        }
                        j++;
                    }

                    // An index with neither a single nor a grouped storyboard ends the whole scan,
                    // so indexes must run without gaps.
                    if (isCollectionEnabled && (0 == currAlternateStoryboardsCollection.Count))
                    {
                        break;
                    }
                }
                i++;
            }
        }

        private void initializeProbabilityWeights()
        {
            // The as cast yields null when the resource is missing or not a double[], and then
            // only the default is ever played.
            m_AlternateStoryboardsWeights = this.Template.Resources["PART_AlternateStoryboards_Weights"] as double[];
        }

        private void storyboard_Completed(object sender, EventArgs e)
        {
            //recieve the next storyboard(s) to run
            if (this.StartStopStoryboards)
            {
                List<Storyboard> nextStoryboardsToPlay = determineNextStoryboardsToPlay();
                startStoryboards(nextStoryboardsToPlay);
            }
        }

        private List<Storyboard> determineNextStoryboardsToPlay()
        {
            List<Storyboard> nextStoryboardsToPlay = null;

            // Trace from OnApplyTemplate: required is 4, and the starts make elapsed 1, 2, 3, 4.
            // At 4 an alternate is drawn and elapsed goes back to 0. The next completion, seeing
            // 0, rolls a new required count.
            if (m_NumberOfConsecutiveDefaultStoryboardRuns_Elapsed < m_NumberOfConsecutiveDefaultStoryboardRuns_Required)
            {
                if (0 == m_NumberOfConsecutiveDefaultStoryboardRuns_Elapsed)
                {
                    Random rd = new Random();
                    m_NumberOfConsecutiveDefaultStoryboardRuns_Required = rd.Next(s_MinNumberOfConsecutiveDefaultRuns, s_MaxNumberOfConsecutiveDefaultRuns);
                }

                nextStoryboardsToPlay = m_DefaultStoryboard;
            }
            else
            {
                Random rd = new Random();
                // The random target is in [0,1) and the weights are subtracted in order until it
                // drops below zero. For weights {0.2, 0.5} and a target of 0.6: 0.6−0.2=0.4, then
                // 0.4−0.5=−0.1, so group 1 is chosen.
                double randomTarget = rd.NextDouble();

                if (m_AlternateStoryboardsWeights != null)
                {
                    for (int i = 0; i < m_AlternateStoryboardsWeights.Count(); i++)
                    {
                        double weight = m_AlternateStoryboardsWeights[i];
                        randomTarget -= weight;

                        if (randomTarget < 0)
                        {
                            nextStoryboardsToPlay = m_AlternateStoryboards[i];
                            break;
                        }
                    }
                }

                // Reached when the target is not used up, for example when the weights sum below
                // 1, or when there are no weights. Playing the default then pushes elapsed past
                // required, so the next completion draws again.
                if (null == nextStoryboardsToPlay)
                {
                    nextStoryboardsToPlay = m_DefaultStoryboard;
                }
            }

            return nextStoryboardsToPlay;
        }

        #endregion

        #region Public interface


        public bool StartStopStoryboards
        {
            get
            {
                return (bool)GetValue(StartStopStoryboardsProperty);
            }
            set
            {
                SetValue(StartStopStoryboardsProperty, value);

            }
        }

        public static readonly DependencyProperty StartStopStoryboardsProperty;

        #endregion

        #region Event listeners

        private static void StartStopStoryboards_PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CyclicStoryboardRandomizer thisRandomizer = d as CyclicStoryboardRandomizer;
            thisRandomizer.ToggleAnimation();
        }

        private void ToggleAnimation()
        {
            if (isInitialized)
            {
                if (StartStopStoryboards)
                {
                    startStoryboards(m_DefaultStoryboard);
                }
                else
                {
                    stopCurrentStoryborads();
                }
            }
        }

        private void stopCurrentStoryborads()
        {
            if (null != m_CurrentStoryboards)
            {
                foreach (Storyboard sb in m_CurrentStoryboards)
                {
                    sb.Stop(this);
                }
                    
                m_CurrentStoryboards = null;
            }
        }

        private void startStoryboards(List<Storyboard> i_Storyboards)
        {
            //stop current storyboards
            stopCurrentStoryborads();

            if (null != i_Storyboards)
            {
                foreach (Storyboard sb in i_Storyboards)
                {
                    // SnapshotAndReplace takes over the animated properties from the values they
                    // hold at that moment.
                    sb.Begin(this, Template, HandoffBehavior.SnapshotAndReplace, v_IsStoryboardControllable);
                }
            }

            m_CurrentStoryboards = i_Storyboards;

            if (m_CurrentStoryboards == m_DefaultStoryboard)
            {
                m_NumberOfConsecutiveDefaultStoryboardRuns_Elapsed++;
            }
            else
            {
                m_NumberOfConsecutiveDefaultStoryboardRuns_Elapsed = 0;
            }
        }

        #endregion

        #region IUIDisconnectable Members

        private void unhookStoryboards(List<Storyboard> i_Storyboards)
        {
            // Only index 0 has a handler, as in initializeStoryboards, so removing that one is
            // enough.
            i_Storyboards[0].Completed -= storyboard_Completed;
        }

        public System.Windows.Media.Visual[] GetInternalChildren()
        {
            return new System.Windows.Media.Visual[] { };
        }

        public void DisconnectUI()
        {
            if (null != m_DefaultStoryboard)
            {
                unhookStoryboards(m_DefaultStoryboard);
            }

            if (null != m_AlternateStoryboards)
            {
                foreach (List<Storyboard> alternateStoryboards in m_AlternateStoryboards)
                {
                    unhookStoryboards(alternateStoryboards);
                }
            }

            m_DefaultStoryboard = null;
            m_AlternateStoryboards = null;
            m_CurrentStoryboards = null;
        }
        #endregion
    }
}
