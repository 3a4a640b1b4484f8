/*
 * WPF data source provider that hands the singleton ApplicationModel to bindings, answering each
 * query synchronously inside BeginQuery.
 */
using System;
using System.Diagnostics;
using System.Windows.Data;
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Data
{
    /// <summary>
    /// DataProvider for the application.
    /// </summary>
    public sealed class ApplicationDataProvider : DataSourceProvider
    {
        protected override void BeginQuery()
        {
            try
            {
                OnQueryFinished(ApplicationDataManager.Instance.ApplicationModel);
            }
            catch (Exception ex)
            {
                // With a debugger attached, the exception is swallowed and OnQueryFinished is
                // never called; otherwise the unexpected-error window is shown, labelled as a
                // start-up failure.
                if (!Debugger.IsAttached)
                {
                    var message = ex.Message;
                    if (ex.InnerException != null)
                    {
                        message = ex.InnerException.Message;
                    }
                    WindowsManager.Instance.MessageAndErrorWindowsManagerObj.ShowUnexpectedError(null, ex, "Start Up");
                }
            }
        }
    }
}
