// Stand-in for the Office primary interop assembly Microsoft.Office.Interop.Excel.
// Office is a host program that is not rebuilt here. These are declarations only, so that the
// callers (ZalsaNo MsExcel, and the alias in ZalsaNo PdfOperate) compile; they hold just the types and
// members those callers use. The GUIDs were made up for this stand-in and are registered nowhere,
// so creating ApplicationClass throws a COMException, the same as on a machine without Office
// installed.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Unlike the Office assembly, this interface carries no CoClass, so new Application() does not
    /// compile here and callers must create ApplicationClass.
    /// </summary>
    [ComImport]
    [Guid("FFB621C7-96D7-41DF-B7D2-B4EFE6FF95E3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Dialogs Dialogs { get; }

        bool Visible { get; set; }

        XlWindowState WindowState { get; set; }

        Workbooks Workbooks { get; }

        void Quit();
    }

    [ComImport]
    [Guid("03B1C4CF-A70E-4A3B-AAC4-FC81FD5307A5")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass : Application
    {
        public virtual extern Dialogs Dialogs
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        public virtual extern bool Visible
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        public virtual extern XlWindowState WindowState
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        public virtual extern Workbooks Workbooks
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Quit();
    }

    [ComImport]
    [Guid("52925F8B-E9B1-4D02-ABC0-9FED0154B34E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbooks : IEnumerable
    {
        int Count { get; }

        Workbook Add([Optional] object Template);

        /// <summary>
        /// In Office every argument after Filename is optional; here each one must be passed, for
        /// example as Type.Missing.
        /// </summary>
        Workbook Open(
            string Filename,
            object UpdateLinks,
            object ReadOnly,
            object Format,
            object Password,
            object WriteResPassword,
            object IgnoreReadOnlyRecommended,
            object Origin,
            object Delimiter,
            object Editable,
            object Notify,
            object Converter,
            object AddToMru,
            object Local,
            object CorruptLoad);
    }

    [ComImport]
    [Guid("D08055B0-E0AC-4ACA-B6FC-D84677280560")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Workbook
    {
        string FullName { get; }

        Windows Windows { get; }

        Sheets Worksheets { get; }

        void Activate();

        void Close(object SaveChanges, object Filename, object RouteWorkbook);

        void Save();

        void SaveAs(
            object Filename,
            object FileFormat,
            object Password,
            object WriteResPassword,
            object ReadOnlyRecommended,
            object CreateBackup,
            XlSaveAsAccessMode AccessMode,
            object ConflictResolution,
            object AddToMru,
            object TextCodepage,
            object TextVisualLayout,
            object Local);
    }

    [ComImport]
    [Guid("0D8CAEBF-0422-4713-833E-AED803E596D8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Windows
    {
        int Count { get; }

        [DispId(0)]
        Window this[object Index] { get; }
    }

    [ComImport]
    [Guid("51E69C52-F4E0-40A0-8D03-A49B6444C9F2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Window
    {
        int Hwnd { get; }
    }

    [ComImport]
    [Guid("645DCE8D-1CC1-4783-9817-64C82F555C6F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Sheets : IEnumerable
    {
        int Count { get; }

        [DispId(0)]
        object this[object Index] { get; }
    }

    [ComImport]
    [Guid("35E50807-3CA7-4A11-81D3-6A774D034407")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Worksheet
    {
        Range UsedRange { get; }

        void Activate();
    }

    [ComImport]
    [Guid("80735273-3DA5-4D08-8360-B7F5212405F7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        Interior Interior { get; }

        Range Find(
            object What,
            object After,
            object LookIn,
            object LookAt,
            object SearchOrder,
            XlSearchDirection SearchDirection,
            object MatchCase,
            object MatchByte,
            object SearchFormat);

        Range FindNext(object After);

        string get_Address(
            object RowAbsolute,
            object ColumnAbsolute,
            XlReferenceStyle ReferenceStyle,
            object External,
            object RelativeTo);

        void Select();
    }

    [ComImport]
    [Guid("408874C1-126A-4B0F-8758-1AA7B16F6060")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Interior
    {
        object Color { get; set; }
    }

    [ComImport]
    [Guid("E9803F70-5F34-4B2E-AA6C-48D0659DCF0B")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Dialogs
    {
        [DispId(0)]
        Dialog this[XlBuiltInDialog Index] { get; }
    }

    [ComImport]
    [Guid("C8EC5BEA-F750-4D83-9B63-7F8F5D54B05D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Dialog
    {
        bool Show(
            object Arg1, object Arg2, object Arg3, object Arg4, object Arg5,
            object Arg6, object Arg7, object Arg8, object Arg9, object Arg10,
            object Arg11, object Arg12, object Arg13, object Arg14, object Arg15,
            object Arg16, object Arg17, object Arg18, object Arg19, object Arg20,
            object Arg21, object Arg22, object Arg23, object Arg24, object Arg25,
            object Arg26, object Arg27, object Arg28, object Arg29, object Arg30);
    }

    /// <summary>
    /// Members here number from 0, which differs from Office's own values (xlMaximized is -4137
    /// there).
    /// </summary>
    public enum XlBuiltInDialog
    {
        xlDialogFormulaFind,
        xlDialogSaveAs,
    }

    public enum XlFileFormat
    {
        xlOpenXMLWorkbook,
    }

    public enum XlFindLookIn
    {
        xlValues,
    }

    public enum XlLookAt
    {
        xlPart,
    }

    public enum XlReferenceStyle
    {
        xlA1,
    }

    public enum XlSaveAsAccessMode
    {
        xlNoChange,
    }

    public enum XlSearchDirection
    {
        xlNext,
    }

    public enum XlSearchOrder
    {
        xlByRows,
    }

    public enum XlWindowState
    {
        xlMaximized,
    }
}
