/*
 * Lists process states; Unknown is 0 and so is the default value.
 */
namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public enum ePurplizerProcessState { Unknown, Loading, Running, NotRunning, NotFound }
}
