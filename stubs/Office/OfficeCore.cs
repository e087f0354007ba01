// Stand-in for the Office primary interop assembly Microsoft.Office.Core.
// Office is a host program that is not rebuilt here. These are declarations only, so that the
// callers (the MsPowerPoint classes of ZalsaNo and XiaoaiAgent) compile; they hold just the types and members
// those callers use. Creating an Office application through the other stand-ins fails with a
// COMException, the same as on a machine without Office installed.
namespace Microsoft.Office.Core
{
    /// <summary>
    /// msoTrue is 1 here, but -1 in Office.
    /// </summary>
    public enum MsoTriState
    {
        msoFalse,
        msoTrue,
    }
}
