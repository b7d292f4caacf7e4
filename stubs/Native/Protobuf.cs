/*
 * Plain stand-in (not rebuilt) for the protobuf runtime types that the bridge helpers in
 * Module1*.cs reach by byte offset: the repeated-field base, its iterator and the
 * renamed repeated-field types. Each is an empty unmanaged value type, so that pointers to it are
 * legal; the protobuf runtime of the native engine is absent here.
 */
namespace google.protobuf
{
    internal struct lo { }
    internal struct lp { }
    internal struct ls { }
}

namespace google.protobuf.@internal
{
    internal struct RepeatedPtrFieldBase { }
    internal struct yu { }
}
