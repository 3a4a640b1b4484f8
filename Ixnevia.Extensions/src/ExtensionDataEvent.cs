/*
 * Carries an IExtensionData and its ExtensionDataEventType as event arguments; both are fixed by
 * the constructor and read-only afterwards.
 */
using System;

namespace Ixnevia.Extensions {
  public class ExtensionDataEvent : EventArgs {
    public ExtensionDataEvent(IExtensionData extensionData, ExtensionDataEventType type) {
      ExtensionData = extensionData;
      Type = type;
    }

    public IExtensionData ExtensionData { get; private set; }

    public ExtensionDataEventType Type { get; private set; }
  }
}
