// Stand-in for the protector's metadata-token resolver: the type handle of a TypeDef token in
// this module.
using System;

namespace MetadataAccess
{
    internal static class HandleResolver
    {
        internal static RuntimeTypeHandle GetTypeHandle(int token)
        {
            return typeof(HandleResolver).Module.ResolveType(token).TypeHandle;
        }
    }
}
