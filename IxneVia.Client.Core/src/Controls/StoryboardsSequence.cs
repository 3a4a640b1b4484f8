/*
 * Plays a list of storyboards one after another on a containing control and raises
 * SequenceCompleted after the last one finishes. The constructor hooks every storyboard's
 * Completed event. Each completion stops the current storyboard and begins the next one, and
 * m_CurrentIndex keeps the position between callbacks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows;

namespace IxneVia.Client.Core.Controls
{
    public class StoryboardsSequence 
    {
        #region events

        public event EventHandler SequenceCompleted;

        #endregion

        #region fields

        /// <summary>
        /// A value of -1 means no sequence is running; StartStoryboardSequence sets it to 0.
        /// </summary>
        private int m_CurrentIndex = -1;
        private List<Storyboard> m_Storyboards;
        private Control m_ContainingObject;
        private bool v_IsStoryboardControllable = true;


        #endregion

        #region helper method

        private void hookToCompletedEvents()
        {
            foreach (Storyboard storyboard in m_Storyboards)
            {
                storyboard.Completed += sb_Completed;
            }
        }

        private void unHookCompletedEvents()
        {
            foreach (Storyboard storyboard in m_Storyboards)
            {
                storyboard.Completed -= sb_Completed;
            }
        }


        /// <summary>
        /// Advances on completion of any listed storyboard and takes m_CurrentIndex as the one that
        /// finished. With three storyboards, completions at index 0 and 1 start 1 and 2. At index 2
        /// the test 3 &gt; 3 fails, so SequenceCompleted is raised.
        /// </summary>
        private void sb_Completed(object sender, EventArgs e)
        {
            if (null != m_Storyboards)
            {
                if (m_Storyboards.Count > m_CurrentIndex + 1)
                {
                    m_Storyboards[m_CurrentIndex].Stop(m_ContainingObject);
                    m_CurrentIndex++;
                    StartCurrentStorboard();
                }
                else
                {
                    onSequenceCompleted();
                }
            }
        }

        private void onSequenceCompleted()
        {
            if (null != SequenceCompleted)
            {
                SequenceCompleted(this, EventArgs.Empty);
            }
        }

        #endregion

        #region ctor

        public StoryboardsSequence(List<Storyboard> i_Storyboards, Control i_ContaingObject)
        {
            m_Storyboards = i_Storyboards;
            m_ContainingObject = i_ContaingObject;
            hookToCompletedEvents();
        }

        #endregion

        #region public interface
        public void StartStoryboardSequence()
        {
            if (null != m_Storyboards)
            {
                // Stopping all storyboards first lets a sequence that is already running restart
                // from its first storyboard.
                StopStoryboardSequnece();

                m_CurrentIndex = 0;
                StartCurrentStorboard();
            }
        }

        public void StartCurrentStorboard()
        {
            m_Storyboards[m_CurrentIndex].Begin(m_ContainingObject, m_ContainingObject.Template, HandoffBehavior.SnapshotAndReplace, v_IsStoryboardControllable);
        }
        public void StopStoryboardSequnece()
        {
            if (null != m_Storyboards)
            {
                foreach (Storyboard storyboard in m_Storyboards)
                {
                    storyboard.Stop(m_ContainingObject);
                }
                    
                m_CurrentIndex = -1;
            }
        }

        /// <summary>
        /// should be called after stoping the storyboards
        /// </summary>
        public void Clear()
        {
            // Once Clear has run, StartStoryboardSequence and StopStoryboardSequnece do nothing,
            // because both check m_Storyboards for null.
            unHookCompletedEvents();
            m_Storyboards = null;
            m_ContainingObject = null;
        }
       

        #endregion
       
    }
}
