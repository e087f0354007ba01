// Stand-in for the maker's LogHelperCSharp assembly: MsExcel imports its namespace but calls
// nothing from it (its LogHelper calls bind to RennoRen.LogHelper), so the namespace is all there is.
namespace LogHelperCSharp
{
    internal static class NamespaceMarker
    {
    }
}
