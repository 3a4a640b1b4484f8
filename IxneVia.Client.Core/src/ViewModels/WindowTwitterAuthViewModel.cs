namespace IxneVia.Client.Core.ViewModels
{
    public class WindowTwitterAuthViewModel : WindowWebAppBaseViewModel
    {
        public WindowTwitterAuthViewModel() : base("WindowTwitterAuth", true)//isMutable=true so this wndow won't get a shadow.
        {
            CloseWindowSequence = eCloseWindowSequence.Close;
        }
    }
}
