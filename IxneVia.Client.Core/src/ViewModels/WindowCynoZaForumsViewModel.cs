namespace IxneVia.Client.Core.ViewModels
{
    public class WindowCynoZaForumsViewModel : WindowWebAppBaseViewModel
    {
        public WindowCynoZaForumsViewModel() : base("WindowCynoZaForums", true)//isMutable=true so this wndow won't get a shadow.
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
    }
}
