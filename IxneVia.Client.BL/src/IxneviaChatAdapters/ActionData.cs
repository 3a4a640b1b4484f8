namespace IxneVia.Client.BL.IxneviaChatAdapters
{
    /// <summary>
    /// One action of the user's personal info: the action type's name and its data, which the
    /// actions manager turns into an action to run at login.
    /// </summary>
    public class ActionData
    {
        public string Type { get; set; }
        public object Data { get; set; }
    }
}
