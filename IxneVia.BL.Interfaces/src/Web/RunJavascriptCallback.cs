namespace IxneVia.BL.Interfaces.Web
{
    /// <summary>
    /// A page script's call to the program: the name of the script object, the function and its
    /// arguments.
    /// </summary>
    public delegate void RunJavascriptCallback(string i_ObjectName, string i_FunctionName, object[] i_Args);
}
