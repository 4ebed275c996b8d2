/*
 * Wraps two calls to LicenseKeyProvider.jj, made under its shared hs lock, that pass caller bytes
 * with different trailing flags. VerifyPayload reports whether jj returned non-null.
 * TransformPayload returns whatever the static payload field holds once jj finishes.
 */
using System;
using Licensing;
using Metadata;

namespace Encryption
{
    internal class SignatureCodec
    {
        internal static byte[] payload;

        public static bool VerifyPayload(byte[] bytes)
        {
            lock (LicenseKeyProvider.hs)
            {
                if (new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, false, false, false, "", "", bytes, false, true, false) != null)
                    return true;
                return false;
            }
        }

        public static byte[] TransformPayload(byte[] bytes)
        {
            // Reset before the call, so a call that never assigns payload returns an empty array
            // instead of the previous result.
            payload = new byte[0];
            lock (LicenseKeyProvider.hs)
            {
                new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, false, false, false, "", "", bytes, false, false, true);
            }
            return payload;
        }

        static SignatureCodec()
        {
            payload = new byte[0];
        }
    }
}
