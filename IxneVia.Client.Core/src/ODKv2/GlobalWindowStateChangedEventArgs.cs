/*
 * Carries one window-state change as event data: the extension, one of its windows and a closed
 * flag. All three are set once in the constructor and are read-only afterwards.
 */
using System;
using IxneVia.Client.Core.Windows;
using Ixnevia.Extensions;

namespace IxneVia.Client.Core.ODKv2
{
	class GlobalWindowStateChangedEventArgs : EventArgs
	{
		private readonly IODKWindow _window;
		private readonly IExtension _extension;
		public IODKWindow Window { get { return _window; } }
		
		public bool closed { get; private set; }

		public IExtension Extension { get { return _extension; } }
		public GlobalWindowStateChangedEventArgs(IExtension extension, IODKWindow window, bool closed)
		{
			_extension = extension;
			_window = window;
			this.closed = closed;
		}
	}
}
