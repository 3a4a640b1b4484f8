namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// The Facebook feed window; all it shows and does is its WindowFacebookViewModel's.
    /// </summary>
    public partial class WindowFacebook : WindowBase
    {
        public WindowFacebook()
        {
            InitializeComponent();
        }
    }
}
