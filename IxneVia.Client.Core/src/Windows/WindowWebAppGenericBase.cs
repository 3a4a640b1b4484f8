/*
 * A concrete WindowWebAppBase subclass with no members; its empty constructor only runs the base
 * constructor.
 */
using IxneVia.Client.Core.ViewModels;

namespace IxneVia.Client.Core.Windows
{

    public class WindowWebAppGenericBase : WindowWebAppBase
    {
        #region Ctor

        public WindowWebAppGenericBase()
        {
        }

        #endregion // Ctor
    }
}
