/*
 * Freezable relay that copies whatever is bound to Source into Target each time Source changes,
 * letting one binding feed another. It works in that direction only: writing Target never touches
 * Source.
 */
using System.Windows;

namespace IxneVia.Client.Core.Data
{
    public class DataPipe : Freezable
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
            typeof(object), typeof(DataPipe), new FrameworkPropertyMetadata(null, OnSourceChanged));

        public static readonly DependencyProperty TargetProperty = DependencyProperty.Register("Target",
            typeof(object), typeof(DataPipe), new FrameworkPropertyMetadata(null));

        public object Source 
        { 
            get { return GetValue(SourceProperty); } 
            set { SetValue(SourceProperty, value); } 
        }

        /// <summary>
        /// Static callback registered in the Source metadata; it forwards to the virtual instance
        /// method so that a derived pipe can change how the value is relayed.
        /// </summary>
        private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DataPipe)d).OnSourceChanged(e);
        }

        protected virtual void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            this.Target = e.NewValue;
        }

        public object Target
        {
            get { return GetValue(TargetProperty); }
            set { SetValue(TargetProperty, value); }
        }

        /// <summary>
        /// Freezable needs this factory to clone or freeze a pipe.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new DataPipe();
        }
    }
}
