/*
 * A thin forwarder: BuildMessage passes its six flags, in the same order, to LicenseKeyProvider.jt
 * and returns jt's string unchanged.
 */
using Licensing;

namespace MessageFormatting
{
    internal class MessageBuilder
    {
        public static string BuildMessage(bool forceSendEmailYes, bool neverSendEmail, bool forceTrialYes,
            bool forceTrialNo, bool forceExpiredLicense, bool forceExpiredTrial)
        {
            return LicenseKeyProvider.jt(forceSendEmailYes, neverSendEmail, forceTrialYes,
                forceTrialNo, forceExpiredLicense, forceExpiredTrial);
        }
    }
}
