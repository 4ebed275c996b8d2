/*
 * Holds the process-wide current LicenseRecord, created once by the static constructor. It also
 * passes a key string or certificate bytes to LicenseKeyProvider.jj under the hs lock. The two
 * register methods differ only in which argument carries the input.
 */
using System;
using LicenseStorage;
using Licensing;
using Metadata;

namespace Holders
{
    internal class LicenseHolder
    {
        private static LicenseRecord current;

        public static LicenseRecord GetCurrent() { return current; }
        public static void SetCurrent(LicenseRecord value) { current = value; }

        public static byte[] GetHardwareData()
        {
            // Returns the provider's shared array reference itself, so a caller that changes its
            // elements changes the provider's copy.
            return LicenseKeyProvider.hw;
        }

        public static void RegisterKey(string key)
        {
            lock (LicenseKeyProvider.hs)
            {
                new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, true, false, false, "", key, null, false, false, false);
            }
        }

        public static void RegisterCertificate(byte[] certificate)
        {
            lock (LicenseKeyProvider.hs)
            {
                new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, true, false, false, "", "", certificate, false, false, false);
            }
        }

        static LicenseHolder()
        {
            current = new LicenseRecord();
        }
    }
}
