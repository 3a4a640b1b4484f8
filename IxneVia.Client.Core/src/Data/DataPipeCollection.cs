/*
 * Typed Freezable collection of DataPipe items, used as the value of the DataPipes attached
 * property.
 */
using System.Windows;

namespace IxneVia.Client.Core.Data
{
    public class DataPipeCollection : FreezableCollection<DataPipe>
    {
    }
}
