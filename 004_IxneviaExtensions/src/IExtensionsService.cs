namespace Ixnevia.Extensions
{
    public interface IExtensionsService
    {
        #region Methods
        bool LaunchApp(string uid, object parameters = null, bool silent = true);
        void CloseExtension(string uid);

        IExtension GetExtension(string uid);
        #endregion
    }
}
