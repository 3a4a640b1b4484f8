/*
 * Raises routed events and adds or removes routed-event handlers on a DependencyObject by casting
 * it to UIElement or ContentElement, since DependencyObject itself does not expose these methods.
 * Any other target, including null, is silently ignored, so a handler may fail to attach without
 * an error.
 */
using System;
using System.Windows;
internal static class RoutedEventHelper
{
	internal static void RaiseEvent( DependencyObject target, RoutedEventArgs args )
	{
		UIElement uie = target as UIElement;
		if( uie != null )
		{
			uie.RaiseEvent( args );
			return;
		}
		ContentElement ce = target as ContentElement;
		if( ce != null )
		{
			ce.RaiseEvent( args );
			return;
		}
	}
	internal static void AddHandler( DependencyObject element, RoutedEvent routedEvent, Delegate handler )
	{
		UIElement uie = element as UIElement;
		if( uie != null )
		{
			uie.AddHandler( routedEvent, handler );
			return;
		}
		ContentElement ce = element as ContentElement;
		if( ce != null )
		{
			ce.AddHandler( routedEvent, handler );
			return;
		}
	}

	internal static void RemoveHandler( DependencyObject element, RoutedEvent routedEvent, Delegate handler )
	{
		UIElement uie = element as UIElement;
		if( uie != null )
		{
			uie.RemoveHandler( routedEvent, handler );
			return;
		}
		ContentElement ce = element as ContentElement;
		if( ce != null )
		{
			ce.RemoveHandler( routedEvent, handler );
			return;
		}
	}
}
