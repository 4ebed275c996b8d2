using System.ComponentModel;
using System.Data.Common;
using System.ServiceProcess;
using System.Text;
using MailBee;
using System.Security.Policy;

namespace Bootstrap2
{
    [LicenseProvider(typeof(Licensing.LicenseKeyProvider))]
    internal static class ServiceLauncher
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            { 
                ServiceBase[] servicesToRun;
                
                License license = System.ComponentModel.LicenseManager.Validate(typeof(ServiceLauncher), null);
                servicesToRun = new ServiceBase[] { new NortaNex.EvleMex() };
                ServiceBase.Run(servicesToRun);
            }
        }
    }
}

namespace NortaNex
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Literals
    {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Literals()
        {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("NortaNex.Literals", typeof(Literals).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }


        internal static string AttachmentIsNotPdf {
            get {
                return ResourceManager.GetString("AttachmentIsNotPdf", resourceCulture);
            }
        }

        internal static string DebugAttachmentName {
            get {
                return ResourceManager.GetString("DebugAttachmentName", resourceCulture);
            }
        }

        internal static string DebugFailedEventLogCreate {
            get {
                return ResourceManager.GetString("DebugFailedEventLogCreate", resourceCulture);
            }
        }

        internal static string DebugFoundMessage {
            get {
                return ResourceManager.GetString("DebugFoundMessage", resourceCulture);
            }
        }

        internal static string DebugNoMessageFound {
            get {
                return ResourceManager.GetString("DebugNoMessageFound", resourceCulture);
            }
        }

        internal static string DebugPageNumber {
            get {
                return ResourceManager.GetString("DebugPageNumber", resourceCulture);
            }
        }

        internal static string DebugPhraseFound {
            get {
                return ResourceManager.GetString("DebugPhraseFound", resourceCulture);
            }
        }

        internal static string DisclaimerMessage {
            get {
                return ResourceManager.GetString("DisclaimerMessage", resourceCulture);
            }
        }

        internal static string ErrorSubject {
            get {
                return ResourceManager.GetString("ErrorSubject", resourceCulture);
            }
        }

        internal static string FailedAttachToNewMessage {
            get {
                return ResourceManager.GetString("FailedAttachToNewMessage", resourceCulture);
            }
        }

        internal static string FailedCheckingMessages {
            get {
                return ResourceManager.GetString("FailedCheckingMessages", resourceCulture);
            }
        }

        internal static string FailedFindExact {
            get {
                return ResourceManager.GetString("FailedFindExact", resourceCulture);
            }
        }

        internal static string FailedLoadFromStream {
            get {
                return ResourceManager.GetString("FailedLoadFromStream", resourceCulture);
            }
        }

        internal static string FailedNumberOfPages {
            get {
                return ResourceManager.GetString("FailedNumberOfPages", resourceCulture);
            }
        }

        internal static string FailedParsingBodyIntoPhrases {
            get {
                return ResourceManager.GetString("FailedParsingBodyIntoPhrases", resourceCulture);
            }
        }

        internal static string FailedProduceDocument {
            get {
                return ResourceManager.GetString("FailedProduceDocument", resourceCulture);
            }
        }

        internal static string FailedSendingNewMessage {
            get {
                return ResourceManager.GetString("FailedSendingNewMessage", resourceCulture);
            }
        }

        internal static string FailedToCreateAnnotationEngine {
            get {
                return ResourceManager.GetString("FailedToCreateAnnotationEngine", resourceCulture);
            }
        }

        internal static string FailedToDeleteMessage {
            get {
                return ResourceManager.GetString("FailedToDeleteMessage", resourceCulture);
            }
        }

        internal static string FailedToGetNextMessage {
            get {
                return ResourceManager.GetString("FailedToGetNextMessage", resourceCulture);
            }
        }

        internal static string FailedToLoadConfig {
            get {
                return ResourceManager.GetString("FailedToLoadConfig", resourceCulture);
            }
        }

        internal static string FailedToReadLicensedUsers {
            get {
                return ResourceManager.GetString("FailedToReadLicensedUsers", resourceCulture);
            }
        }

        internal static string FailedToStartTimer {
            get {
                return ResourceManager.GetString("FailedToStartTimer", resourceCulture);
            }
        }

        internal static string FileNameSuffix {
            get {
                return ResourceManager.GetString("FileNameSuffix", resourceCulture);
            }
        }

        internal static string FontsWereReplaced {
            get {
                return ResourceManager.GetString("FontsWereReplaced", resourceCulture);
            }
        }

        internal static string GeneralError {
            get {
                return ResourceManager.GetString("GeneralError", resourceCulture);
            }
        }

        internal static string LicenseCheckUnlimited {
            get {
                return ResourceManager.GetString("LicenseCheckUnlimited", resourceCulture);
            }
        }

        internal static string LicenseCheckUser {
            get {
                return ResourceManager.GetString("LicenseCheckUser", resourceCulture);
            }
        }

        internal static string LogAppStarted {
            get {
                return ResourceManager.GetString("LogAppStarted", resourceCulture);
            }
        }

        internal static string NoAttachmentFound {
            get {
                return ResourceManager.GetString("NoAttachmentFound", resourceCulture);
            }
        }

        internal static string OverLicenseLimit {
            get {
                return ResourceManager.GetString("OverLicenseLimit", resourceCulture);
            }
        }

        internal static string PhraseFound {
            get {
                return ResourceManager.GetString("PhraseFound", resourceCulture);
            }
        }

        internal static string PhraseFoundWithParagraph {
            get {
                return ResourceManager.GetString("PhraseFoundWithParagraph", resourceCulture);
            }
        }

        internal static string PhraseFoundWithPargraphAndReason {
            get {
                return ResourceManager.GetString("PhraseFoundWithPargraphAndReason", resourceCulture);
            }
        }

        internal static string PhraseFoundWithReason {
            get {
                return ResourceManager.GetString("PhraseFoundWithReason", resourceCulture);
            }
        }

        internal static string PhrasePosLargerThanStringLength {
            get {
                return ResourceManager.GetString("PhrasePosLargerThanStringLength", resourceCulture);
            }
        }

        internal static string ReportUnrecoverableError {
            get {
                return ResourceManager.GetString("ReportUnrecoverableError", resourceCulture);
            }
        }

        internal static string SubjectPrefix {
            get {
                return ResourceManager.GetString("SubjectPrefix", resourceCulture);
            }
        }

        internal static string TimerTriggered {
            get {
                return ResourceManager.GetString("TimerTriggered", resourceCulture);
            }
        }

        internal static string TrialBranding {
            get {
                return ResourceManager.GetString("TrialBranding", resourceCulture);
            }
        }

        internal static string TrialModeMessage {
            get {
                return ResourceManager.GetString("TrialModeMessage", resourceCulture);
            }
        }

        internal static string UnrecoverableErrorUserMessage {
            get {
                return ResourceManager.GetString("UnrecoverableErrorUserMessage", resourceCulture);
            }
        }

        internal static string ValidateLicenseFailed {
            get {
                return ResourceManager.GetString("ValidateLicenseFailed", resourceCulture);
            }
        }
    }
}
