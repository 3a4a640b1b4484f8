/*
 * Holds only the settable UID that IExtensionData inherits.
 */
using Newtonsoft.Json;

namespace Ixnevia.Extensions
{
    public interface IInternalExtensionData
    {
        string UID { get; set; }
    }
}
