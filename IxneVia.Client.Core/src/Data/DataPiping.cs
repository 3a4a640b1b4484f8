/*
 * Declares the DataPipes attached property, so any element can carry a collection of DataPipe
 * relays.
 */
using System.Windows;

namespace IxneVia.Client.Core.Data
{
    public class DataPiping
    {
        /// <summary>
        /// The default value is null, so a collection must be created and set explicitly before any
        /// pipes can be added.
        /// </summary>
        public static readonly DependencyProperty DataPipesProperty = DependencyProperty.RegisterAttached("DataPipes",
            typeof(DataPipeCollection), typeof(DataPiping), new UIPropertyMetadata(null));

        public static void SetDataPipes(DependencyObject o, DataPipeCollection value)
        {
            o.SetValue(DataPipesProperty, value);
        }

        public static DataPipeCollection GetDataPipes(DependencyObject o)
        {
            return (DataPipeCollection)o.GetValue(DataPipesProperty);
        }
    }
}
