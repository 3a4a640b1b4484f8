/*
 * Closed-app event data that adds a termination reason, set once in the constructor, to the
 * extension reference.
 */
namespace Ixnevia.Extensions
{
    public class ExtensionWebAppClosedEventArgs : ExtensionEventArgs
    {
        public ExtensionWebAppClosedEventArgs(IExtension extension, ExtensionTerminationReason reason) : 
            base(extension)
        {
            Reason = reason;
        }

        public ExtensionTerminationReason Reason
        {
            get;
            private set;
        }
    }
}
