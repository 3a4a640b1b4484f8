/*
 * Tears down WPF element trees so they give up bindings, handlers, templates and resources, plus a
 * few small utilities. TraverseAndClear gathers every reachable visual, including children exposed
 * through IUIDisconnectable. For each one it runs a before callback, drops value-changed handlers
 * recorded by RegisterValueChanged, clears bindings and, after the after callback, clears writable
 * local values. Interaction triggers on the root are detached last. Value-changed records live in
 * a per-thread dictionary keyed by element, so registering and clearing must happen on the same
 * thread to match up.
 */
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.Core.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.IO;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace IxneVia.Client.Core.Utils
{
    public static class UIHelper
    {
        /// <summary>
        /// The logger is created only outside the designer, so s_Logger stays null at design time.
        /// </summary>
        static UIHelper()
        {
            if (!IsInDesignTime)
            {
                s_Logger = LogHelper.GetLogger(false);
            }
        }

        private static ILogger s_Logger;

        private static Action EmptyDelegate = new Action(() => { });

        /// <summary>
        /// With ThreadStatic the initializer runs only for the first thread that touches the class;
        /// on any other thread the field starts null, which is why RegisterValueChanged recreates
        /// it.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<DependencyObject, List<Pair<DependencyPropertyDescriptor, EventHandler>>> s_ValueChangedDictionary = new Dictionary<DependencyObject, List<Pair<DependencyPropertyDescriptor, EventHandler>>>();

        public static bool IsInDesignTime => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// Get all visuals of an item recursively.
        /// </summary>
        /// <param name="i_Obj">Container of visuals</param>
        /// <param name="i_List">List for results</param>
        public static void GetFullVisualTree(DependencyObject i_Obj, HashSet<Visual> i_List)
        {
            if (i_Obj is Visual)
            {
                // The set stops a visual from being walked twice, for example one reached both as
                // a visual child and through GetInternalChildren.
                if (i_List.Contains((Visual)i_Obj))
                {
                    //Already done that one
                    return;
                }

                i_List.Add((Visual)i_Obj);
                //Scan all visual children

            }

            // Visual3D nodes are walked for their children but never added to the set, which holds
            // only Visual.
            if ((i_Obj is Visual || i_Obj is Visual3D))
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(i_Obj); i++)
                {
                    GetFullVisualTree(VisualTreeHelper.GetChild(i_Obj, i), i_List);
                }
            }

            //Scan UI disconnectable's internal children
            if (i_Obj is IUIDisconnectable)
            {
                foreach (Visual c in ((IUIDisconnectable)i_Obj).GetInternalChildren())
                {
                    GetFullVisualTree(c, i_List);
                }
            }
        }

        /// <summary>
        /// Get full visual tree as a list.
        /// </summary>
        /// <param name="i_Obj">Root</param>
        /// <returns>All visues.</returns>
        public static HashSet<Visual> GetFullVisualTree(DependencyObject i_Obj)
        {
            HashSet<Visual> lst = new HashSet<Visual>();
            GetFullVisualTree(i_Obj, lst);
            return lst;
        }

        /// <summary>
        /// go over all childrem and call before and after function with each item.
        /// </summary>
        /// <param name="i_Obj">Root object</param>
        /// <param name="i_Before">Call before children cleanup</param>
        /// <param name="i_After">Call after children cleanup</param>
        public static void TraverseAndClear(DependencyObject i_Obj,
            ReachedObject i_Before, ReachedObject i_After)
        {
            HashSet<Visual> vis = GetFullVisualTree(i_Obj);
            // One list is reused for every visual and emptied after each.
            List<DependencyProperty> lst = new List<DependencyProperty>();

            foreach (Visual v in vis)
            {
                //Invoke clear before cleanup
                i_Before(v);
                ClearValueChanged(v);
                //If data context won't clear, then some bindings are left
                BindingOperations.ClearAllBindings(v);

                //Clear values
                LocalValueEnumerator lve = v.GetLocalValueEnumerator();
                while (lve.MoveNext())
                {
                    DependencyProperty dp = lve.Current.Property;
                    // Only writable properties are gathered, because ClearValue on a read-only
                    // property throws without its key.
                    if (!dp.ReadOnly)
                    {
                        lst.Add(dp);
                    }
                }

                //Invoke clear after cleanup
                i_After(v);

                // Local values are cleared only after i_After has run, so that callback still sees
                // them.
                foreach (DependencyProperty dp in lst)
                {
                    v.ClearValue(dp);
                }
                lst.Clear();
            }

            // Triggers are cleared only on the root, not on each descendant visual.
            ClearTriggers(i_Obj);
        }

        public static void TraverseAndClear(DependencyObject i_Obj)
        {
            try
            {
                // Any exception stops the cleanup at the visual where it happened and is only
                // logged as a warning.
                TraverseAndClear(i_Obj, clearControlsBefore, clearControlsAfter);
            }
            catch (Exception e)
            {
                s_Logger.LogWarning("Exception during cleanup: " + e.ToString(), Array.Empty<object>());
            }
        }

        private static void clearControlsBefore(DependencyObject o)
        {
            // Lets the element release its own UI links before its children and template are taken
            // away.
            IUIDisconnectable ud = o as IUIDisconnectable;
            if (ud != null)
            {
                ud.DisconnectUI();
            }

            Panel p = o as Panel;
            if (p != null)
            {
                // Changing Children of a panel that hosts items throws, since those children
                // belong to the owning ItemsControl, which is emptied through its Items instead.
                if (!p.IsItemsHost)
                {
                    p.Children.Clear();
                }
                return;
            }

            Control c = o as Control;
            if (c != null)
            {

                // TabbedBrowser keeps its template; every other control loses it, and any
                // exception from that is ignored.
                if (!(o is TabbedBrowser))
                {
                    try
                    {
                        c.Template = null;
                    }
                    catch
                    { }
                }


                ItemsControl i = c as ItemsControl;
                if (i != null)
                {
                    try
                    {
                        // Items.Clear throws while ItemsSource is in use, which the empty catch
                        // absorbs.
                        if (i.Items.Count > 0)
                        {
                            i.Items.Clear();
                        }
                    }
                    catch
                    { }
                }
                return;
            }
        }

        private static void clearControlsAfter(DependencyObject o)
        {
            try
            {
                FrameworkElement fe = o as FrameworkElement;
                if (fe != null)
                {
                    // Dropping Resources and DataContext frees dictionaries and bound objects held
                    // by the element; failures are ignored so the remaining visuals still get
                    // cleaned.
                    fe.Resources = null;
                    fe.DataContext = null;
                }
            }
            catch
            { }
        }
        public static void ClearTriggers(DependencyObject i_Obj)
        {
            System.Windows.Interactivity.TriggerCollection tc = Interaction.GetTriggers(i_Obj);

            foreach (System.Windows.Interactivity.TriggerBase t in tc)
            {

                // Each action and then the trigger itself goes through TraverseAndClear, which
                // calls back into ClearTriggers for them, before being detached; each collection
                // is detached before it is cleared.
                foreach (System.Windows.Interactivity.TriggerAction a in t.Actions)
                {
                    TraverseAndClear(a);
                    a.Detach();
                }
                t.Actions.Detach();
                t.Actions.Clear();


                TraverseAndClear(t);
                t.Detach();
            }

            tc.Detach();
            tc.Clear();
        }

        public static void Refresh(this UIElement uiElement)
        {
            // Invoking an empty delegate synchronously at Render priority blocks until queued work
            // at that priority or above, such as layout and rendering, has run, so the element is
            // redrawn before returning.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        public static void RegisterValueChanged(DependencyPropertyDescriptor i_PropertyDescriptor, DependencyObject i_Object, EventHandler i_Handler)
        {
            List<Pair<DependencyPropertyDescriptor, EventHandler>> lstDescription;
            if (s_ValueChangedDictionary == null)
            {
                s_ValueChangedDictionary = new Dictionary<DependencyObject, List<Pair<DependencyPropertyDescriptor, EventHandler>>>();
            }
            // An object can have several entries, and registering the same pair twice keeps both.
            if (!s_ValueChangedDictionary.TryGetValue(i_Object, out lstDescription))
            {
                lstDescription = new List<Pair<DependencyPropertyDescriptor, EventHandler>>();
                s_ValueChangedDictionary[i_Object] = lstDescription;
            }

            // Only records the pair; attaching the handler with AddValueChanged is up to the
            // caller, and ClearValueChanged later removes it.
            lstDescription.Add(new Pair<DependencyPropertyDescriptor, EventHandler>() { A = i_PropertyDescriptor, B = i_Handler });
        }

        public static void ClearValueChanged(DependencyObject i_Object)
        {
            List<Pair<DependencyPropertyDescriptor, EventHandler>> lstDescription;
            if (s_ValueChangedDictionary != null && s_ValueChangedDictionary.TryGetValue(i_Object, out lstDescription))
            {
                foreach (Pair<DependencyPropertyDescriptor, EventHandler> handler in lstDescription)
                {
                    handler.A.RemoveValueChanged(i_Object, handler.B);
                }

                // The entry is dropped, so a second call for the same object does nothing.
                s_ValueChangedDictionary.Remove(i_Object);
            }
        }

        public static void DebugBindings()
        {
            // Sends binding trace output at every level to the console.
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Listeners.Add(new System.Diagnostics.ConsoleTraceListener());
            System.Diagnostics.PresentationTraceSources.DataBindingSource.Switch.Level = System.Diagnostics.SourceLevels.All;
        }

        public static Stream GetImageResourceAsStream(string i_ImageName)
        {
            // i_ImageName is a path relative to Resources/Images inside the IxneVia.Client.Core
            // assembly.
            return Application.GetResourceStream(new Uri(@"pack://application:,,,/IxneVia.Client.Core;component/Resources/Images/" + i_ImageName)).Stream;
        }
    }
}
