// Stand-in for the Office primary interop assembly Microsoft.Office.Interop.PowerPoint.
// Office is a host program that is not rebuilt here. These are declarations only, so that the
// callers (the MsPowerPoint classes of ZalsaNo and XiaoaiAgent) compile; they hold just the types and members
// those callers use. The GUIDs were made up for this stand-in and are registered nowhere, so
// creating the application (new Application() or new ApplicationClass()) throws a COMException,
// the same as on a machine without Office installed.
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    [ComImport]
    [Guid("4E7066F4-E53D-4DCE-A3A5-FD3CA03C08B4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        DocumentWindow ActiveWindow { get; }

        string Name { get; }

        Presentations Presentations { get; }

        PpWindowState WindowState { get; set; }

        void Quit();
    }

    [ComImport]
    [Guid("85545A99-D8FC-4674-8C30-87FCD80FD93E")]
    [ClassInterface(ClassInterfaceType.None)]
    public class ApplicationClass : Application
    {
        public virtual extern DocumentWindow ActiveWindow
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        public virtual extern string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        public virtual extern Presentations Presentations
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
        }

        public virtual extern PpWindowState WindowState
        {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            set;
        }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Quit();
    }

    [ComImport]
    [Guid("5EDDEC26-A06B-40FD-88EA-4C9975298367")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Presentations : IEnumerable
    {
        int Count { get; }

        Presentation Add(MsoTriState WithWindow);

        /// <summary>
        /// Office gives ReadOnly, Untitled and WithWindow default values; here all four arguments
        /// must be passed.
        /// </summary>
        Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow);
    }

    [ComImport]
    [Guid("D7510877-46F0-4F82-B72C-D268E812A5CF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Presentation
    {
        string FullName { get; }

        Slides Slides { get; }

        DocumentWindows Windows { get; }

        void Close();

        void Save();

        void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts);
    }

    [ComImport]
    [Guid("D78105DB-197F-4949-A3F7-D2F8E97FCA1C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Slides
    {
        int Count { get; }

        [DispId(0)]
        Slide this[int Index] { get; }

        Slide Add(int Index, PpSlideLayout Layout);
    }

    [ComImport]
    [Guid("40E76B97-7E78-49B2-AE85-B049F3158E84")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Slide
    {
        Shapes Shapes { get; }

        int SlideIndex { get; }

        void Select();
    }

    [ComImport]
    [Guid("5D729EA8-C0AE-4D91-8E1C-2CB8BD612ED1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shapes : IEnumerable
    {
    }

    [ComImport]
    [Guid("D616D589-8A5B-4D5D-85DE-12410611E8B4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Shape
    {
        MsoTriState HasTextFrame { get; }

        TextFrame TextFrame { get; }
    }

    [ComImport]
    [Guid("E210CDD9-73A5-4FB1-BACF-1814A799DA4F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TextFrame
    {
        MsoTriState HasText { get; }

        TextRange TextRange { get; }
    }

    [ComImport]
    [Guid("D8E4DA4F-9CB0-45DA-86CD-997284DDB218")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface TextRange
    {
        Font Font { get; }

        string Text { get; }

        TextRange Characters(int Start, int Length);

        void Select();
    }

    [ComImport]
    [Guid("71544A0C-B356-4551-ABAF-D301318D6CC0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Font
    {
        ColorFormat Color { get; }
    }

    [ComImport]
    [Guid("757AB852-FF93-4D9E-8740-F1910008474F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ColorFormat
    {
        int RGB { get; set; }
    }

    [ComImport]
    [Guid("98DE1547-AB47-462A-A1AF-8BED459A1966")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DocumentWindows
    {
        int Count { get; }

        [DispId(0)]
        DocumentWindow this[int Index] { get; }
    }

    [ComImport]
    [Guid("52C90BBF-AF45-46CD-8EEF-FD555165E3B8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DocumentWindow
    {
        int HWND { get; }

        View View { get; }

        PpViewType ViewType { get; set; }

        void Activate();
    }

    [ComImport]
    [Guid("886E6DBC-D2D5-4546-82E0-1ADA94F89B04")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View
    {
        void GotoSlide(int Index);
    }

    /// <summary>
    /// Members here number from 0, unlike Office (ppLayoutBlank is 12 and ppViewNormal 9 there).
    /// </summary>
    public enum PpSaveAsFileType
    {
        ppSaveAsOpenXMLPresentation,
    }

    public enum PpSlideLayout
    {
        ppLayoutBlank,
    }

    public enum PpViewType
    {
        ppViewNormal,
    }

    public enum PpWindowState
    {
        ppWindowMaximized,
    }
}
