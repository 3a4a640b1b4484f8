// Stand-in for the Windows Runtime type Windows.Foundation.TypedEventHandler (no WinRT host here).
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
