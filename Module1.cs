/*
 * Provides routines that work on native objects through raw pointers: they create the
 * device-version submessage on demand for many request types, build the Windows API object, and
 * handle strings, wide-char vectors, shared request pointers, a sorted set of requests and a file
 * stream buffer. Every routine reaches fields by fixed byte offsets and stores pointers as 32-bit
 * ints, so the code needs a 32-bit process and the exact layouts read here. Heap objects are
 * allocated with @new and built in place inside try/finally, and the block is freed if the
 * constructor throws. Container routines zero their fields first and then pass the object to
 * library helpers such as _Tidy, _Assign_rv or _Buyheadnode.
 */
using System;
using System.Runtime.InteropServices;
using size_t = System.UInt32;
using string_t = global::std.basic_string<sbyte, global::std.char_traits<sbyte>, global::std.allocator<sbyte>>;
using string_iterator = global::std._String_iterator<global::std._String_val<sbyte>>;
using wstring_t = global::std.basic_string<char, global::std.char_traits<char>, global::std.allocator<char>>;
using wstring_alloc = global::std._String_alloc<char>;
using wchar_allocator = global::std.allocator<char>;
using wchar_wrap_allocator = global::std._Wrap_alloc<global::std.allocator<char>>;
using wchar_vector = global::std.vector<char, global::std.allocator<char>>;
using wchar_vector_alloc = global::std._Vector_alloc<char>;
using wchar_vector_iterator = global::std._Vector_iterator<char>;
using request_ptr = global::std.shared_ptr<global::HttpRequest>;
using request_ptr_base = global::std._Ptr_base<global::HttpRequest>;
using request_set = global::std.set<global::std.shared_ptr<global::HttpRequest>>;
using request_tree = global::std._Tree<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_node = global::std._Tree_node<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_iterator = global::std._Tree_iterator<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_base_iterator = global::std._Tree_unchecked_const_iterator<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_bound = global::std._Tree_find_result<global::std.shared_ptr<global::HttpRequest>>;
using request_insert_result = global::std.pair<global::std._Tree_iterator<global::std.shared_ptr<global::HttpRequest>>, bool>;
using request_tree_alloc = global::std._Tree_alloc<global::std.shared_ptr<global::HttpRequest>>;
using request_tree_val = global::std._Tree_val<global::std.shared_ptr<global::HttpRequest>>;
using request_less = global::std.less<global::std.shared_ptr<global::HttpRequest>>;
using request_allocator = global::std.allocator<global::std.shared_ptr<global::HttpRequest>>;
using node_holder = global::std._Node_holder;
using buffer_holder = global::std._Buffer_holder;
using filebuf_t = global::std.basic_filebuf<sbyte, global::std.char_traits<sbyte>>;
using streambuf_t = global::std.basic_streambuf<sbyte, global::std.char_traits<sbyte>>;
using codecvt_t = global::std.codecvt<sbyte, sbyte, global::std.mbstate_t>;
using ifstream_t = global::std.basic_ifstream<sbyte, global::std.char_traits<sbyte>>;
using ios_t = global::std.basic_ios<sbyte, global::std.char_traits<sbyte>>;
using fpos_t = global::std.fpos<global::std.mbstate_t>;

internal partial class Module1
{
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.InviteRequest* request)
    {
        *(int*)((nint)request + 36) |= 1;
        // Zero in the slot means there is no version object yet. Any other value is used as a live
        // pointer, so a newly built request must hold zero here.
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            // constructed stays false only when construct_DeviceVersion throws, and that is the
            // one case the finally block has to undo.
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                // A null block from @new is passed on as null without being constructed. Null is
                // then stored, so the next call tries the allocation again.
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        // The slot holds the pointer as a 32-bit int, so it is read back through an int cast.
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// Only sets bit 0 of the flag word at offset 20. The version slot at offset 8 is not touched,
    /// so the field can be marked present while its pointer is still zero.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.ImportServiceAddressBookRequest* request)
    {
        *(int*)((nint)request + 20) |= 1;
    }

    /// <summary>
    /// Uses the same lazy creation as the InviteRequest overload, with the flag word at offset 20.
    /// The version pointer is at offset 8 for every request type in this file.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.ImportServiceAddressBookRequest* request)
    {
        *(int*)((nint)request + 20) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for AddContactsRequest is at offset 36, the same offset InviteRequest uses.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.AddContactsRequest* request)
    {
        *(int*)((nint)request + 36) |= 1;
    }

    /// <summary>
    /// Sets the flag at 36 and creates or returns the DeviceVersion at offset 8, freeing the block
    /// if construction throws.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.AddContactsRequest* request)
    {
        *(int*)((nint)request + 36) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for SavePayloadsRequest is at offset 56. Setting bit 0 at the wrong offset
    /// would change an unrelated field of the message.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.SavePayloadsRequest* request)
    {
        *(int*)((nint)request + 56) |= 1;
    }

    /// <summary>
    /// Sets the flag at 56 and creates or returns the shared DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.SavePayloadsRequest* request)
    {
        *(int*)((nint)request + 56) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// Any non-zero byte at offset 48 counts as true, and only 0 gives false. The result is
    /// marshalled as a one-byte boolean.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool is_preferred(proto.api.SavePayloadsRequest* request)
    {
        return *(byte*)((nint)request + 48) != 0;
    }

    /// <summary>
    /// The flag word for PartialRequest is at offset 32.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.PartialRequest* request)
    {
        *(int*)((nint)request + 32) |= 1;
    }

    /// <summary>
    /// Sets the flag at 32 and creates or returns the DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.PartialRequest* request)
    {
        *(int*)((nint)request + 32) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// ObjectRequest keeps its flag word at offset 84, the largest offset among these types.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.ObjectRequest* request)
    {
        *(int*)((nint)request + 84) |= 1;
    }

    /// <summary>
    /// Sets the flag at 84 and returns the DeviceVersion at offset 8, allocating it the first time.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.ObjectRequest* request)
    {
        *(int*)((nint)request + 84) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for ChecksumRequest is at offset 60.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.ChecksumRequest* request)
    {
        *(int*)((nint)request + 60) |= 1;
    }

    /// <summary>
    /// Sets the flag at 60 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.ChecksumRequest* request)
    {
        *(int*)((nint)request + 60) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for AccountRequest is at offset 64.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.AccountRequest* request)
    {
        *(int*)((nint)request + 64) |= 1;
    }

    /// <summary>
    /// Sets the flag at 64 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.AccountRequest* request)
    {
        *(int*)((nint)request + 64) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for BacklogRequest is at offset 44.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.BacklogRequest* request)
    {
        *(int*)((nint)request + 44) |= 1;
    }

    /// <summary>
    /// Sets the flag at 44 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.BacklogRequest* request)
    {
        *(int*)((nint)request + 44) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for RestoreVersionRequest is at offset 36.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.RestoreVersionRequest* request)
    {
        *(int*)((nint)request + 36) |= 1;
    }

    /// <summary>
    /// Sets the flag at 36 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.RestoreVersionRequest* request)
    {
        *(int*)((nint)request + 36) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for SearchRequest is at offset 44, the same as BacklogRequest.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.SearchRequest* request)
    {
        *(int*)((nint)request + 44) |= 1;
    }

    /// <summary>
    /// Sets the flag at 44 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.SearchRequest* request)
    {
        *(int*)((nint)request + 44) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for AccessRequest is at offset 32.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.AccessRequest* request)
    {
        *(int*)((nint)request + 32) |= 1;
    }

    /// <summary>
    /// Sets the flag at 32 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.AccessRequest* request)
    {
        *(int*)((nint)request + 32) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for MoveFolderRequest is at offset 32.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.MoveFolderRequest* request)
    {
        *(int*)((nint)request + 32) |= 1;
    }

    /// <summary>
    /// Sets the flag at 32 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.MoveFolderRequest* request)
    {
        *(int*)((nint)request + 32) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for RecoverThreadRequest is at offset 20.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.RecoverThreadRequest* request)
    {
        *(int*)((nint)request + 20) |= 1;
    }

    /// <summary>
    /// Sets the flag at 20 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.RecoverThreadRequest* request)
    {
        *(int*)((nint)request + 20) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// The flag word for WipeoutThreadRequest is at offset 20.
    /// </summary>
    internal static unsafe void set_has_version(proto.api.WipeoutThreadRequest* request)
    {
        *(int*)((nint)request + 20) |= 1;
    }

    /// <summary>
    /// Sets the flag at 20 and returns the lazily created DeviceVersion at offset 8.
    /// </summary>
    internal static unsafe proto.api.DeviceVersion* mutable_version(proto.api.WipeoutThreadRequest* request)
    {
        *(int*)((nint)request + 20) |= 1;
        if (*(int*)((nint)request + 8) == 0)
        {
            proto.api.DeviceVersion* heapPtr = (proto.api.DeviceVersion*)@new(56u);
            bool constructed = false;
            proto.api.DeviceVersion* version;
            try
            {
                version = heapPtr != null ? construct_DeviceVersion(heapPtr) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    delete(heapPtr);
                }
            }
            *(int*)((nint)request + 8) = (int)version;
        }
        return (proto.api.DeviceVersion*)(*(int*)((nint)request + 8));
    }

    /// <summary>
    /// Allocates 212 bytes and builds a WindowsAPI from the int at offset 4 of api and from four
    /// strings passed by address. The strings at 8, 32 and 56 are 24 bytes apart, which is the size
    /// of one string object: a 16-byte buffer, a size word and a capacity word. If construction
    /// throws, the block is freed and the exception propagates. The result is cast to API* with no
    /// pointer adjustment, so callers rely on the API part starting at offset 0 of WindowsAPI.
    /// </summary>
    internal static unsafe syncer.API* create_API(syncer.WindowsAPI* api)
    {
        syncer.WindowsAPI* heapPtr = (syncer.WindowsAPI*)@new(212u);
        bool constructed = false;
        syncer.WindowsAPI* result;
        try
        {
            result = heapPtr != null
                ? construct_WindowsAPI(heapPtr, *(int*)((nint)api + 4), (string_t*)((nint)api + 8), (string_t*)((nint)api + 32), (string_t*)((nint)api + 56), (string_t*)((nint)api + 188))
                : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                delete(heapPtr);
            }
        }
        return (syncer.API*)result;
    }

    internal static unsafe void destroy(ifstream_t* stream)
    {
        // The basic_ios base lies 96 bytes into the stream. Both steps work on that address: the
        // stream members are destroyed first, then the ios part.
        ifstream_t* virtualBase = (ifstream_t*)((nint)stream + 96);
        destroy_members(virtualBase);
        destroy((ios_t*)virtualBase);
    }

    /// <summary>
    /// Builds a string from _Count bytes at _Ptr, so _Ptr does not need a NUL terminator. Size
    /// (offset 16) and capacity (offset 20) are zeroed first so that _Tidy starts from known values
    /// rather than leftover memory. assign then copies the bytes.
    /// </summary>
    internal static unsafe string_t* create(string_t* str, sbyte* _Ptr, size_t _Count)
    {
        *(int*)((nint)str + 16) = 0;
        *(int*)((nint)str + 20) = 0;
        _Tidy(str, false, 0u);
        assign(str, _Ptr, _Count);
        return str;
    }

    /// <summary>
    /// Move-constructs from _Right. It zeroes and tidies the same way as the constructor above,
    /// then _Assign_rv takes _Right's contents and leaves _Right empty.
    /// </summary>
    internal static unsafe string_t* create(string_t* str, string_t* _Right)
    {
        *(int*)((nint)str + 16) = 0;
        *(int*)((nint)str + 20) = 0;
        _Tidy(str, false, 0u);
        _Assign_rv(str, _Right);
        return str;
    }

    internal static unsafe string_t* assign(string_t* str, string_t* _Right)
    {
        // Position 0 and count uint.MaxValue select every character of _Right, whatever its
        // length.
        return assign(str, _Right, 0u, uint.MaxValue);
    }

    /// <summary>
    /// Measures _Ptr up to its NUL terminator and assigns that many bytes. _Ptr must not be null,
    /// because its first byte is read at once. Example: for "abc" the loop stops with end at
    /// _Ptr+3, so the length is 3. For an empty string the first test gives 0 without entering the
    /// loop.
    /// </summary>
    internal static unsafe string_t* assign(string_t* str, sbyte* _Ptr)
    {
        uint length;
        if (*_Ptr == 0)
        {
            length = 0u;
        }
        else
        {
            sbyte* end = _Ptr;
            do
            {
                end = end + 1;
            }
            while (*end != 0);
            length = (uint)((nint)end - (nint)_Ptr);
        }
        return assign(str, _Ptr, length);
    }

    /// <summary>
    /// Counts the length of _Ptr the same way as assign, then searches str for that many bytes
    /// starting at position _Off and returns what the four-argument find gives.
    /// </summary>
    internal static unsafe size_t find(string_t* str, sbyte* _Ptr, size_t _Off)
    {
        uint length;
        if (*_Ptr == 0)
        {
            length = 0u;
        }
        else
        {
            sbyte* end = _Ptr;
            do
            {
                end = end + 1;
            }
            while (*end != 0);
            length = (uint)((nint)end - (nint)_Ptr);
        }
        return find(str, _Ptr, _Off, length);
    }

    /// <summary>
    /// Creates an empty wide string by zeroing size and capacity and then resetting it through
    /// _Tidy, with no characters copied.
    /// </summary>
    internal static unsafe wstring_t* create(wstring_t* str)
    {
        *(int*)((nint)str + 16) = 0;
        *(int*)((nint)str + 20) = 0;
        _Tidy(str, false, 0u);
        return str;
    }

    /// <summary>
    /// Move-constructs a wide string. _Assign_rv takes _Right's buffer or inline characters and
    /// leaves _Right empty.
    /// </summary>
    internal static unsafe wstring_t* create(wstring_t* str, wstring_t* _Right)
    {
        *(int*)((nint)str + 16) = 0;
        *(int*)((nint)str + 20) = 0;
        _Tidy(str, false, 0u);
        _Assign_rv(str, _Right);
        return str;
    }

    internal static unsafe void destroy(wstring_t* str)
    {
        // Passes true, the opposite of the false the constructors pass, so _Tidy handles the
        // string as built.
        _Tidy(str, true, 0u);
    }

    internal static unsafe size_t size(wstring_t* str)
    {
        // The count at offset 16 is in wide characters, not bytes.
        return (uint)(*(int*)((nint)str + 16));
    }

    /// <summary>
    /// An empty shared pointer has both words zero: the object pointer at offset 0 and the control
    /// block at offset 4.
    /// </summary>
    internal static unsafe request_ptr* create(request_ptr* pointer)
    {
        *(int*)pointer = 0;
        *(int*)((nint)pointer + 4) = 0;
        return pointer;
    }

    internal static unsafe request_ptr* create(request_ptr* pointer, request_ptr* _Other)
    {
        *(int*)pointer = 0;
        *(int*)((nint)pointer + 4) = 0;
        // Both words are cleared first so that _Move_construct_from receives an empty destination
        // before it takes _Other's pair.
        _Move_construct_from((request_ptr_base*)pointer, (request_ptr_base*)_Other);
        return pointer;
    }

    internal static unsafe request_ptr* operator_assign(request_ptr* pointer, request_ptr* _Right)
    {
        // Moves rather than copies. create on the base type swaps the pair out of _Right, so
        // _Right ends up empty; the control block the destination held before loses its reference.
        std._Ref_count_base* refCount = (std._Ref_count_base*)(*(int*)((nint)pointer + 4));
        create((request_ptr_base*)pointer, (request_ptr_base*)_Right);
        if (refCount != null)
        {
            _Decref(refCount);
        }
        return pointer;
    }

    internal static unsafe void destroy(request_ptr* pointer)
    {
        // The control block is at offset 4. An empty pointer has none, and then nothing is
        // released.
        std._Ref_count_base* refCount = (std._Ref_count_base*)(*(int*)((nint)pointer + 4));
        if (refCount != null)
        {
            _Decref(refCount);
        }
    }

    internal static unsafe HttpRequest* get(request_ptr* pointer)
    {
        // Returns the stored object pointer without a null check, so an empty pointer gives null.
        return (HttpRequest*)(*(int*)pointer);
    }

    internal static unsafe HttpRequest* operator_arrow(request_ptr* pointer)
    {
        return (HttpRequest*)(*(int*)pointer);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool operator_bool(request_ptr* pointer)
    {
        // Tests only the object pointer at offset 0, not the control block.
        return *(int*)pointer != 0;
    }

    /// <summary>
    /// Zeroes the three words at 0, 4 and 8. size reads the first two and _Tidy frees only the
    /// first, so an all-zero vector is empty and owns no storage.
    /// </summary>
    internal static unsafe wchar_vector* create(wchar_vector* vector)
    {
        *(int*)vector = 0;
        *(int*)((nint)vector + 4) = 0;
        *(int*)((nint)vector + 8) = 0;
        return vector;
    }

    internal static unsafe void destroy(wchar_vector* vector)
    {
        // _Tidy does nothing when the first word is zero, so destroying a vector that never
        // allocated is a no-op.
        _Tidy(vector);
    }

    internal static unsafe wchar_vector_iterator* begin(wchar_vector* vector, wchar_vector_iterator* result)
    {
        *(int*)result = *(int*)vector;
        return result;
    }

    internal static unsafe wchar_vector_iterator* end(wchar_vector* vector, wchar_vector_iterator* result)
    {
        *(int*)result = *(int*)((nint)vector + 4);
        return result;
    }

    internal static unsafe char* operator_index(wchar_vector* vector, size_t _Pos)
    {
        // Element _Pos lies _Pos*2 bytes past the start, since each char is two bytes; for
        // example, _Pos 3 gives start+6. The address is computed without comparing _Pos to size,
        // so callers must keep _Pos below size.
        return (char*)((int)(_Pos * 2u) + *(int*)vector);
    }

    /// <summary>
    /// The set is a tree whose first word points to a head node and whose second word is the
    /// element count. Both are zeroed before _Buyheadnode runs, so if it throws the set holds no
    /// stray pointer.
    /// </summary>
    internal static unsafe request_set* create(request_set* set)
    {
        *(int*)set = 0;
        *(int*)((nint)set + 4) = 0;
        *(int*)set = (int)_Buyheadnode((request_tree_alloc*)set);
        return set;
    }

    internal static unsafe request_insert_result* insert(request_set* set, request_insert_result* result, request_ptr* _Val)
    {
        // Inserts without a position hint. The result pair holds the iterator and whether a node
        // was added, so a pointer already in the set is not added twice.
        _Insert_nohint((request_tree*)set, result, false, _Val, _Nil_tag);
        return result;
    }

    /// <summary>
    /// The head node stands for the end position, so end copies the tree's first word.
    /// </summary>
    internal static unsafe request_tree_iterator* end(request_tree* tree, request_tree_iterator* result)
    {
        *(int*)result = *(int*)tree;
        return result;
    }

    internal static unsafe request_ptr* operator_arrow(request_tree_iterator* iterator)
    {
        // The stored shared pointer sits 16 bytes into the node, after the links and flag bytes;
        // _Myval uses the same offset.
        return (request_ptr*)(*(int*)iterator + 16);
    }

    internal static unsafe request_tree_iterator* operator_increment(request_tree_iterator* iterator)
    {
        // _Inc moves the iterator in place to the next node in sort order, and the same iterator
        // is returned for chaining.
        _Inc((request_tree_base_iterator*)iterator);
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool operator_ne(request_tree_iterator* iterator, request_tree_iterator* _Right)
    {
        // Two iterators are equal only when they point to the same node.
        return *(int*)iterator != *(int*)_Right;
    }

    internal static unsafe void _Lock(filebuf_t* filebuf)
    {
        // The C file pointer is at offset 80. With no file attached, locking is skipped; _Unlock
        // below reads the same slot.
        _iobuf* file = (_iobuf*)(*(int*)((nint)filebuf + 80));
        if (file != null)
        {
            _lock_file(file);
        }
    }

    internal static unsafe void _Unlock(filebuf_t* filebuf)
    {
        // Unlocks the file that _Lock locked. It is skipped when no file is attached, which keeps
        // the two calls balanced.
        _iobuf* file = (_iobuf*)(*(int*)((nint)filebuf + 80));
        if (file != null)
        {
            _unlock_file(file);
        }
    }

    internal static unsafe int pbackfail(filebuf_t* filebuf, int _Meta)
    {
        // Tries to put _Meta back in three ways. The first way steps gptr back one byte. It needs
        // a byte before gptr, and either _Meta is EOF (-1) or that byte equals _Meta. The byte is
        // compared as unsigned, so byte 0xFF matches _Meta 255.
        if (gptr((streambuf_t*)filebuf) != null && eback((streambuf_t*)filebuf) < gptr((streambuf_t*)filebuf))
        {
            if (_Meta == -1 || (byte)(*(gptr((streambuf_t*)filebuf) - 1)) == _Meta)
            {
                _Gndec((streambuf_t*)filebuf);
                // On success with EOF, 0 is returned instead of -1, so the caller can tell success
                // from failure.
                return _Meta == -1 ? 0 : _Meta;
            }
        }
        // The other two ways need an open file and a real character.
        _iobuf* file = (_iobuf*)(*(int*)((nint)filebuf + 80));
        if (file != null && _Meta != -1)
        {
            // Without a conversion facet (offset 64 is zero), ungetc pushes the character back
            // into the C file itself.
            if (*(int*)((nint)filebuf + 64) == 0 && ungetc((byte)_Meta, file) != -1)
            {
                return _Meta;
            }
            // If ungetc fails or a facet is set, the character goes into the one-byte slot at
            // offset 68. If gptr already points at that slot there is no room, and -1 is returned.
            sbyte* backChar = (sbyte*)((nint)filebuf + 68);
            if (gptr((streambuf_t*)filebuf) != backChar)
            {
                *backChar = (sbyte)_Meta;
                _Set_back(filebuf);
                return _Meta;
            }
            return -1;
        }
        return -1;
    }

    /// <summary>
    /// Hands the buffer to setvbuf. A null buffer with count zero selects one mode, and any other
    /// input selects another. On success the stream buffer is reinitialised from the same file with
    /// _Openfl so that its pointers match the new buffering. With no file, or if setvbuf fails,
    /// null is returned.
    /// </summary>
    internal static unsafe streambuf_t* setbuf(filebuf_t* filebuf, sbyte* _Buffer, long _Count)
    {
        _iobuf* file = (_iobuf*)(*(int*)((nint)filebuf + 80));
        if (file != null)
        {
            int mode;
            if (_Buffer == null && _Count == 0L)
            {
                mode = 4;
            }
            else
            {
                mode = 0;
            }
            if (setvbuf(file, _Buffer, mode, (uint)_Count) == 0)
            {
                _Init(filebuf, (_iobuf*)(*(int*)((nint)filebuf + 80)), filebuf_t._Initfl._Openfl);
                return (streambuf_t*)filebuf;
            }
        }
        return null;
    }

    internal static unsafe void imbue(filebuf_t* filebuf, std.locale* _Loc)
    {
        // Keeps the facet only if it converts. When always_noconv is true, the slot at 64 is
        // cleared, which lets pbackfail use ungetc. Otherwise the facet is stored and the base
        // stream buffer is reinitialised.
        codecvt_t* codecvt = use_facet(_Loc);
        if (always_noconv((std.codecvt_base*)codecvt))
        {
            *(int*)((nint)filebuf + 64) = 0;
        }
        else
        {
            *(int*)((nint)filebuf + 64) = (int)codecvt;
            _Init((streambuf_t*)filebuf);
        }
    }

    internal static unsafe void destroy(node_holder* holder)
    {
        // Frees the block whose address is the holder's first word; no destructor runs on what it
        // holds.
        delete((void*)(*(int*)holder));
    }

    internal static unsafe void destroy(buffer_holder* holder)
    {
        // Frees the buffer whose address is the holder's first word, the same way as the node
        // holder.
        delete((void*)(*(int*)holder));
    }

    /// <summary>
    /// Moves _Right into str. A capacity below 16 means the characters are inline, so size+1 bytes
    /// are copied, which includes the terminator. Example: "hi" with size 2 copies 3 bytes. A
    /// larger capacity means a heap buffer, whose pointer is taken over instead of copied.
    /// </summary>
    internal static unsafe void _Assign_rv(string_t* str, string_t* _Right)
    {
        if ((uint)(*(int*)((nint)_Right + 20)) < 16u)
        {
            uint length = (uint)(*(int*)((nint)_Right + 16) + 1);
            if (length != 0u)
            {
                memmove(str, _Right, length);
            }
        }
        else
        {
            // The heap pointer moves to str. _Right's pointer slot is then cleared so the buffer
            // has a single owner.
            sbyte** target = (sbyte**)str;
            bool assigned = false;
            try
            {
                if (str != null)
                {
                    *(int*)str = *(int*)_Right;
                }
                assigned = true;
            }
            finally
            {
                if (!assigned)
                {
                    delete(target, str);
                }
            }
            *(int*)_Right = 0;
        }
        *(int*)((nint)str + 16) = *(int*)((nint)_Right + 16);
        *(int*)((nint)str + 20) = *(int*)((nint)_Right + 20);
        // _Right's pointer word was cleared above, so resetting it through _Tidy cannot reach the
        // buffer that str now holds.
        _Tidy(_Right, false, 0u);
    }

    internal static unsafe string_t* operator_assign(string_t* str, string_t* _Right)
    {
        // Copy assignment: position 0 and count uint.MaxValue copy the whole of _Right.
        return assign(str, _Right, 0u, uint.MaxValue);
    }

    /// <summary>
    /// The capacity at offset 20 decides where the characters are. At 16 or more, the first word is
    /// a heap pointer; below 16, the characters lie inline from offset 0. Example: capacity 15
    /// gives str itself, and capacity 31 gives the pointer stored there.
    /// </summary>
    internal static unsafe string_iterator* begin(string_t* str, string_iterator* result)
    {
        sbyte* data;
        if (16u <= (uint)(*(int*)((nint)str + 20)))
        {
            data = (sbyte*)(*(int*)str);
        }
        else
        {
            data = (sbyte*)str;
        }
        *(int*)result = (int)data;
        return result;
    }

    /// <summary>
    /// The wide version of the move. The inline limit is 8 chars because each char takes two bytes
    /// of the 16-byte buffer, and the copy length is doubled. Example: size 3 copies (3+1)*2 = 8
    /// bytes.
    /// </summary>
    internal static unsafe void _Assign_rv(wstring_t* str, wstring_t* _Right)
    {
        if ((uint)(*(int*)((nint)_Right + 20)) < 8u)
        {
            uint length = (uint)(*(int*)((nint)_Right + 16) + 1);
            if (length != 0u)
            {
                memmove(str, _Right, length << 1);
            }
        }
        else
        {
            char** target = (char**)str;
            bool assigned = false;
            try
            {
                if (str != null)
                {
                    *(int*)str = *(int*)_Right;
                }
                assigned = true;
            }
            finally
            {
                if (!assigned)
                {
                    delete(target, str);
                }
            }
            *(int*)_Right = 0;
        }
        *(int*)((nint)str + 16) = *(int*)((nint)_Right + 16);
        *(int*)((nint)str + 20) = *(int*)((nint)_Right + 20);
        _Tidy(_Right, false, 0u);
    }

    internal static unsafe wstring_t* operator_assign(wstring_t* str, wstring_t* _Right)
    {
        // Copies all of _Right, from position 0 with count uint.MaxValue.
        return assign(str, _Right, 0u, uint.MaxValue);
    }

    internal static unsafe wchar_allocator* create(wchar_allocator* allocator)
    {
        // The allocator has no state, so creating one only returns the same address.
        return allocator;
    }

    /// <summary>
    /// Sets size and capacity to zero and leaves the buffer bytes as they are; _Al is not read.
    /// </summary>
    internal static unsafe wstring_alloc* create(wstring_alloc* value, wchar_allocator* _Al)
    {
        *(int*)((nint)value + 16) = 0;
        *(int*)((nint)value + 20) = 0;
        return value;
    }

    internal static unsafe wchar_wrap_allocator* get_allocator(wstring_alloc* value, wchar_wrap_allocator* result)
    {
        // Returns result unchanged, because there is no allocator state to copy.
        return result;
    }

    /// <summary>
    /// Exchanges the control-block words, then the object-pointer words. No reference count
    /// changes, because ownership only changes places.
    /// </summary>
    internal static unsafe void swap(request_ptr* pointer, request_ptr* _Other)
    {
        std._Ref_count_base* refCount = (std._Ref_count_base*)(*(int*)((nint)pointer + 4));
        *(int*)((nint)pointer + 4) = *(int*)((nint)_Other + 4);
        *(int*)((nint)_Other + 4) = (int)refCount;
        HttpRequest* target = (HttpRequest*)(*(int*)pointer);
        *(int*)pointer = *(int*)_Other;
        *(int*)_Other = (int)target;
    }

    internal static unsafe request_ptr_base* create(request_ptr_base* pointer)
    {
        *(int*)pointer = 0;
        *(int*)((nint)pointer + 4) = 0;
        return pointer;
    }

    /// <summary>
    /// Clears the destination, then swaps both words with _Right. The destination ends up with
    /// _Right's object and control block, _Right ends up with zeros, and no count changes.
    /// </summary>
    internal static unsafe request_ptr_base* create(request_ptr_base* pointer, request_ptr_base* _Right)
    {
        *(int*)pointer = 0;
        int* refSlot = (int*)((nint)pointer + 4);
        *refSlot = 0;
        if (pointer != _Right)
        {
            std._Ref_count_base* refCount = (std._Ref_count_base*)(*refSlot);
            *refSlot = *(int*)((nint)_Right + 4);
            *(int*)((nint)_Right + 4) = (int)refCount;
            HttpRequest* target = (HttpRequest*)(*(int*)pointer);
            *(int*)pointer = *(int*)_Right;
            *(int*)_Right = (int)target;
        }
        return pointer;
    }

    internal static unsafe HttpRequest* get(request_ptr_base* pointer)
    {
        // Returns the object pointer at offset 0 without a null check.
        return (HttpRequest*)(*(int*)pointer);
    }

    internal static unsafe void _Decref(request_ptr_base* pointer)
    {
        // Releases one reference only when a control block is present at offset 4.
        std._Ref_count_base* refCount = (std._Ref_count_base*)(*(int*)((nint)pointer + 4));
        if (refCount != null)
        {
            _Decref(refCount);
        }
    }

    internal static unsafe size_t size(wchar_vector* vector)
    {
        // The byte distance from start to end, halved, gives the number of chars. Example: 10
        // bytes gives size 5.
        return (uint)(*(int*)((nint)vector + 4) - *(int*)vector >> 1);
    }

    /// <summary>
    /// Moves the end pointer back by _Count chars; _Count 2 lowers it by 4 bytes. Storage stays
    /// allocated, and _Count must not exceed size.
    /// </summary>
    internal static unsafe void _Trim(wchar_vector* vector, size_t _Count)
    {
        *(int*)((nint)vector + 4) = *(int*)((nint)vector + 4) + (int)_Count * -2;
    }

    internal static unsafe void _Tidy(wchar_vector* vector)
    {
        // An unallocated vector is left as it is. Otherwise iterators are orphaned before the
        // storage is freed, and all three words are zeroed so that a second _Tidy does nothing.
        if (*(int*)vector != 0)
        {
            _Orphan_all((std._Container_base0*)vector);
            delete((void*)(*(int*)vector));
            *(int*)vector = 0;
            *(int*)((nint)vector + 4) = 0;
            *(int*)((nint)vector + 8) = 0;
        }
    }

    /// <summary>
    /// Zeroes the three pointer words; _Al is not read.
    /// </summary>
    internal static unsafe wchar_vector_alloc* create(wchar_vector_alloc* value, wchar_allocator* _Al)
    {
        *(int*)value = 0;
        *(int*)((nint)value + 4) = 0;
        *(int*)((nint)value + 8) = 0;
        return value;
    }

    internal static unsafe wchar_wrap_allocator* get_allocator(wchar_vector_alloc* value, wchar_wrap_allocator* result)
    {
        // Returns result unchanged, because there is no allocator state to copy.
        return result;
    }

    /// <summary>
    /// The iterator stores only the element pointer; _Pvector is not kept.
    /// </summary>
    internal static unsafe wchar_vector_iterator* create(wchar_vector_iterator* iterator, char* _Parg, std._Container_base0* _Pvector)
    {
        *(int*)iterator = (int)_Parg;
        return iterator;
    }

    /// <summary>
    /// Moves the iterator back by _Off chars, two bytes each. A negative _Off moves it forward.
    /// </summary>
    internal static unsafe wchar_vector_iterator* operator_subtract_assign(wchar_vector_iterator* iterator, int _Off)
    {
        *(int*)iterator = *(int*)iterator + _Off * -2;
        return iterator;
    }

    /// <summary>
    /// Zeroes the head pointer and count before buying the head node, as the set constructor above
    /// does; _Parg and _Al are not read.
    /// </summary>
    internal static unsafe request_tree* create(request_tree* tree, request_less* _Parg, request_allocator* _Al)
    {
        *(int*)tree = 0;
        *(int*)((nint)tree + 4) = 0;
        *(int*)tree = (int)_Buyheadnode((request_tree_alloc*)tree);
        return tree;
    }

    internal static unsafe request_insert_result* insert(request_tree* tree, request_insert_result* result, request_ptr* _Val)
    {
        // Unhinted insert; a duplicate pointer leaves the tree unchanged and the result's flag
        // false.
        _Insert_nohint(tree, result, false, _Val, _Nil_tag);
        return result;
    }

    internal static unsafe request_tree_bound* lower_bound(request_tree* tree, request_tree_bound* result, request_ptr* _Keyval)
    {
        // The library helper fills result with the first position whose key is not less than
        // _Keyval.
        _Find_lower_bound(tree, result, _Keyval);
        return result;
    }

    /// <summary>
    /// Frees a subtree without rebalancing, and the walk stops at nodes whose byte at offset 13 is
    /// non-zero. For each node it recurses into the link at offset 8, then continues in the loop
    /// down the link at offset 0, so recursion goes down one side only. Before each node is freed,
    /// its stored shared pointer gives up its reference.
    /// </summary>
    internal static unsafe void _Erase(request_tree* tree, request_tree_node* _Rootnode)
    {
        request_tree_node* node = _Rootnode;
        if (*(sbyte*)((nint)_Rootnode + 13) == 0)
        {
            do
            {
                _Erase(tree, (request_tree_node*)(*(int*)((nint)node + 8)));
                node = (request_tree_node*)(*(int*)node);
                // Offset 16 + 4 is the control-block word of the shared pointer stored in the
                // node.
                std._Ref_count_base* refCount = (std._Ref_count_base*)(*(int*)((nint)_Rootnode + 16 + 4));
                if (refCount != null)
                {
                    _Decref(refCount);
                }
                // The next link is read from the node before it is freed, because its fields
                // cannot be read after delete.
                delete(_Rootnode);
                _Rootnode = node;
            }
            while (*(sbyte*)((nint)node + 13) == 0);
        }
    }

    /// <summary>
    /// _Lmost, _Root and _Rmost return the addresses of the head node's words at 0, 4 and 8, the
    /// same link offsets _Erase follows in ordinary nodes.
    /// </summary>
    internal static unsafe request_tree_node** _Lmost(request_tree* tree)
    {
        return (request_tree_node**)(*(int*)tree);
    }

    internal static unsafe request_tree_node** _Rmost(request_tree* tree)
    {
        return (request_tree_node**)(*(int*)tree + 8);
    }

    internal static unsafe request_tree_node** _Root(request_tree* tree)
    {
        return (request_tree_node**)(*(int*)tree + 4);
    }

    internal static unsafe request_allocator* create(request_allocator* allocator)
    {
        return allocator;
    }

    internal static unsafe void destroy(request_tree_alloc* tree)
    {
        // Frees the head node whose address is the first word; nodes hanging from it are not
        // visited.
        delete((void*)(*(int*)tree));
    }

    internal static unsafe request_ptr* _Myval(request_tree_node* _Pnode)
    {
        // Offset 16 is the value position used by operator_arrow and _Erase.
        return (request_ptr*)((nint)_Pnode + 16);
    }

    /// <summary>
    /// Stores the node pointer; _Plist is not kept.
    /// </summary>
    internal static unsafe request_tree_iterator* create(request_tree_iterator* iterator, request_tree_node* _Pnode, request_tree_val* _Plist)
    {
        *(int*)iterator = (int)_Pnode;
        return iterator;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool operator_eq(request_tree_iterator* iterator, request_tree_iterator* _Right)
    {
        return *(int*)iterator == *(int*)_Right;
    }

    /// <summary>
    /// Binds the stream buffer to _File. The byte at 76 records whether _Which is _Openfl, and the
    /// byte at 69 is cleared. After the base buffer is reset, both the get and put areas are
    /// pointed at the file structure's words at 8, 0 and 4, so the stream and the C file share one
    /// buffer position and count. The file pointer, the _Stinit state and an empty conversion slot
    /// are written last.
    /// </summary>
    internal static unsafe void _Init(filebuf_t* filebuf, _iobuf* _File, filebuf_t._Initfl _Which)
    {
        *(sbyte*)((nint)filebuf + 76) = (sbyte)(_Which == filebuf_t._Initfl._Openfl ? 1 : 0);
        *(sbyte*)((nint)filebuf + 69) = 0;
        _Init((streambuf_t*)filebuf);
        if (_File != null)
        {
            sbyte** bufferBase = (sbyte**)((nint)_File + 8);
            int* count = (int*)((nint)_File + 4);
            _Init((streambuf_t*)filebuf, bufferBase, (sbyte**)_File, count, bufferBase, (sbyte**)_File, count);
        }
        *(int*)((nint)filebuf + 80) = (int)_File;
        *(int*)((nint)filebuf + 72) = _Stinit;
        *(int*)((nint)filebuf + 64) = 0;
    }

    /// <summary>
    /// Keeps a facet only if it converts, as imbue does. When always_noconv is true, the slot at 64
    /// is cleared so that pbackfail may use ungetc.
    /// </summary>
    internal static unsafe void _Initcvt(filebuf_t* filebuf, codecvt_t* _Newpcvt)
    {
        if (always_noconv((std.codecvt_base*)_Newpcvt))
        {
            *(int*)((nint)filebuf + 64) = 0;
        }
        else
        {
            *(int*)((nint)filebuf + 64) = (int)_Newpcvt;
            _Init((streambuf_t*)filebuf);
        }
    }

    /// <summary>
    /// If the get area is currently the one-byte putback slot at 68, the saved begin at 56 and
    /// saved end at 60 are restored, with gptr at the saved begin. Otherwise nothing changes.
    /// </summary>
    internal static unsafe void _Reset_back(filebuf_t* filebuf)
    {
        if ((nint)eback((streambuf_t*)filebuf) == (nint)filebuf + 68)
        {
            int savedBack = *(int*)((nint)filebuf + 56);
            setg((streambuf_t*)filebuf, (sbyte*)savedBack, (sbyte*)savedBack, (sbyte*)(*(int*)((nint)filebuf + 60)));
        }
    }

    /// <summary>
    /// Saves the real get area's begin and end at 56 and 60, unless the slot is already in use; a
    /// second putback must not overwrite the saved area with the slot itself. The get area then
    /// becomes the single byte at 68, ending at 69.
    /// </summary>
    internal static unsafe void _Set_back(filebuf_t* filebuf)
    {
        sbyte* backChar = (sbyte*)((nint)filebuf + 68);
        if (eback((streambuf_t*)filebuf) != backChar)
        {
            *(int*)((nint)filebuf + 56) = (int)eback((streambuf_t*)filebuf);
            *(int*)((nint)filebuf + 60) = (int)egptr((streambuf_t*)filebuf);
        }
        setg((streambuf_t*)filebuf, backChar, backChar, (sbyte*)((nint)filebuf + 69));
    }

    /// <summary>
    /// Zeroes the first eight bytes, stores the file position at offset 8 and stores _State at
    /// offset 16, which state reads back.
    /// </summary>
    internal static unsafe fpos_t* create(fpos_t* position, int _State, long _Fileposition)
    {
        *(long*)position = 0L;
        *(long*)((nint)position + 8) = _Fileposition;
        *(int*)((nint)position + 16) = _State;
        return position;
    }

    internal static unsafe int state(fpos_t* position)
    {
        // Returns the conversion state word that create stored at offset 16.
        return *(int*)((nint)position + 16);
    }
}
