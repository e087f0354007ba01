// Stand-in for the native (C++) half of the AISearchCLR wrapper: the native types and
// functions that the glue in AISearchCLR module.cs names. The native engine is not part
// of this repository; these declarations only let the glue compile. Pointer-only types are
// empty structs, and the functions do nothing (nothing in the programs calls Module1).
using System.Collections.Generic;

internal struct _Mtx_internal_imp_t { } internal struct gcroot { } internal struct tagVARIANT { }
namespace AISearchCLR { internal struct AccountUI { } internal struct MigrationCallbackBridge { } internal struct SearchUI { } }
namespace AISearchCLR { internal static class NativeHandles { internal struct PrepareCallback { } internal struct ProgressCallback { } internal struct QueryCallback { } internal struct ResultCallback { } } }
namespace ATL { internal struct AtlNativeCounterA { } internal struct AtlNativeCounterB { } internal struct AtlNativeCounterC { } internal struct AtlNativeCounterD { } internal struct AtlNativeCounterE { } internal struct AtlNativeCounterF { } internal struct AtlNativeCounterG { } internal struct AtlNativeCounterH { } internal struct AtlNativeCounterI { } internal struct AtlNativeCounterJ { } internal struct AtlNativeCounterK { } internal struct AtlNativeCounterL { } internal struct AtlNativeCounterM { } internal struct AtlNativeCounterN { } internal struct AtlNativeCounterO { } internal struct AtlNativeCounterP { } internal struct AtlNativeCounterQ { } internal struct AtlNativeCounterR { } internal struct AtlNativeCounterS { } internal struct AtlNativeCounterT { } internal struct AtlNativeCounterU { } internal struct AtlNativeCounterV { } internal struct AtlNativeCounterW { } internal struct CAtlException { } internal struct CComBSTR { } internal struct CComVariant { } }
namespace f { internal struct __clr_placement_new_t { } }
namespace NativeSearch { internal struct DeviceInfo { } internal struct DocHighlight { } internal struct MediaHighlight { } internal struct MigrationCancelParam { } internal struct MigrationPrepareItem { } internal struct MigrationPrepareRes { } internal struct MigrationProgressRes { } internal struct MigrationQueryParam { } internal struct MigrationQueryRes { } internal struct MigrationResultRes { } internal struct MigrationStartParam { } internal struct SearchFileCluster { } internal struct SearchFileInfo { } internal enum SearchServiceStatus { } internal struct ZipHighlight { } }
namespace msclr.interop.details { internal struct char_buffer { } }
namespace o { internal struct __clr_placement_new_t { } }
namespace std { internal struct _Container_base0 { } internal struct _Mutex_base { } internal struct abp { } internal struct abq { } internal struct abr { } internal struct abs { } internal struct abt { } internal struct abu { } internal struct abv { } internal struct abw { } internal struct aby { } internal struct abz { } internal struct aca { } internal struct acb { } internal struct acc { } internal struct acd { } internal struct act { } internal struct ZipHighlightIterator { } internal struct DocHighlightIterator { } internal struct MediaHighlightIterator { } internal struct SearchFileInfoIterator { } internal struct SearchFileClusterIterator { } internal struct acz { } internal struct ada { } internal struct adb { } internal struct adc { } internal struct ade { } internal struct adf { } internal struct adg { } internal struct ct { } internal struct cu { } internal struct cy { } internal struct db { } internal struct dj { } internal struct ds { } internal struct dw { } internal struct dx { } internal struct ed { } internal struct mutex { } internal struct nl { } internal struct nq { } internal struct StdBlockA { } internal struct StdBlockB { } internal struct StdBlockC { } internal struct StdBlockD { } internal struct StdBlockH { } internal struct StdBlockI { } internal struct uf { } internal struct uh { } internal struct uj { } internal struct uk { } internal struct ul { } internal struct um { } internal struct un { } internal struct uu { } internal struct uv { } internal struct uw { } internal struct ux { } internal struct va { } internal struct vd { } internal struct vq { } }
namespace u { internal struct __clr_placement_new_t { } }
namespace z { internal struct __clr_placement_new_t { } }
internal unsafe partial class Module1 {
  /// <summary>
  /// Does nothing in this stub, whereas the C runtime's _Mtx_unlock releases the mutex.
  /// </summary>
  static void _Mtx_unlock(_Mtx_internal_imp_t* m) {}
  static void* @new(ulong n) => null;  static void* AllocateLargeBlock(ulong n) => null;
  static void delete(void* p, ulong n) {}  static void ThrowLengthError() {}
  static void WriteWideChars(std.ct* s, char* c) {}  static char* GetWideChars(std.ds* s) => null;
  static void WriteAnsiChars(std.cu* s, sbyte* c) {} static void ffk(std.cu* s) {} static void fpn(std.nl* s) {}
  static void gwc(std.StdBlockH* p) {} static void gwd(std.StdBlockI* p) {}
  static void ConstructMutexBase(std._Mutex_base* m, int flags) {} static void LockMutexBase(std._Mutex_base* m) {}
  static void BridgeMigrationPrepareResult(AISearchCLR.MigrationCallbackBridge* b, NativeSearch.MigrationPrepareRes* r) {}
  static void BridgeMigrationProgress(AISearchCLR.MigrationCallbackBridge* b, NativeSearch.MigrationProgressRes* r) {}
  static void BridgeMigrationResult(AISearchCLR.MigrationCallbackBridge* b, NativeSearch.MigrationResultRes* r) {}
  static void BridgeMigrationQueryResult(AISearchCLR.MigrationCallbackBridge* b, NativeSearch.MigrationQueryRes* r) {}
  static void heh(std.abt* p) {} static void hek(std.abu* p) {} static void hen(std.abv* p) {} static void heq(std.abw* p) {}
  static void hfr(std.nl* p, uint* v) {} static void hlc(std.ade* p) {} static void hlf(std.adg* p) {}
  static void DeleteArray(sbyte* p) {} static void* NewArray(ulong n) => null;
  /// <summary>
  /// In this stub SysAllocStringByteLen returns null and SysStringByteLen returns 0, while the OLE
  /// Automation functions allocate a BSTR of n bytes copied from s and report a BSTR's length in
  /// bytes.
  /// </summary>
  static char* SysAllocStringByteLen(char* s, uint n) => null; static uint SysStringByteLen(char* s) => 0;
  /// <summary>
  /// Returns 0 here without copying anything, whereas OLE Automation's VariantCopy clears the
  /// destination, copies the source into it and returns an HRESULT.
  /// </summary>
  static int VariantCopy(tagVARIANT* d, tagVARIANT* s) => 0;
}
