// Stand-in for the maker's NativeAutoMessageBox assembly: two routers import its namespace but call
// nothing from it, so the namespace is all there is.
namespace NativeAutoMessageBox
{
    internal static class NamespaceMarker
    {
    }
}
