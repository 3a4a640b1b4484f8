using Newtonsoft.Json.Linq;

namespace IxneVia.Client.BL.OverlayAdapters
{
    /// <summary>
    /// Handles the engine's events of one class (the "class" field of each event); the overlay
    /// service hands each event to the handlers registered for its class.
    /// </summary>
    public abstract class OverlayServiceEventHandler
    {
        public abstract string ClassName { get; }

        public abstract void HandleEvent(string eventName, JObject eventObject);
    }

    /// <summary>
    /// The JSON form of the commands sent to the engine and of the events it sends back:
    /// {"class": ..., "method": ..., "arguments": {...}} for commands, with "event" in place of
    /// "method" for events.
    /// </summary>
    public static class JsonCommandHelper
    {
        public const string kFieldClass = "class";
        public const string kFieldMethod = "method";
        public const string kFieldEvent = "event";
        public const string kFieldArguments = "arguments";
        public const string kFieldStatus = "status";

        public static JObject CreateCommand(string className, string methodName, JObject arguments = null)
        {
            var command = new JObject
            {
                [kFieldClass] = className,
                [kFieldMethod] = methodName,
            };
            if (arguments != null)
            {
                command[kFieldArguments] = arguments;
            }
            return command;
        }
    }
}
