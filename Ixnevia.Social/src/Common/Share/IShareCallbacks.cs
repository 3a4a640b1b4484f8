/*
 * Callbacks a share caller receives for progress updates and the final result.
 */
using IxneVia.BL.Interfaces.ODKv2;

namespace Ixnevia.Social.Common.Share
{
    public interface IShareCallbacks
    {
        void OnProgress(IShareProgressCallback args);
        void OnResult(IShareResultCallback args);
    }
}
