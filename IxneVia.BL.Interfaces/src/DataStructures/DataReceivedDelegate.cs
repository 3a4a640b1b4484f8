/*
 * Declares a parameterless callback type that returns nothing.
 */
namespace IxneVia.BL.Interfaces.DataStructures
{
    public delegate void DataReceivedDelegate();
}
