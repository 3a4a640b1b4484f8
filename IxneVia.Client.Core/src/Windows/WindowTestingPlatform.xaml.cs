using System.Windows;
using IxneVia.BL.Interfaces.DataStructures;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The testing platform window, opened once at start when the command line enables the testing
    /// platform (CommandLineParser): a list of named parameters that Apply hands to the listeners
    /// of ParametersApplied.
    /// </summary>
    public partial class WindowTestingPlatform : WindowBase
    {
        public WindowTestingPlatform()
        {
            InitializeComponent();
            ParametersGrid.ItemsSource = Parameters;
        }

        public BOCDictionary<TestinPlatformParameter> Parameters { get; } = new BOCDictionary<TestinPlatformParameter>();

        public event TestingPlatformDelegate ParametersApplied;

        private void ButtonApply_Click(object sender, RoutedEventArgs e)
        {
            ParametersApplied?.Invoke(Parameters);
        }
    }
}
