/*
 * Replaces the native functions and statics that the bridge helpers in Module1*.cs
 * call. The C runtime memory functions are a small working replacement: @new allocates a block
 * of the given size, delete frees it (the placement form frees nothing, as in C++), memmove copies
 * bytes with overlap allowed and abort ends the process at once. Everything else (the default
 * message instances, the library statics, the in-place constructors of the engine's messages and
 * the STL, stream and protobuf helpers) is a plain stand-in, not rebuilt: the pointers stay null
 * and each function throws NotSupportedException, because the native engine is absent here.
 */
using System;
using System.Runtime.InteropServices;
using string_t = global::std.basic_string<sbyte, global::std.char_traits<sbyte>, global::std.allocator<sbyte>>;
using wstring_t = global::std.basic_string<char, global::std.char_traits<char>, global::std.allocator<char>>;
using request_ptr = global::std.shared_ptr<global::HttpRequest>;
using request_ptr_base = global::std._Ptr_base<global::HttpRequest>;
using request_tree = global::std._Tree<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_node = global::std._Tree_node<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_base_iterator = global::std._Tree_unchecked_const_iterator<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_bound = global::std._Tree_find_result<global::std.shared_ptr<global::HttpRequest>>;
using request_insert_result = global::std.pair<global::std._Tree_iterator<global::std.shared_ptr<global::HttpRequest>>, bool>;
using request_tree_alloc = global::std._Tree_alloc<global::std.shared_ptr<global::HttpRequest>>;
using streambuf_t = global::std.basic_streambuf<sbyte, global::std.char_traits<sbyte>>;
using codecvt_t = global::std.codecvt<sbyte, sbyte, global::std.mbstate_t>;
using ifstream_t = global::std.basic_ifstream<sbyte, global::std.char_traits<sbyte>>;
using ios_t = global::std.basic_ios<sbyte, global::std.char_traits<sbyte>>;

internal unsafe partial class Module1
{
    private const string NativeAbsent = "The native engine is absent.";

    // Default message instances and library statics of the native engine.
    internal static proto.api.SyncerResponse* avk;
    /// <summary>
    /// Like avk above, this field and those below stay null in this stub, unlike the native engine,
    /// whose default instances and library statics exist once it is loaded.
    /// </summary>
    internal static syncer.Payload* avl;
    internal static syncer.User* avm;
    internal static syncer.Notification* avn;
    internal static proto.bridge.FromJs* avq;
    internal static proto.bridge.FromJs_DownloadFile* avr;
    internal static proto.bridge.FromJs_SendPresence* avs;
    internal static int _Stinit;
    internal static std._Nil _Nil_tag;

    // C runtime memory functions.
    internal static void* @new(uint size)
    {
        // Marshal.AllocHGlobal throws OutOfMemoryException when it cannot allocate, where C++
        // operator new throws std::bad_alloc; as in C++, the block is not zeroed.
        return (void*)Marshal.AllocHGlobal((int)size);
    }

    internal static void delete(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    internal static void delete(void* block, void* place)
    {
    }

    internal static void memmove(void* dest, void* src, uint count)
    {
        Buffer.MemoryCopy(src, dest, count, count);
    }

    internal static void abort()
    {
        // Environment.FailFast ends the process at once, without running finally blocks or any
        // handler, whereas C abort raises SIGABRT, which a registered signal handler can catch.
        Environment.FailFast("abort");
    }

    // In-place constructors and destructors of the engine's messages.
    internal static proto.api.DeviceVersion* construct_DeviceVersion(proto.api.DeviceVersion* p) => throw new NotSupportedException(NativeAbsent);
    /// <summary>
    /// Like construct_DeviceVersion above, this function and every one below ignore their arguments
    /// and throw NotSupportedException. The native functions they imitate construct or destroy
    /// messages, work on strings, streams and containers, and return real pointers or counts.
    /// </summary>
    internal static syncer.WindowsAPI* construct_WindowsAPI(syncer.WindowsAPI* p, int a, string_t* s1, string_t* s2, string_t* s3, string_t* s4) => throw new NotSupportedException(NativeAbsent);
    internal static syncer.Payload* del(syncer.Payload* p) => throw new NotSupportedException(NativeAbsent);
    internal static syncer.ChangesData* deo(syncer.ChangesData* p) => throw new NotSupportedException(NativeAbsent);
    internal static syncer.UnsavedChanges* dee(syncer.UnsavedChanges* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.ToJs_UpdateFromNetwork* ddq(proto.bridge.ToJs_UpdateFromNetwork* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.ToJs_UpdateUnsavedChanges* ddp(proto.bridge.ToJs_UpdateUnsavedChanges* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.LoadData_Response* dgr(proto.bridge.LoadData_Response* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.LoadData_Request* dgz(proto.bridge.LoadData_Request* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.InitOptions_Environment* dgh(proto.bridge.InitOptions_Environment* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.rollouts.RolloutState* dfq(proto.rollouts.RolloutState* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.UrlPrefixes* dgj(proto.bridge.UrlPrefixes* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.http.Host* dgy(proto.http.Host* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.handlers.CallHandler_Response* dgc(proto.handlers.CallHandler_Response* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.FromJsResponse_ExportToFile* dfw(proto.bridge.FromJsResponse_ExportToFile* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.FromJsResponse_ImportFile* dfr(proto.bridge.FromJsResponse_ImportFile* p) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.FromJsResponse_PrintDocument* dfx(proto.bridge.FromJsResponse_PrintDocument* p) => throw new NotSupportedException(NativeAbsent);
    internal static void deu(syncer.Database* p) => throw new NotSupportedException(NativeAbsent);

    // Protobuf repeated fields.
    internal static string_t* cjs(google.protobuf.@internal.RepeatedPtrFieldBase* field) => throw new NotSupportedException(NativeAbsent);
    internal static syncer.LinkedAccountData* cvh(google.protobuf.@internal.RepeatedPtrFieldBase* field) => throw new NotSupportedException(NativeAbsent);
    internal static proto.bridge.LoadData_Request_BulkLoad* cvi(google.protobuf.@internal.RepeatedPtrFieldBase* field) => throw new NotSupportedException(NativeAbsent);

    // Renamed string, buffer, stream and container helpers.
    internal static void ayp(string_t* str, string_t* right, uint pos, uint count) => throw new NotSupportedException(NativeAbsent);
    internal static int bxw(string_t* str, uint pos, uint count, sbyte* ptr, uint count2) => throw new NotSupportedException(NativeAbsent);
    internal static sbyte* dff(uint size) => throw new NotSupportedException(NativeAbsent);
    internal static void dai(sbyte* buffer) => throw new NotSupportedException(NativeAbsent);
    internal static void bys(std.ve* stream, sbyte* name, int mode, int prot) => throw new NotSupportedException(NativeAbsent);
    internal static void cil(std.zr* dest, std.zr* other) => throw new NotSupportedException(NativeAbsent);
    internal static void bdr(uint block) => throw new NotSupportedException(NativeAbsent);
    internal static void caa(std.zp* function) => throw new NotSupportedException(NativeAbsent);

    // Strings.
    internal static void _Tidy(string_t* str, bool built, uint newSize) => throw new NotSupportedException(NativeAbsent);
    internal static void _Tidy(wstring_t* str, bool built, uint newSize) => throw new NotSupportedException(NativeAbsent);
    internal static string_t* assign(string_t* str, sbyte* ptr, uint count) => throw new NotSupportedException(NativeAbsent);
    internal static string_t* assign(string_t* str, string_t* right, uint pos, uint count) => throw new NotSupportedException(NativeAbsent);
    internal static wstring_t* assign(wstring_t* str, wstring_t* right, uint pos, uint count) => throw new NotSupportedException(NativeAbsent);
    internal static uint find(string_t* str, sbyte* ptr, uint off, uint count) => throw new NotSupportedException(NativeAbsent);

    // Shared pointers, vectors and the request tree.
    internal static void _Move_construct_from(request_ptr_base* dest, request_ptr_base* other) => throw new NotSupportedException(NativeAbsent);
    internal static void _Decref(std._Ref_count_base* refCount) => throw new NotSupportedException(NativeAbsent);
    internal static void _Orphan_all(std._Container_base0* container) => throw new NotSupportedException(NativeAbsent);
    internal static request_tree_node* _Buyheadnode(request_tree_alloc* tree) => throw new NotSupportedException(NativeAbsent);
    internal static void _Insert_nohint(request_tree* tree, request_insert_result* result, bool leftish, request_ptr* val, std._Nil nil) => throw new NotSupportedException(NativeAbsent);
    internal static void _Find_lower_bound(request_tree* tree, request_tree_bound* result, request_ptr* keyval) => throw new NotSupportedException(NativeAbsent);
    internal static void _Inc(request_tree_base_iterator* iterator) => throw new NotSupportedException(NativeAbsent);

    // Streams and the C runtime file functions.
    internal static void destroy_members(ifstream_t* stream) => throw new NotSupportedException(NativeAbsent);
    internal static void destroy(ios_t* ios) => throw new NotSupportedException(NativeAbsent);
    internal static void _lock_file(_iobuf* file) => throw new NotSupportedException(NativeAbsent);
    internal static void _unlock_file(_iobuf* file) => throw new NotSupportedException(NativeAbsent);
    internal static int ungetc(int c, _iobuf* file) => throw new NotSupportedException(NativeAbsent);
    internal static int setvbuf(_iobuf* file, sbyte* buffer, int mode, uint size) => throw new NotSupportedException(NativeAbsent);
    internal static sbyte* eback(streambuf_t* sb) => throw new NotSupportedException(NativeAbsent);
    internal static sbyte* gptr(streambuf_t* sb) => throw new NotSupportedException(NativeAbsent);
    internal static sbyte* egptr(streambuf_t* sb) => throw new NotSupportedException(NativeAbsent);
    internal static void _Gndec(streambuf_t* sb) => throw new NotSupportedException(NativeAbsent);
    internal static void setg(streambuf_t* sb, sbyte* first, sbyte* next, sbyte* last) => throw new NotSupportedException(NativeAbsent);
    internal static void _Init(streambuf_t* sb) => throw new NotSupportedException(NativeAbsent);
    internal static void _Init(streambuf_t* sb, sbyte** gfirst, sbyte** gnext, int* gcount, sbyte** pfirst, sbyte** pnext, int* pcount) => throw new NotSupportedException(NativeAbsent);
    internal static codecvt_t* use_facet(std.locale* loc) => throw new NotSupportedException(NativeAbsent);
    internal static bool always_noconv(std.codecvt_base* facet) => throw new NotSupportedException(NativeAbsent);
}
