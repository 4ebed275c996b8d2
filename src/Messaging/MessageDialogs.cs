/*
 * Shows the trial and expiry notices and runs status and key checks through LicenseKeyProvider.jj
 * under the shared hs lock. The status queries clear statusText, call jj, set all three levels on
 * LicenseHolder's current record to Checked, and return statusText as jj left it. ValidateKey sets
 * the three levels to Registered only when jj returns non-null.
 */
using System;
using Holders;
using Licensing;
using Metadata;

namespace Messaging
{
    internal class MessageDialogs
    {
        internal static string statusText;

        /// <summary>
        /// Both notices return false unconditionally once the message has been shown.
        /// </summary>
        public static bool ShowTrialNotice()
        {
            LicenseKeyProvider.ShowMessage(d.StringHelper.ew(13948));
            return false;
        }

        public static bool ShowExpiredNotice()
        {
            LicenseKeyProvider.ShowMessage(d.StringHelper.ew(14080));
            return false;
        }

        public static string QueryStatus()
        {
            lock (LicenseKeyProvider.hs)
            {
                // Cleared inside the lock before jj runs, so text left by an earlier query is not
                // returned.
                statusText = "";
                new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, false, true, false, "", "", null, false, false, false);
                // Runs only if jj returns normally; if jj throws, the levels stay untouched and
                // the exception propagates after the lock is released.
                LicenseHolder.GetCurrent().SetPrimaryLevel(l.LicenseLevel.Checked);
                LicenseHolder.GetCurrent().SetSecondaryLevel(l.LicenseLevel.Checked);
                LicenseHolder.GetCurrent().SetTertiaryLevel(l.LicenseLevel.Checked);
                return statusText;
            }
        }

        /// <summary>
        /// Works like QueryStatus, except that jt builds a string from the six flags and that
        /// string takes the place of the first empty string argument to jj.
        /// </summary>
        public static string QueryStatusWithFlags(bool forceSendEmailYes, bool neverSendEmail, bool forceTrialYes,
            bool forceTrialNo, bool forceExpiredLicense, bool forceExpiredTrial)
        {
            lock (LicenseKeyProvider.hs)
            {
                statusText = "";
                new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, false, true, false,
                    LicenseKeyProvider.jt(forceSendEmailYes, neverSendEmail, forceTrialYes, forceTrialNo, forceExpiredLicense, forceExpiredTrial),
                    "", null, false, false, false);
                LicenseHolder.GetCurrent().SetPrimaryLevel(l.LicenseLevel.Checked);
                LicenseHolder.GetCurrent().SetSecondaryLevel(l.LicenseLevel.Checked);
                LicenseHolder.GetCurrent().SetTertiaryLevel(l.LicenseLevel.Checked);
                return statusText;
            }
        }

        /// <summary>
        /// On a null result from jj, the levels are left as they were and false is returned.
        /// </summary>
        public static bool ValidateKey(string key)
        {
            lock (LicenseKeyProvider.hs)
            {
                if (new LicenseKeyProvider().jj(null, Type.GetTypeFromHandle(TokenResolver.GetTypeHandle(33554492)), null,
                    true, false, false, true, key, "", null, false, false, false) != null)
                {
                    LicenseHolder.GetCurrent().SetPrimaryLevel(l.LicenseLevel.Registered);
                    LicenseHolder.GetCurrent().SetSecondaryLevel(l.LicenseLevel.Registered);
                    LicenseHolder.GetCurrent().SetTertiaryLevel(l.LicenseLevel.Registered);
                    return true;
                }
                return false;
            }
        }

        static MessageDialogs()
        {
            statusText = "";
        }
    }
}
