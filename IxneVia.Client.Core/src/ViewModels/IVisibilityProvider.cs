/*
 * Contract that exposes a WPF Visibility value and an event raised with visibility-change
 * arguments.
 */
using System;
using System.Windows;

namespace IxneVia.Client.Core.ViewModels
{
    public interface IVisibilityProvider
    {
        Visibility Visibility { get; }
        event EventHandler<VisibilityChangedEventArgs> VisibilityChanged;
    }
}
