namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// Called when page script invokes a custom method set on a wrapped object: the dotted name of
    /// the object, the method name and the script's arguments.
    /// </summary>
    public delegate void JSCallbackDelegate(string i_ObjectName, string i_MethodName, object[] i_Args);

    /// <summary>
    /// A single value handed to page script.
    /// </summary>
    public interface IJSValue
    {
        string AsString();
        int AsInt();
        bool AsBool();
    }

    /// <summary>
    /// A script object in a browser page, with its properties, custom methods and child objects.
    /// </summary>
    public interface IJSObjectWrapper
    {
        string Name { get; }
        void SetProperty(string i_PropertyName, IJSValue i_JSValue);
        void SetCustomMethod(string i_MethodName, JSCallbackDelegate i_Callback);
        void InvokeCustomMethod(string i_MethodName, object[] i_Args);
        IJSObjectWrapper GetOrCreateObject(string i_ObjectName);
        IJSObjectWrapper GetObject(string i_ObjectName);
        void RecreateObjectOnBrowser();
    }
}
