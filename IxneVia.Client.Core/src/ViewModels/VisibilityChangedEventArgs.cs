/*
 * Carries the new WPF Visibility value to handlers of a visibility-change event.
 */
using System;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public class VisibilityChangedEventArgs : EventArgs
    {
        public Visibility NewVisibility { get; set; }
        public VisibilityChangedEventArgs(Visibility newVisibility)
        {
            NewVisibility = newVisibility;
        }
    }
}
