/*
 * Plain stand-in (not rebuilt) for the C++ runtime and standard library types that the bridge
 * helpers in Module1*.cs reach by byte offset: the STL templates with the arity the
 * helpers name them by, the library types named by short codes, the C runtime FILE structure
 * and the C++/CLI marshalling buffer. Each is an empty unmanaged value type, so that pointers to
 * it are legal; the native layouts are not rebuilt, and the native engine that owns these
 * objects is absent here.
 */

// The C runtime FILE structure.
internal struct _iobuf { }

namespace std
{
    // Library templates named in Module1.cs.
    internal struct basic_string<TElem, TTraits, TAlloc> { }
    internal struct char_traits<T> { }
    internal struct allocator<T> { }
    internal struct _String_iterator<T> { }
    internal struct _String_val<T> { }
    internal struct _String_alloc<T> { }
    internal struct _Wrap_alloc<T> { }
    internal struct vector<T, TAlloc> { }
    internal struct _Vector_alloc<T> { }
    internal struct _Vector_iterator<T> { }
    internal struct shared_ptr<T> { }
    internal struct _Ptr_base<T> { }
    internal struct set<T> { }
    internal struct _Tree<T> { }
    internal struct _Tree_node<T> { }
    internal struct _Tree_iterator<T> { }
    internal struct _Tree_unchecked_const_iterator<T> { }
    internal struct _Tree_find_result<T> { }
    internal struct _Tree_alloc<T> { }
    internal struct _Tree_val<T> { }
    internal struct pair<T1, T2> { }
    internal struct less<T> { }
    internal struct basic_filebuf<TElem, TTraits>
    {
        internal enum _Initfl
        {
            _Openfl
        }
    }
    internal struct basic_streambuf<TElem, TTraits> { }
    internal struct basic_ifstream<TElem, TTraits> { }
    internal struct basic_ios<TElem, TTraits> { }
    internal struct codecvt<TIn, TOut, TState> { }
    internal struct fpos<TState> { }

    // Library types named in Module1.cs.
    internal struct mbstate_t { }
    internal struct _Node_holder { }
    internal struct _Buffer_holder { }
    internal struct _Ref_count_base { }
    internal struct _Container_base0 { }
    internal struct locale { }
    internal struct codecvt_base { }
    internal struct _Nil { }

    // Library types named by short codes in Module1.SyncerMessages.cs and
    // Module1.BridgeMessages.cs.
    internal struct ve { }
    internal struct xm { }
    internal struct xn { }
    internal struct xo { }
    internal struct xp { }
    internal struct yf { }
    internal struct yj { }
    internal struct yk { }
    internal struct yl { }
    internal struct ym { }
    internal struct yn { }
    internal struct yo { }
    internal struct yp { }
    internal struct yv { }
    internal struct yw { }
    internal struct yx { }
    internal struct yy { }
    internal struct yz { }
    internal struct za { }
    internal struct zb { }
    internal struct zc { }
    internal struct zd { }
    internal struct ze { }
    internal struct zf { }
    internal struct zg { }
    internal struct zi { }
    internal struct zj { }
    internal struct zk { }
    internal struct zl { }
    internal struct zm { }
    internal struct zn { }
    internal struct zp { }
    internal struct zr { }
    internal struct zs { }
    internal struct zx { }
    internal struct zy { }
    internal struct zz { }
    internal struct aaa { }
    internal struct aab { }
    internal struct aac { }
    internal struct aad { }
    internal struct aae { }
    internal struct aaf { }
    internal struct aag { }
    internal struct aai { }
    internal struct aaj { }
    internal struct aak { }
    internal struct aal { }
    internal struct aam { }
    internal struct aan { }
    internal struct aao { }
    internal struct aap { }
    internal struct aaq { }
    internal struct aar { }
    internal struct aat { }
}

namespace msclr.interop.details
{
    // The C++/CLI marshalling buffer.
    internal struct char_buffer<TChar> { }
}
