internal partial class Module1 {
    internal static unsafe std.uf* PassThroughUf(std.uf* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Writes node into the first pointer-sized slot of self and returns self so calls can be
    /// chained; the list argument is accepted but not stored, so self ends up holding only the node
    /// pointer.
    /// </summary>
    internal static unsafe std.uj* StoreNodeIntoUj(std.uj* self, std.uk* node, std.ul* list) {
        *(std.uk**)self = node;
        return self;
    }
    /// <summary>
    /// Same store as StoreNodeIntoUj, applied to a std.um record: only the node pointer lands in
    /// self's first slot, and list is left unrecorded.
    /// </summary>
    internal static unsafe std.um* StoreNodeIntoUm(std.um* self, std.uk* node, std.ul* list) {
        *(std.uk**)self = node;
        return self;
    }
    /// <summary>
    /// Stores _Pnode in self's first pointer slot and returns self; _Plist plays no part in the
    /// result.
    /// </summary>
    internal static unsafe std.un* StoreNodeIntoUn(std.un* self, std.uk* _Pnode, std.ul* _Plist) {
        *(std.uk**)self = _Pnode;
        return self;
    }
    /// <summary>
    /// Reinterprets self as a list pointer without touching memory, so the returned address is
    /// always equal to the one passed in.
    /// </summary>
    internal static unsafe std.ul* CastToListPointer(std.uh* self) {
        return (std.ul*)self;
    }
    internal static unsafe std.ul* PassThroughListPointer(std.ul* _Val) {
        return _Val;
    }
    internal static unsafe std.uu* CastToUuPointer(std.uh* self) {
        return (std.uu*)self;
    }
    /// <summary>
    /// Delegates to gwc after viewing self as a std.StdBlockH; the record must already be a valid
    /// block of that layout, since no check is made here.
    /// </summary>
    internal static unsafe void ClearUvRecord(std.uv* self) {
        gwc((std.StdBlockH*)self);
    }
    /// <summary>
    /// Delegates to gwd after viewing self as a std.StdBlockI, with the same layout precondition as
    /// ClearUvRecord.
    /// </summary>
    internal static unsafe void ClearUwRecord(std.uw* self) {
        gwd((std.StdBlockI*)self);
    }
    internal static unsafe std.uu* CastToUuFromUx(std.ux* self) {
        return (std.uu*)self;
    }
    /// <summary>
    /// Returns the fixed element limit that AllocateUkBuffer and ComputeByteSize72 also enforce;
    /// with 72 bytes per element, 256204778801521550 × 72 = 18446744073709551600 still fits in a
    /// ulong, while one more element would pass ulong.MaxValue.
    /// </summary>
    internal static unsafe ulong GetMaxElementCountUh(std.uh* self) {
        return 256204778801521550uL/* max */;
    }
    /// <summary>
    /// Returns a fixed element limit for std.db that does not depend on self; callers compare
    /// requested counts against it before sizing storage.
    /// </summary>
    internal static unsafe ulong GetMaxElementCountDb(std.db* self) {
        return 192153584101141162uL/* max */;
    }
    internal static unsafe std.uu* CastToUuFromUh(std.uh* self) {
        return (std.uu*)self;
    }
    /// <summary>
    /// Same limit as GetMaxElementCountUh, so code reaching the limit through a std.uu view and a
    /// std.uh view sees one value.
    /// </summary>
    internal static unsafe ulong GetMaxElementCountUu(std.uu* list) {
        return 256204778801521550uL/* max */;
    }
    internal static unsafe std.dw* CastToDwFromDb(std.db* self) {
        return (std.dw*)self;
    }
    /// <summary>
    /// Same fixed limit as GetMaxElementCountDb, reached through the std.dw view produced by
    /// CastToDwFromDb.
    /// </summary>
    internal static unsafe ulong GetMaxElementCountDw(std.dw* list) {
        return 192153584101141162uL/* max */;
    }
    internal static unsafe std.uu* CastToUuFromUxAlt(std.ux* self) {
        return (std.uu*)self;
    }
    internal static unsafe std.dw* CastToDwFromEd(std.ed* self) {
        return (std.dw*)self;
    }
    internal static unsafe std.cy* PassThroughCy(std.cy* _Arg) {
        return _Arg;
    }
    internal static unsafe bool* PassThroughBoolPointer(bool* _Arg) {
        return _Arg;
    }
    internal static unsafe std.ct* CastToCtFromVa(std.va* _Val) {
        return (std.ct*)_Val;
    }
    internal static unsafe std.uj* PassThroughUj(std.uj* _Arg) {
        return _Arg;
    }
    internal static unsafe void NoOpUkPointerRelease(std.uk** _Obj) {
    }
    internal static unsafe std.va* PassThroughVa(std.va* _Val) {
        return _Val;
    }
    /// <summary>
    /// Swaps in a new node pointer and hands back the previous one, so the caller becomes
    /// responsible for whatever the old pointer referred to; _New_val is read once and cast to
    /// std.uk*.
    /// </summary>
    internal static unsafe std.uk* ExchangeUkPointer(std.uk** _Val, void** _New_val) {
        std.uk* _Result;
        _Result = *_Val;
        *_Val = (std.uk*)*_New_val;
        return _Result;
    }
    /// <summary>
    /// Same exchange as ExchangeUkPointer for std.dj pointers: returns the old value after
    /// overwriting *_Val with *_New_val.
    /// </summary>
    internal static unsafe std.dj* ExchangeDjPointer(std.dj** _Val, void** _New_val) {
        std.dj* _Result;
        _Result = *_Val;
        *_Val = (std.dj*)*_New_val;
        return _Result;
    }
    internal static unsafe std.ul* CastToUlFromUh(std.uh* self) {
        return (std.ul*)self;
    }
    internal static unsafe std.dx* CastToDxFromUh(std.uh* self) {
        return (std.dx*)self;
    }
    internal static unsafe std.dx* CastToDxFromVd(std.vd* self) {
        return (std.dx*)self;
    }
    /// <summary>
    /// Allocates raw storage for _Count 72-byte elements and returns it uninitialised; it throws
    /// before any allocation when the count exceeds the limit from GetMaxElementCountUu.
    /// </summary>
    internal static unsafe std.uk* AllocateUkBuffer(std.uu* self, ulong _Count) {
        ulong _Bytes;
        // This guard is what keeps the multiplication below from wrapping: any count above the
        // limit would give a product larger than ulong.MaxValue.
        if (_Count > 256204778801521550uL/* max */) {
            ThrowLengthError();
        }
        _Bytes = _Count * 72uL;
        // Zero bytes yields null with no allocation; 4096 bytes or more go to AllocateLargeBlock,
        // smaller sizes to @new. For example, 56 elements need 4032 bytes and use @new, while 57
        // elements need 4104 bytes and take the large-block path.
        return (std.uk*)(_Bytes == 0uL ? null : _Bytes >= 4096uL ? AllocateLargeBlock(_Bytes) : @new(_Bytes));
    }
    /// <summary>
    /// Copies the pointer value only; both slots then refer to the same std.dj, so ownership must
    /// be settled by the caller.
    /// </summary>
    internal static unsafe void CopyDjPointer(std.dj** _Obj, std.dj** source) {
        *_Obj = *source;
    }
    internal static unsafe std.dj** PassThroughDjPointer(std.dj** _Arg) {
        return _Arg;
    }
    internal static unsafe bool* PassThroughBoolRef(bool* _Arg) {
        return _Arg;
    }
    internal static unsafe std.dj** PassThroughDjPointerAlt(std.dj** _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Copies the node pointer value; no node is duplicated, and both slots alias the same std.uk
    /// afterwards.
    /// </summary>
    internal static unsafe void CopyUkPointer(std.uk** _Obj, std.uk** source) {
        *_Obj = *source;
    }
    internal static unsafe std.uk** PassThroughUkPointer(std.uk** _Arg) {
        return _Arg;
    }
    internal static unsafe std.uk** PassThroughUkPointerAlt(std.uk** _Arg) {
        return _Arg;
    }
    internal static unsafe std.ul* PassThroughUlPointer(std.ul* _Val) {
        return _Val;
    }
    /// <summary>
    /// Computes the byte size for _Count 72-byte elements using the same overflow guard as
    /// AllocateUkBuffer; for example, 3 elements give 216 bytes, and a count past the limit throws
    /// instead of wrapping.
    /// </summary>
    internal static ulong ComputeByteSize72(ulong _Count) {
        if (_Count > 256204778801521550uL/* max */) {
            ThrowLengthError();
        }
        return _Count * 72uL;
    }
    internal static unsafe std.uk** PassThroughUkRef(std.uk** _Val) {
        return _Val;
    }
    internal static unsafe char** PassThroughCharRef(char** _Arg) {
        return _Arg;
    }
    internal static unsafe uint* PassThroughUintPointer(uint* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Fans a login success out to every AccountUICLRWrapper registered with the
    /// AccountBusinessCLRWrapper singleton; the recipients come from that list, not from self.
    /// </summary>
    internal static unsafe void NotifyAccountLoginSuccess(AISearchCLR.AccountUI* self) {
        System.Collections.Generic.List<AISearchCLR.AccountUICLRWrapper> wrappers = AISearchCLR.AccountBusinessCLRWrapper.GetInstance().GetAccountUICLRWrapperPtr();
        // Count is re-read on each pass, so the loop reflects the list as it stands while handlers
        // run; an empty list means no handler is called.
        for (int i = 0; i < wrappers.Count; ++i) {
            wrappers[i].OnLoginSuccess();
        }
    }
    /// <summary>
    /// Mirror of NotifyAccountLoginSuccess for failures: each wrapper in the singleton's list gets
    /// OnLoginFailed in list order.
    /// </summary>
    internal static unsafe void NotifyAccountLoginFailed(AISearchCLR.AccountUI* self) {
        System.Collections.Generic.List<AISearchCLR.AccountUICLRWrapper> wrappers = AISearchCLR.AccountBusinessCLRWrapper.GetInstance().GetAccountUICLRWrapperPtr();
        for (int i = 0; i < wrappers.Count; ++i) {
            wrappers[i].OnLoginFailed();
        }
    }
    /// <summary>
    /// Hands the buffer's pointer to the caller and clears the slot, so later cleanup through
    /// FreeCharBuffer passes null to DeleteArray and the caller now owns the returned array.
    /// </summary>
    internal static unsafe sbyte* DetachCharBuffer(msclr.interop.details.char_buffer* self) {
        sbyte* data = *(sbyte**)self;
        *(sbyte**)self = null;
        return data;
    }
    /// <summary>
    /// Reads the stored pointer without clearing it, so the buffer keeps ownership; the result is
    /// only valid until FreeCharBuffer runs.
    /// </summary>
    internal static unsafe sbyte* ReadCharBuffer(msclr.interop.details.char_buffer* self) {
        return *(sbyte**)self;
    }
    /// <summary>
    /// Releases the array with DeleteArray, matching the NewArray call in AllocateCharBuffer; the
    /// slot is not reset, so calling this twice on one buffer would release the same pointer twice.
    /// </summary>
    internal static unsafe void FreeCharBuffer(msclr.interop.details.char_buffer* self) {
        DeleteArray(*(sbyte**)self);
    }
    /// <summary>
    /// Allocates _size bytes with NewArray and stores the pointer in self's first slot; any pointer
    /// already there is overwritten without being freed.
    /// </summary>
    internal static unsafe msclr.interop.details.char_buffer* AllocateCharBuffer(msclr.interop.details.char_buffer* self, ulong _size) {
        *(sbyte**)self = (sbyte*)NewArray(_size);
        return self;
    }
    /// <summary>
    /// Reads the first pointer-sized field of self as a DeviceInfo pointer; the value may be null
    /// if that field was never set.
    /// </summary>
    internal static unsafe NativeSearch.DeviceInfo* ReadDeviceInfoPointer(std.vq* self) {
        return *(NativeSearch.DeviceInfo**)self;
    }
    internal static unsafe NativeSearch.DeviceInfo* PassThroughDeviceInfo(NativeSearch.DeviceInfo* _Ptr) {
        return _Ptr;
    }
    /// <summary>
    /// Placement form: the storage at _Where already belongs to the caller, so nothing is allocated
    /// and size and the tag only select this overload.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, f.__clr_placement_new_t tag) {
        return _Where;
    }
    /// <summary>
    /// Returns self unchanged without reading lpFmt; each ReturnAtl…WithChars method below follows
    /// the same pattern for its own counter type.
    /// </summary>
    internal static unsafe ATL.AtlNativeCounterA* ReturnAtlVwWithChars(ATL.AtlNativeCounterA* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterH* ReturnAtlVyWithChars(ATL.AtlNativeCounterH* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterO* ReturnAtlWaWithChars(ATL.AtlNativeCounterO* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterV* ReturnAtlWcWithChars(ATL.AtlNativeCounterV* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterF* ReturnAtlWeWithChars(ATL.AtlNativeCounterF* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterM* ReturnAtlWgWithChars(ATL.AtlNativeCounterM* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterT* ReturnAtlWiWithChars(ATL.AtlNativeCounterT* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterD* ReturnAtlWkWithChars(ATL.AtlNativeCounterD* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterK* ReturnAtlWmWithChars(ATL.AtlNativeCounterK* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterR* ReturnAtlWoWithChars(ATL.AtlNativeCounterR* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterB* ReturnAtlWqWithChars(ATL.AtlNativeCounterB* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterI* ReturnAtlWsWithChars(ATL.AtlNativeCounterI* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterP* ReturnAtlWuWithChars(ATL.AtlNativeCounterP* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterW* ReturnAtlWwWithChars(ATL.AtlNativeCounterW* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterG* ReturnAtlWyWithChars(ATL.AtlNativeCounterG* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterN* ReturnAtlXaWithChars(ATL.AtlNativeCounterN* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterU* ReturnAtlXcWithChars(ATL.AtlNativeCounterU* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterE* ReturnAtlXeWithChars(ATL.AtlNativeCounterE* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterL* ReturnAtlXgWithChars(ATL.AtlNativeCounterL* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterS* ReturnAtlXiWithChars(ATL.AtlNativeCounterS* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterC* ReturnAtlXkWithChars(ATL.AtlNativeCounterC* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterJ* ReturnAtlXmWithChars(ATL.AtlNativeCounterJ* self, char* lpFmt) {
        return self;
    }
    internal static unsafe ATL.AtlNativeCounterQ* ReturnAtlXoWithChars(ATL.AtlNativeCounterQ* self, char* lpFmt) {
        return self;
    }
    /// <summary>
    /// Writes hr into the first int of the exception object and returns it, so the HRESULT sits at
    /// offset 0 for any reader of that layout.
    /// </summary>
    internal static unsafe ATL.CAtlException* SetAtlExceptionHResult(ATL.CAtlException* self, int hr) {
        *(int*)self = hr;
        return self;
    }
    /// <summary>
    /// A null BSTR yields null without calling into OLE automation; otherwise the copy is sized by
    /// SysStringByteLen, so the exact byte length, embedded nulls included, is reproduced in a
    /// newly allocated BSTR the caller must free.
    /// </summary>
    internal static unsafe char* CopyBstrToNewString(ATL.CComBSTR* self) {
        char* str = *(char**)self;
        if (str == null) {
            return null;
        }
        uint byteLength = SysStringByteLen(str);
        return SysAllocStringByteLen(str, byteLength);
    }
    /// <summary>
    /// Treats only a null pointer as empty; a non-null BSTR of zero length counts as not empty
    /// here.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsBstrEmpty(ATL.CComBSTR* self) {
        return *(char**)self == null;
    }
    /// <summary>
    /// Returns VariantCopy's HRESULT directly; VariantCopy clears the destination before copying,
    /// so self's previous contents are released first.
    /// </summary>
    internal static unsafe int CopyVariant(ATL.CComVariant* self, tagVARIANT* pSrc) {
        return VariantCopy((tagVARIANT*)self, pSrc);
    }
    /// <summary>
    /// Marshals the managed string to a null-terminated ANSI copy in unmanaged memory, passes it to
    /// WriteAnsiChars, then frees it; characters with no equivalent in the system ANSI code page do
    /// not survive the conversion.
    /// </summary>
    internal static unsafe void WriteAnsiStringToBuffer(string s, std.cu* os) {
        System.IntPtr native = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
        sbyte* chars = (sbyte*)native.ToPointer();
        WriteAnsiChars(os, chars);
        // Freeing is correct only because WriteAnsiChars has finished with the pointer by this
        // point; os must not keep the address.
        System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)chars));
    }
    /// <summary>
    /// Unicode counterpart of WriteAnsiStringToBuffer: a UTF-16 copy is made with
    /// StringToHGlobalUni, written with WriteWideChars, then freed with FreeHGlobal.
    /// </summary>
    internal static unsafe void WriteUnicodeStringToBuffer(string s, std.ct* os) {
        System.IntPtr native = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(s);
        char* chars = (char*)native.ToPointer();
        WriteWideChars(os, chars);
        System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr((void*)chars));
    }
    /// <summary>
    /// Builds a managed string from GetWideChars' result; new string(char*) stops at the first null
    /// character, so any text after an embedded null is dropped.
    /// </summary>
    internal static unsafe string ReadUnicodeString(std.ct* s) {
        return new string(GetWideChars((std.ds*)s));
    }
    /// <summary>
    /// Another placement overload: returns _Where and allocates nothing, differing from the others
    /// only in its tag type.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, u.__clr_placement_new_t tag) {
        return _Where;
    }
    internal static unsafe void* PlacementNew(ulong size, void* _Where, z.__clr_placement_new_t tag) {
        return _Where;
    }
    /// <summary>
    /// Unlocks the underlying _Mtx_internal_imp_t, which sits at the start of _Mutex_base; the
    /// calling thread must hold the lock.
    /// </summary>
    internal static unsafe void UnlockMutexBase(std._Mutex_base* self) {
        _Mtx_unlock((_Mtx_internal_imp_t*)self);
    }
    internal static unsafe _Mtx_internal_imp_t* CastToMtxInternal(std._Mutex_base* self) {
        return (_Mtx_internal_imp_t*)self;
    }
    /// <summary>
    /// Each NativeHandles callback holds a single MigrationCallbackBridge pointer at offset 0; this
    /// reads it and forwards the prepare result to BridgeMigrationPrepareResult.
    /// </summary>
    internal static unsafe void InvokePrepareCallback(AISearchCLR.NativeHandles.PrepareCallback* self, NativeSearch.MigrationPrepareRes* res) {
        BridgeMigrationPrepareResult(*(AISearchCLR.MigrationCallbackBridge**)self, res);
    }
    /// <summary>
    /// Installs the bridge by copying the pointer value, not the bridge itself, so the bridge must
    /// outlive every invocation of this callback.
    /// </summary>
    internal static unsafe AISearchCLR.NativeHandles.PrepareCallback* AssignPrepareBridge(AISearchCLR.NativeHandles.PrepareCallback* self, AISearchCLR.MigrationCallbackBridge** bridge) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *bridge;
        return self;
    }
    /// <summary>
    /// Forwards progress results through the stored bridge pointer to BridgeMigrationProgress,
    /// using the same single-pointer layout as InvokePrepareCallback.
    /// </summary>
    internal static unsafe void InvokeProgressCallback(AISearchCLR.NativeHandles.ProgressCallback* self, NativeSearch.MigrationProgressRes* res) {
        BridgeMigrationProgress(*(AISearchCLR.MigrationCallbackBridge**)self, res);
    }
    /// <summary>
    /// Copies the bridge pointer into the progress callback; the lifetime rule of
    /// AssignPrepareBridge applies here too.
    /// </summary>
    internal static unsafe AISearchCLR.NativeHandles.ProgressCallback* AssignProgressBridge(AISearchCLR.NativeHandles.ProgressCallback* self, AISearchCLR.MigrationCallbackBridge** bridge) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *bridge;
        return self;
    }
    /// <summary>
    /// Forwards a migration result through the stored bridge pointer to BridgeMigrationResult.
    /// </summary>
    internal static unsafe void InvokeResultCallback(AISearchCLR.NativeHandles.ResultCallback* self, NativeSearch.MigrationResultRes* res) {
        BridgeMigrationResult(*(AISearchCLR.MigrationCallbackBridge**)self, res);
    }
    /// <summary>
    /// Copies the bridge pointer into the result callback and returns self for chaining.
    /// </summary>
    internal static unsafe AISearchCLR.NativeHandles.ResultCallback* AssignResultBridge(AISearchCLR.NativeHandles.ResultCallback* self, AISearchCLR.MigrationCallbackBridge** bridge) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *bridge;
        return self;
    }
    /// <summary>
    /// Forwards a query result through the stored bridge pointer to BridgeMigrationQueryResult.
    /// </summary>
    internal static unsafe void InvokeQueryCallback(AISearchCLR.NativeHandles.QueryCallback* self, NativeSearch.MigrationQueryRes* res) {
        BridgeMigrationQueryResult(*(AISearchCLR.MigrationCallbackBridge**)self, res);
    }
    /// <summary>
    /// Copies the bridge pointer into the query callback and returns self for chaining.
    /// </summary>
    internal static unsafe AISearchCLR.NativeHandles.QueryCallback* AssignQueryBridge(AISearchCLR.NativeHandles.QueryCallback* self, AISearchCLR.MigrationCallbackBridge** bridge) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *bridge;
        return self;
    }
    /// <summary>
    /// Views self as std.abt and calls heh, the same call DestroyAbtHandle makes, so both entry
    /// points reach one routine.
    /// </summary>
    internal static unsafe void DestroyAbpHandle(std.abp* self) {
        heh((std.abt*)self);
    }
    /// <summary>
    /// Views self as std.abu and calls hek, the same call DestroyAbuHandle makes.
    /// </summary>
    internal static unsafe void DestroyAbqHandle(std.abq* self) {
        hek((std.abu*)self);
    }
    /// <summary>
    /// Views self as std.abv and calls hen, the same call DestroyAbvHandle makes.
    /// </summary>
    internal static unsafe void DestroyAbrHandle(std.abr* self) {
        hen((std.abv*)self);
    }
    /// <summary>
    /// Views self as std.abw and calls heq, the same call DestroyAbwHandle makes.
    /// </summary>
    internal static unsafe void DestroyAbsHandle(std.abs* self) {
        heq((std.abw*)self);
    }
    /// <summary>
    /// Builds the mutex in place by constructing its _Mutex_base with flag 0; this must run before
    /// LockMutexHolder or UnlockMutexBase use the mutex.
    /// </summary>
    internal static unsafe std.mutex* InitMutex(std.mutex* self) {
        ConstructMutexBase((std._Mutex_base*)self, 0);
        return self;
    }
    /// <summary>
    /// Passes the start parameter to ffk viewed as a std.cu, which requires that layout to begin
    /// the parameter struct, then returns self.
    /// </summary>
    internal static unsafe NativeSearch.MigrationStartParam* ResetStartParam(NativeSearch.MigrationStartParam* self) {
        ffk((std.cu*)self);
        return self;
    }
    /// <summary>
    /// Same ffk call as ResetStartParam, applied to the cancel parameter.
    /// </summary>
    internal static unsafe NativeSearch.MigrationCancelParam* ResetCancelParam(NativeSearch.MigrationCancelParam* self) {
        ffk((std.cu*)self);
        return self;
    }
    /// <summary>
    /// Passes the query parameter to fpn viewed as a std.nl; nothing is returned.
    /// </summary>
    internal static unsafe void ResetQueryParam(NativeSearch.MigrationQueryParam* self) {
        fpn((std.nl*)self);
    }
    internal static unsafe void DestroyAbtHandle(std.abt* self) {
        heh(self);
    }
    internal static unsafe void DestroyAbuHandle(std.abu* self) {
        hek(self);
    }
    internal static unsafe void DestroyAbvHandle(std.abv* self) {
        hen(self);
    }
    internal static unsafe void DestroyAbwHandle(std.abw* self) {
        heq(self);
    }
    /// <summary>
    /// Turns the raw pointer stored in the gcroot back into a GCHandle and returns its target;
    /// AllocMigrationUIHandle must have run first, and the result is null until
    /// SetMigrationUIWrapper stores a wrapper.
    /// </summary>
    [System.Security.SecuritySafeCritical]
    internal static unsafe AISearchCLR.IMigrationUICLRWrapper GetMigrationUIWrapper(gcroot* self) {
        System.IntPtr handlePtr = new System.IntPtr(*(void**)self);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        return (AISearchCLR.IMigrationUICLRWrapper)handle.Target;
    }
    [System.Security.SecurityCritical]
    [System.Diagnostics.DebuggerStepThrough]
    internal static unsafe gcroot* SetMigrationUIWrapper(gcroot* self, AISearchCLR.IMigrationUICLRWrapper wrapper) {
        System.IntPtr handlePtr = new System.IntPtr(*(void**)self);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        handle.Target = wrapper;
        return self;
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecurityCritical]
    internal static unsafe void FreeMigrationUIHandle(gcroot* self) {
        System.IntPtr handlePtr = new System.IntPtr(*(void**)self);
        System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePtr;
        handle.Free();
        *(void**)self = null;
    }
    [System.Diagnostics.DebuggerStepThrough]
    [System.Security.SecuritySafeCritical]
    internal static unsafe gcroot* AllocMigrationUIHandle(gcroot* self) {
        System.IntPtr handlePtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc((object)null);
        *(void**)self = handlePtr.ToPointer();
        return self;
    }
    /// <summary>
    /// Unlocks through the mutex pointer stored by LockMutexHolder, so the holder must have been
    /// built by that method first.
    /// </summary>
    internal static unsafe void UnlockMutexHolder(std.aby* self) {
        _Mtx_unlock(*(_Mtx_internal_imp_t**)self);
    }
    /// <summary>
    /// Records the mutex before locking it, so the holder always knows which mutex
    /// UnlockMutexHolder must release; the call blocks until the lock is acquired.
    /// </summary>
    internal static unsafe std.aby* LockMutexHolder(std.aby* self, std.mutex* _Mtx) {
        *(std.mutex**)self = _Mtx;
        LockMutexBase((std._Mutex_base*)_Mtx);
        return self;
    }
    /// <summary>
    /// Indexes the contiguous array whose start pointer sits at offset 0 of self, with 88 bytes per
    /// item; for example, _Pos 3 gives base + 264. No bounds check is made, so _Pos must stay below
    /// the element count.
    /// </summary>
    internal static unsafe NativeSearch.MigrationPrepareItem* GetPrepareItemAt(std.abz* self, ulong _Pos) {
        return (NativeSearch.MigrationPrepareItem*)(*(byte**)self + _Pos * 88uL);
    }
    /// <summary>
    /// Passes self and the value pointer straight to hfr; the value is read through _Val, not
    /// copied here.
    /// </summary>
    internal static unsafe void SetNlValue(std.nl* self, uint* _Val) {
        hfr(self, _Val);
    }
    internal static unsafe std.abp* PassThroughAbp(std.abp* _Arg) {
        return _Arg;
    }
    internal static unsafe std.abq* PassThroughAbq(std.abq* _Arg) {
        return _Arg;
    }
    internal static unsafe std.abr* PassThroughAbr(std.abr* _Arg) {
        return _Arg;
    }
    internal static unsafe std.abs* PassThroughAbs(std.abs* _Arg) {
        return _Arg;
    }
    internal static unsafe std.nq* PassThroughNq(std.nq* self) {
        return self;
    }
    internal static unsafe AISearchCLR.NativeHandles.PrepareCallback* PassThroughPrepareCallback(AISearchCLR.NativeHandles.PrepareCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.ProgressCallback* PassThroughProgressCallback(AISearchCLR.NativeHandles.ProgressCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.ResultCallback* PassThroughResultCallback(AISearchCLR.NativeHandles.ResultCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.QueryCallback* PassThroughQueryCallback(AISearchCLR.NativeHandles.QueryCallback* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Frees the 16-byte block only when _Dealloc is true; with false, the call does nothing,
    /// leaving the memory to its owner. The three Delete…Block methods below behave the same way.
    /// </summary>
    internal static unsafe void DeleteAceBlock(std.StdBlockC* self, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Dealloc) {
        if (_Dealloc) {
            delete((void*)self, 16uL);
        }
    }
    internal static unsafe void DeleteAcfBlock(std.StdBlockD* self, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Dealloc) {
        if (_Dealloc) {
            delete((void*)self, 16uL);
        }
    }
    internal static unsafe void DeleteAcgBlock(std.StdBlockA* self, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Dealloc) {
        if (_Dealloc) {
            delete((void*)self, 16uL);
        }
    }
    internal static unsafe void DeleteAchBlock(std.StdBlockB* self, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool _Dealloc) {
        if (_Dealloc) {
            delete((void*)self, 16uL);
        }
    }
    /// <summary>
    /// Reports true for any prepare callback, including one whose bridge pointer is null; the
    /// argument is never read.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AlwaysTruePrepareCallback(AISearchCLR.NativeHandles.PrepareCallback* _Arg) {
        return true;
    }
    /// <summary>
    /// Reports true for any progress callback, independent of its contents.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AlwaysTrueProgressCallback(AISearchCLR.NativeHandles.ProgressCallback* _Arg) {
        return true;
    }
    /// <summary>
    /// Reports true for any result callback, independent of its contents.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AlwaysTrueResultCallback(AISearchCLR.NativeHandles.ResultCallback* _Arg) {
        return true;
    }
    /// <summary>
    /// Reports true for any query callback, independent of its contents.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool AlwaysTrueQueryCallback(AISearchCLR.NativeHandles.QueryCallback* _Arg) {
        return true;
    }
    internal static unsafe void CopyUintValue(uint* _Obj, uint* source) {
        *_Obj = *source;
    }
    internal static unsafe AISearchCLR.NativeHandles.QueryCallback* PassThroughQueryCallbackPtr(AISearchCLR.NativeHandles.QueryCallback* _Val) {
        return _Val;
    }
    internal static unsafe NativeSearch.MigrationQueryRes* PassThroughQueryResult(NativeSearch.MigrationQueryRes* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Performs the same forwarding as InvokeQueryCallback, taking the callback as _Obj; a null
    /// bridge pointer is passed on unchanged.
    /// </summary>
    internal static unsafe void ForwardQueryResult(AISearchCLR.NativeHandles.QueryCallback* _Obj, NativeSearch.MigrationQueryRes* _Arg1) {
        BridgeMigrationQueryResult(*(AISearchCLR.MigrationCallbackBridge**)_Obj, _Arg1);
    }
    internal static unsafe AISearchCLR.NativeHandles.QueryCallback* PassThroughQueryCallbackRef(AISearchCLR.NativeHandles.QueryCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.ResultCallback* PassThroughResultCallbackPtr(AISearchCLR.NativeHandles.ResultCallback* _Val) {
        return _Val;
    }
    internal static unsafe NativeSearch.MigrationResultRes* PassThroughResultResult(NativeSearch.MigrationResultRes* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Performs the same forwarding as InvokeResultCallback through the bridge stored in _Obj.
    /// </summary>
    internal static unsafe void ForwardResultResult(AISearchCLR.NativeHandles.ResultCallback* _Obj, NativeSearch.MigrationResultRes* _Arg1) {
        BridgeMigrationResult(*(AISearchCLR.MigrationCallbackBridge**)_Obj, _Arg1);
    }
    internal static unsafe AISearchCLR.NativeHandles.ResultCallback* PassThroughResultCallbackRef(AISearchCLR.NativeHandles.ResultCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.ProgressCallback* PassThroughProgressCallbackPtr(AISearchCLR.NativeHandles.ProgressCallback* _Val) {
        return _Val;
    }
    internal static unsafe NativeSearch.MigrationProgressRes* PassThroughProgressResult(NativeSearch.MigrationProgressRes* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Performs the same forwarding as InvokeProgressCallback through the bridge stored in _Obj.
    /// </summary>
    internal static unsafe void ForwardProgressResult(AISearchCLR.NativeHandles.ProgressCallback* _Obj, NativeSearch.MigrationProgressRes* _Arg1) {
        BridgeMigrationProgress(*(AISearchCLR.MigrationCallbackBridge**)_Obj, _Arg1);
    }
    internal static unsafe AISearchCLR.NativeHandles.ProgressCallback* PassThroughProgressCallbackRef(AISearchCLR.NativeHandles.ProgressCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.PrepareCallback* PassThroughPrepareCallbackPtr(AISearchCLR.NativeHandles.PrepareCallback* _Val) {
        return _Val;
    }
    internal static unsafe NativeSearch.MigrationPrepareRes* PassThroughPrepareResult(NativeSearch.MigrationPrepareRes* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Performs the same forwarding as InvokePrepareCallback through the bridge stored in _Obj.
    /// </summary>
    internal static unsafe void ForwardPrepareResult(AISearchCLR.NativeHandles.PrepareCallback* _Obj, NativeSearch.MigrationPrepareRes* _Arg1) {
        BridgeMigrationPrepareResult(*(AISearchCLR.MigrationCallbackBridge**)_Obj, _Arg1);
    }
    internal static unsafe AISearchCLR.NativeHandles.PrepareCallback* PassThroughPrepareCallbackRef(AISearchCLR.NativeHandles.PrepareCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe std.acd* PassThroughAcd(std.acd* self) {
        return self;
    }
    internal static unsafe std.acc* PassThroughAcc(std.acc* self) {
        return self;
    }
    internal static unsafe std.acb* PassThroughAcb(std.acb* self) {
        return self;
    }
    internal static unsafe std.aca* PassThroughAca(std.aca* self) {
        return self;
    }
    /// <summary>
    /// Copy assignment: the bridge pointer is shared, not duplicated, so both callbacks invoke the
    /// same bridge afterwards.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe AISearchCLR.NativeHandles.QueryCallback* CopyQueryCallback(AISearchCLR.NativeHandles.QueryCallback* self, AISearchCLR.NativeHandles.QueryCallback* other) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *(AISearchCLR.MigrationCallbackBridge**)other;
        return self;
    }
    /// <summary>
    /// Copy assignment for result callbacks; both sides share one bridge pointer after the call.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe AISearchCLR.NativeHandles.ResultCallback* CopyResultCallback(AISearchCLR.NativeHandles.ResultCallback* self, AISearchCLR.NativeHandles.ResultCallback* other) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *(AISearchCLR.MigrationCallbackBridge**)other;
        return self;
    }
    /// <summary>
    /// Copy assignment for progress callbacks; both sides share one bridge pointer after the call.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe AISearchCLR.NativeHandles.ProgressCallback* CopyProgressCallback(AISearchCLR.NativeHandles.ProgressCallback* self, AISearchCLR.NativeHandles.ProgressCallback* other) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *(AISearchCLR.MigrationCallbackBridge**)other;
        return self;
    }
    /// <summary>
    /// Copy assignment for prepare callbacks; both sides share one bridge pointer after the call.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal static unsafe AISearchCLR.NativeHandles.PrepareCallback* CopyPrepareCallback(AISearchCLR.NativeHandles.PrepareCallback* self, AISearchCLR.NativeHandles.PrepareCallback* other) {
        *(AISearchCLR.MigrationCallbackBridge**)self = *(AISearchCLR.MigrationCallbackBridge**)other;
        return self;
    }
    internal static unsafe AISearchCLR.NativeHandles.QueryCallback* PassThroughQueryCallbackValue(AISearchCLR.NativeHandles.QueryCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.ResultCallback* PassThroughResultCallbackValue(AISearchCLR.NativeHandles.ResultCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.ProgressCallback* PassThroughProgressCallbackValue(AISearchCLR.NativeHandles.ProgressCallback* _Arg) {
        return _Arg;
    }
    internal static unsafe AISearchCLR.NativeHandles.PrepareCallback* PassThroughPrepareCallbackValue(AISearchCLR.NativeHandles.PrepareCallback* _Arg) {
        return _Arg;
    }
    /// <summary>
    /// Placement overload for the o tag: returns _Where and performs no allocation.
    /// </summary>
    internal static unsafe void* PlacementNew(ulong size, void* _Where, o.__clr_placement_new_t tag) {
        return _Where;
    }
    /// <summary>
    /// Sends the service status to every SearchUICLRWrapper returned by the
    /// SearchBusinessCLRWrapper singleton's GetCSUI; the native enum is cast to the managed one by
    /// numeric value, so both enums must keep matching values.
    /// </summary>
    internal static unsafe void NotifySearchServiceStatus(AISearchCLR.SearchUI* self, NativeSearch.SearchServiceStatus status) {
        System.Collections.Generic.List<AISearchCLR.SearchUICLRWrapper> wrappers = AISearchCLR.SearchBusinessCLRWrapper.GetInstance().GetCSUI();
        for (int i = 0; i < wrappers.Count; ++i) {
            wrappers[i].OnServiceStatus((AISearchCLR.SearchServiceStatus)status);
        }
    }
    /// <summary>
    /// Sends the AI index file count unchanged to each wrapper in GetCSUI's list, in list order.
    /// </summary>
    internal static unsafe void NotifyAiIndexFilesCount(AISearchCLR.SearchUI* self, int count) {
        System.Collections.Generic.List<AISearchCLR.SearchUICLRWrapper> wrappers = AISearchCLR.SearchBusinessCLRWrapper.GetInstance().GetCSUI();
        for (int i = 0; i < wrappers.Count; ++i) {
            wrappers[i].OnAiIndexFilesCount(count);
        }
    }
    /// <summary>
    /// Sends query_id and bNormalFlag to each wrapper's OnCheckShortCutKeyResult; bNormalFlag is
    /// marshalled as a one-byte boolean.
    /// </summary>
    internal static unsafe void NotifyShortCutKeyResult(AISearchCLR.SearchUI* self, long query_id, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bNormalFlag) {
        System.Collections.Generic.List<AISearchCLR.SearchUICLRWrapper> wrappers = AISearchCLR.SearchBusinessCLRWrapper.GetInstance().GetCSUI();
        for (int i = 0; i < wrappers.Count; ++i) {
            wrappers[i].OnCheckShortCutKeyResult(query_id, bNormalFlag);
        }
    }
    /// <summary>
    /// Iterators compare by the element address held in their first slot, so two iterators are
    /// unequal whenever they point at different ZipHighlight entries.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ZipHighlightIteratorNotEquals(std.ZipHighlightIterator* self, std.ZipHighlightIterator* _Right) {
        return *(void**)self != *(void**)_Right;
    }
    /// <summary>
    /// Steps one element forward by adding 88 bytes, the element stride; for example, an iterator
    /// at base + 176 moves to base + 264. No end check is made.
    /// </summary>
    internal static unsafe std.ZipHighlightIterator* AdvanceZipHighlightIterator(std.ZipHighlightIterator* self) {
        *(byte**)self = *(byte**)self + 88;
        return self;
    }
    /// <summary>
    /// Returns the element address itself, so writes through the result change the underlying
    /// array.
    /// </summary>
    internal static unsafe NativeSearch.ZipHighlight* DereferenceZipHighlight(std.ZipHighlightIterator* self) {
        return *(NativeSearch.ZipHighlight**)self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool DocHighlightIteratorNotEquals(std.DocHighlightIterator* self, std.DocHighlightIterator* _Right) {
        return *(void**)self != *(void**)_Right;
    }
    /// <summary>
    /// Advances by the 112-byte DocHighlight stride; starting from base, two calls reach base +
    /// 224.
    /// </summary>
    internal static unsafe std.DocHighlightIterator* AdvanceDocHighlightIterator(std.DocHighlightIterator* self) {
        *(byte**)self = *(byte**)self + 112;
        return self;
    }
    internal static unsafe NativeSearch.DocHighlight* DereferenceDocHighlight(std.DocHighlightIterator* self) {
        return *(NativeSearch.DocHighlight**)self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool MediaHighlightIteratorNotEquals(std.MediaHighlightIterator* self, std.MediaHighlightIterator* _Right) {
        return *(void**)self != *(void**)_Right;
    }
    /// <summary>
    /// Advances by the 64-byte MediaHighlight stride; the third element starts at base + 128.
    /// </summary>
    internal static unsafe std.MediaHighlightIterator* AdvanceMediaHighlightIterator(std.MediaHighlightIterator* self) {
        *(byte**)self = *(byte**)self + 64;
        return self;
    }
    internal static unsafe NativeSearch.MediaHighlight* DereferenceMediaHighlight(std.MediaHighlightIterator* self) {
        return *(NativeSearch.MediaHighlight**)self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SearchFileInfoIteratorNotEquals(std.SearchFileInfoIterator* self, std.SearchFileInfoIterator* _Right) {
        return *(void**)self != *(void**)_Right;
    }
    /// <summary>
    /// Advances by the 288-byte SearchFileInfo stride; the second element starts at base + 288.
    /// </summary>
    internal static unsafe std.SearchFileInfoIterator* AdvanceSearchFileInfoIterator(std.SearchFileInfoIterator* self) {
        *(byte**)self = *(byte**)self + 288;
        return self;
    }
    internal static unsafe NativeSearch.SearchFileInfo* DereferenceSearchFileInfo(std.SearchFileInfoIterator* self) {
        return *(NativeSearch.SearchFileInfo**)self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool SearchFileClusterIteratorNotEquals(std.SearchFileClusterIterator* self, std.SearchFileClusterIterator* _Right) {
        return *(void**)self != *(void**)_Right;
    }
    /// <summary>
    /// Advances by the 32-byte SearchFileCluster stride; the fifth element starts at base + 128.
    /// </summary>
    internal static unsafe std.SearchFileClusterIterator* AdvanceSearchFileClusterIterator(std.SearchFileClusterIterator* self) {
        *(byte**)self = *(byte**)self + 32;
        return self;
    }
    internal static unsafe NativeSearch.SearchFileCluster* DereferenceSearchFileCluster(std.SearchFileClusterIterator* self) {
        return *(NativeSearch.SearchFileCluster**)self;
    }
    /// <summary>
    /// Writes self's element pointer into target and returns target, so the source's position is
    /// carried over unchanged.
    /// </summary>
    internal static unsafe std.ZipHighlightIterator* CopyZipHighlightIterator(std.acz* self, std.ZipHighlightIterator* target) {
        *(void**)target = *(void**)self;
        return target;
    }
    internal static unsafe std.DocHighlightIterator* CopyDocHighlightIterator(std.ada* self, std.DocHighlightIterator* target) {
        *(void**)target = *(void**)self;
        return target;
    }
    internal static unsafe std.MediaHighlightIterator* CopyMediaHighlightIterator(std.adb* self, std.MediaHighlightIterator* target) {
        *(void**)target = *(void**)self;
        return target;
    }
    internal static unsafe std.SearchFileClusterIterator* CopySearchFileClusterIterator(std.adc* self, std.SearchFileClusterIterator* target) {
        *(void**)target = *(void**)self;
        return target;
    }
    internal static unsafe std.SearchFileInfoIterator* CopySearchFileInfoIterator(std.ade* self, std.SearchFileInfoIterator* target) {
        *(void**)target = *(void**)self;
        return target;
    }
    /// <summary>
    /// Copies the same first-slot pointer into a std.adf, which lets a SearchFileInfo position be
    /// reused by the adapter type.
    /// </summary>
    internal static unsafe std.adf* CopySearchFileIteratorAdapter(std.ade* self, std.adf* target) {
        *(void**)target = *(void**)self;
        return target;
    }
    /// <summary>
    /// Delegates destruction of the std.ade iterator to hlc.
    /// </summary>
    internal static unsafe void DestroySearchFileIterator(std.ade* self) {
        hlc(self);
    }
    /// <summary>
    /// Reads the first pointer slot of the adapter as a std.act pointer; the slot is returned as
    /// stored, null included.
    /// </summary>
    internal static unsafe std.act* GetIteratorTarget(std.adg* self) {
        return *(std.act**)self;
    }
    /// <summary>
    /// Delegates destruction of the std.adg adapter to hlf.
    /// </summary>
    internal static unsafe void DestroyIteratorAdapter(std.adg* self) {
        hlf(self);
    }
    /// <summary>
    /// Stores only fileInfo; the container argument is not recorded, so the iterator holds a bare
    /// element address.
    /// </summary>
    internal static unsafe std.adf* ConstructSearchFileIterator(std.adf* self, NativeSearch.SearchFileInfo* fileInfo, std._Container_base0* container) {
        *(NativeSearch.SearchFileInfo**)self = fileInfo;
        return self;
    }
    /// <summary>
    /// True exactly when both iterators hold the same ZipHighlight address; this is the complement
    /// of ZipHighlightIteratorNotEquals.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool ZipHighlightIteratorEquals(std.ZipHighlightIterator* self, std.ZipHighlightIterator* _Right) {
        return *(void**)self == *(void**)_Right;
    }
    /// <summary>
    /// Stores _Parg as the position; _Pvector is not recorded.
    /// </summary>
    internal static unsafe std.ZipHighlightIterator* ConstructZipHighlightIterator(std.ZipHighlightIterator* self, NativeSearch.ZipHighlight* _Parg, std._Container_base0* _Pvector) {
        *(NativeSearch.ZipHighlight**)self = _Parg;
        return self;
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool DocHighlightIteratorEquals(std.DocHighlightIterator* self, std.DocHighlightIterator* _Right) {
        return *(void**)self == *(void**)_Right;
    }
    /// <summary>
    /// Stores _Parg as the position; _Pvector is not recorded.
    /// </summary>
    internal static unsafe std.DocHighlightIterator* ConstructDocHighlightIterator(std.DocHighlightIterator* self, NativeSearch.DocHighlight* _Parg, std._Container_base0* _Pvector) {
        *(NativeSearch.DocHighlight**)self = _Parg;
        return self;
    }
    /// <summary>
    /// True exactly when both iterators hold the same MediaHighlight address.
    /// </summary>
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool MediaHighlightIteratorEquals(std.MediaHighlightIterator* self, std.MediaHighlightIterator* _Right) {
        return *(void**)self == *(void**)_Right;
    }
    /// <summary>
    /// Stores _Parg as the position; _Pvector is not recorded.
    /// </summary>
    internal static unsafe std.MediaHighlightIterator* ConstructMediaHighlightIterator(std.MediaHighlightIterator* self, NativeSearch.MediaHighlight* _Parg, std._Container_base0* _Pvector) {
        *(NativeSearch.MediaHighlight**)self = _Parg;
        return self;
    }
}
