// Stand-in for the Office primary interop assembly Microsoft.Office.Interop.Word.
// Office is a host program that is not rebuilt here. These are declarations only, so that the
// callers (the MsWord classes of ZalsaNo and XiaoaiAgent) compile; they hold just the types and members those
// callers use. The GUIDs were made up for this stand-in and are registered nowhere, so creating
// ApplicationClass throws a COMException, the same as on a machine without Office installed.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{
    /// <summary>
    /// Unlike the Office assembly, this interface carries no CoClass, so new Application() does not
    /// compile here and callers must create ApplicationClass.
    /// </summary>
    [ComImport]
    [Guid("07CF5FCA-8CB2-4CDF-9214-87856B005D59")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Application
    {
        Dialogs Dialogs { get; }

        Documents Documents { get; }

        string Name { get; }

        bool Visible { get; set; }

        WdWindowState WindowState { get; set; }

        void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    [ComImport]
    [Guid("5B42823D-3985-4B1A-8CF0-3348D8983D40")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass : Application
    {
        public virtual extern Dialogs Dialogs
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        public virtual extern Documents Documents
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        public virtual extern string Name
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

        public virtual extern WdWindowState WindowState
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    [ComImport]
    [Guid("843CB432-0931-448D-96EC-CE69C8883B6E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Documents : IEnumerable
    {
        int Count { get; }

        Document Add(ref object Template, ref object NewTemplate, ref object DocumentType, ref object Visible);

        /// <summary>
        /// Word marks every argument after FileName optional; here all sixteen must be passed by
        /// ref.
        /// </summary>
        Document Open(
            ref object FileName,
            ref object ConfirmConversions,
            ref object ReadOnly,
            ref object AddToRecentFiles,
            ref object PasswordDocument,
            ref object PasswordTemplate,
            ref object Revert,
            ref object WritePasswordDocument,
            ref object WritePasswordTemplate,
            ref object Format,
            ref object Encoding,
            ref object Visible,
            ref object OpenAndRepair,
            ref object DocumentDirection,
            ref object NoEncodingDialog,
            ref object XMLTransform);
    }

    [ComImport]
    [Guid("AC31716B-5042-4BDC-B57A-616E56437516")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Document
    {
        string FullName { get; }

        string Name { get; }

        Paragraphs Paragraphs { get; }

        void Activate();

        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);

        Range Range(ref object Start, ref object End);

        void Save();

        void SaveAs2(ref object FileName);
    }

    [ComImport]
    [Guid("99B218E5-54D1-479B-87C3-C046E4C5D6CF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Paragraphs
    {
        int Count { get; }

        [DispId(0)]
        Paragraph this[int Index] { get; }
    }

    [ComImport]
    [Guid("DB166C42-3DBF-41C7-B880-51A5A50F454E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Paragraph
    {
        Range Range { get; }
    }

    [ComImport]
    [Guid("EF20B6D6-9583-4670-9555-1AD344EB780D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Range
    {
        Range Duplicate { get; }

        int End { get; set; }

        Find Find { get; }

        WdColorIndex HighlightColorIndex { get; set; }

        int Start { get; set; }

        void Select();
    }

    [ComImport]
    [Guid("90557FF8-BC37-45CF-BCB6-E8D9F4F6B1BF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Find
    {
        bool Format { get; set; }

        bool Forward { get; set; }

        bool MatchCase { get; set; }

        bool MatchWholeWord { get; set; }

        bool MatchWildcards { get; set; }

        string Text { get; set; }

        WdFindWrap Wrap { get; set; }

        void ClearFormatting();

        bool Execute(
            [Optional] ref object FindText,
            [Optional] ref object MatchCase,
            [Optional] ref object MatchWholeWord,
            [Optional] ref object MatchWildcards,
            [Optional] ref object MatchSoundsLike,
            [Optional] ref object MatchAllWordForms,
            [Optional] ref object Forward,
            [Optional] ref object Wrap,
            [Optional] ref object Format,
            [Optional] ref object ReplaceWith,
            [Optional] ref object Replace,
            [Optional] ref object MatchKashida,
            [Optional] ref object MatchDiacritics,
            [Optional] ref object MatchAlefHamza,
            [Optional] ref object MatchControl);
    }

    [ComImport]
    [Guid("74863B74-7FA6-49FB-88F3-DF2ABE4C80B5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Dialogs
    {
        [DispId(0)]
        Dialog this[WdWordDialog Index] { get; }
    }

    // The callers only hold a Dialog as dynamic, so it declares no members.
    [ComImport]
    [Guid("2B556043-19C5-4E9B-A9C7-B941ABBA5897")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Dialog
    {
    }

    /// <summary>
    /// Members here number from 0, unlike Word (wdYellow is 7 and wdWindowStateMaximize 1 there);
    /// WdFindWrap and WdSaveOptions match Word.
    /// </summary>
    public enum WdColorIndex
    {
        wdYellow,
    }

    public enum WdFindWrap
    {
        wdFindStop,
    }

    public enum WdSaveOptions
    {
        wdDoNotSaveChanges = 0,
        wdSaveChanges = -1,
    }

    public enum WdWindowState
    {
        wdWindowStateMaximize,
    }

    public enum WdWordDialog
    {
        wdDialogEditFind,
        wdDialogFileSaveAs,
    }
}
