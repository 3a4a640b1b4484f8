using IxneVia.Client.BL.OverlayAdapters;

namespace IxneVia.Client.BL
{
    public partial class LoginSession
    {
        /// <summary>The in-game overlay, capture and streaming service.</summary>
        public OverlayService OverlayService { get; private set; }

        partial void createOverlayService()
        {
            OverlayService = new OverlayService
            {
                OverlayShouldNotConnect = CommandLineArgumentOverlayDisabled,
            };
            OverlayService.Connect();
        }
    }
}
