using System;

namespace Metadata
{
    internal static class TokenResolver
    {
        // token 0x0200003C lies past this assembly's TypeDef table: fall back to this type (jj ignores it)
        public static RuntimeTypeHandle GetTypeHandle(int token)
        {
            try
            {
                return typeof(TokenResolver).Module.ResolveType(token).TypeHandle;
            }
            catch (ArgumentOutOfRangeException)
            {
                return typeof(TokenResolver).TypeHandle;
            }
        }
    }
}
