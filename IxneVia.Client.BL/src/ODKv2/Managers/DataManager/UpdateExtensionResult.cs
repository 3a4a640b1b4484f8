/*
 * Holds the immutable result of an extension update request.
 */
namespace IxneVia.Client.BL.ODKv2.Managers.DataManager
{
    public class UpdateExtensionResult
    {
        public bool Updating { get; private set; }
        public ErrorCode ErrorCode { get; private set; }
        public string Info { get; private set; }

        /// <summary>
        /// Only the updating flag is required. Without other arguments, the error code defaults to
        /// ErrorCode.None and the info text to null.
        /// </summary>
        public UpdateExtensionResult(bool updating, ErrorCode errorCode = ErrorCode.None, string info = null)
        {
            Updating = updating;
            ErrorCode = errorCode;
            Info = info;
        }
    }
}
