/*
 * Declares an empty internal class that has no fields, properties or methods.
 */
using IxneVia.BL.Interfaces.Enums;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    class IScreenShot
    {
    }
}
