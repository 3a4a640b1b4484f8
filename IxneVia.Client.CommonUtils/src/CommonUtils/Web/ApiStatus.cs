namespace IxneVia.Client.CommonUtils.Web
{
    /// <summary>
    /// Outcome of a call: success, or failure with an error code of the call's own kind.
    /// </summary>
    public class ApiStatus<TError> where TError : struct
    {
        public bool Success { get; set; }

        public TError? ErrorCode { get; set; }
    }
}
