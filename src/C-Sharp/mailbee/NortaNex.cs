/*
 * Runs a Windows service that polls a mailbox on a timer, redacts the phrases listed in each
 * message body from its PDF attachments, and sends the results through an outgoing handler.
 * EvleMex.OnStart checks the license, loads the mail configuration, builds the incoming handler
 * and starts the timer. OnTimer then hands control to MessageProcessor.ProcessMessages, which
 * checks each sender against the licensed user count and either calls ProcesData or sends a
 * refusal, deleting the message in both cases. LicenseManager caches the user limit and the trial
 * flag that ProcesData reads. The static forbidShutdown flag is raised around sending and deleting
 * so that OnStop waits for that work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using MailBee.ImapMail;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.ServiceProcess;

using MailBee;
using MailBee.Mime;
using AnnotationEngine.API.Engine;
using AnnotationEngine.API.Phrase;
using AnnotationEngine.Domain.Engine;
using AnnotationEngine.API.Types;
using System.Timers;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.EntityClient;
using NortaNex;
using Holders;
using Logging;
using UserData;

namespace NortaNex
{
    #region LicenseManager
    /// <summary>
    /// Implements methods for validation of the software license.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Set by CheckLicense for user-limited licenses. ProcesData reads it to add trial text to
        /// the reply body and a trial header stamp to each page.
        /// </summary>
        private static bool trialRestrict = false;
        /// <summary>
        /// A value of -1 means not yet computed; getNumUsers fills it and returns the cached value
        /// on later calls.
        /// </summary>
        private static int licenseNumUsers = -1;

        /// <summary>
        /// Validate an application license.
        /// </summary>
        public static void CheckLicense()
        {
            // A non-full license with neither an expiry date nor a user limit leaves this false
            // and is rejected. The expiry date takes precedence: when both are present, only the
            // date is checked and trialRestrict stays false.
            bool validated = false;
            if (!IsFullLicense())
            {
                // Check if time-limited
                if (LicenseHolder.GetCurrent().HasExpiryDate())
                {
                    // If expiry date is present, then validate against date
                    validated = ValidateAgainstExpiryDate();
                }
                else if (LicenseHolder.GetCurrent().HasLimitedUsers())
                {
                    // If users are limited, then validate against the number of users
                    validated = ValidateAgainstLimitedUsers();
                    // Set whatever the user check returned; a failed check still ends in the
                    // exception below.
                    trialRestrict = true;
                }
            }
            else
            {
                validated = true;
            }
            if (! validated)
            {
                throw new ApplicationException(Literals.ValidateLicenseFailed);
            }
        }

        private static bool IsFullLicense()
        {
            return (LicenseHolder.GetCurrent().GetLicenseType() == l.LicenseLevel.Full);
        }
        
        private static bool ValidateAgainstExpiryDate()
        {
            bool validated = false;
            if (LicenseHolder.GetCurrent().HasExpiryDate())
            {
                // Compared against local time; the license passes up to and including the expiry
                // instant itself.
                if (DateTime.Now <= LicenseHolder.GetCurrent().GetExpiryDate())
                    validated = true;
            }
            return validated;
        }

        private static bool ValidateAgainstLimitedUsers()
        {
            bool validated = false;
            if (LicenseHolder.GetCurrent().HasLimitedUsers())
            {
                int maxUsers = LicenseHolder.GetCurrent().GetUsers();
                // Get the number of configured uses, then check agains number of users that have used 
                // this software
                int numLimitedUsers = LicenseHolder.GetCurrent().GetUsedUsers();
                // Equal counts pass: with 5 allowed, 5 used is valid and 6 used fails.
                if (numLimitedUsers <= maxUsers)
                    validated = true;
            }
            return validated;
        }

        public static int getNumUsers()
        {
            // Any non-full license is fixed at 3 users, whatever its own user count. A full
            // license takes the value of the misc entry whose lowercased key equals
            // Tokens.NUM_USERS. When there are no entries at all, the loop never runs and -1 is
            // returned, so the next call computes again.
            if (licenseNumUsers < 0)
            {
                if (!IsFullLicense())
                {
                    licenseNumUsers = 3;
                }
                else
                {
                    foreach (DictionaryEntry entry in LicenseHolder.GetCurrent().GetMiscConfigParams())
                    {
                        string key = entry.Key.ToString();
                        string value = entry.Value.ToString();
                        if (key.ToLower() == Tokens.NUM_USERS)
                        {
                            try
                            {
                                // A non-numeric value throws here and is rewrapped with the
                                // conversion message; the partly built cache keeps its previous
                                // value.
                                licenseNumUsers = Convert.ToInt32(value);
                            }
                            catch (Exception exc)
                            {
                                throw new ApplicationException(string.Format(Literals.FailedToReadLicensedUsers, exc.Message));
                            }
                        }
                        // Runs after every entry, so once any entry has been read, a still-unset
                        // or negative count becomes 0, which ProcessMessages treats as unlimited.
                        // A configured "-5" therefore also means unlimited, and a later matching
                        // key overwrites an earlier one.
                        if (licenseNumUsers < 0)
                            licenseNumUsers = 0;
                    } //foreach
                }
            }

            return licenseNumUsers;
        }    

        /// <summary>
        /// Getter and setter for the trialRestrict property
        /// </summary>
        public static bool TrialRestrict
        {
            get { return trialRestrict; }
            set { trialRestrict = value; }
        }
    }
    #endregion

    #region EmailHandlerRepository
    public static class EmailHandlerRepository
    {
        /// <summary>
        /// Chooses the handler by protocol; callers receive null for any protocol other than IMAP
        /// or POP3.
        /// </summary>
        public static IIncomingEmailHandler NewIncomingHandler(MailServerConfig config)
        {
            IIncomingEmailHandler handler = null;
            if (config.IncomingMailProtocol == MailProtocol.IMAP)
                handler = new ImapEmailHandler(config);
            else if (config.IncomingMailProtocol == MailProtocol.POP3)
                handler = new Pop3EmailHandler(config);

            return handler;
        }

        public static IOutgoingEmailHandler NewOutgoingHandler(MailServerConfig config)
        {
            // Each call gives a new SMTP handler; callers set its Body before sending, so no
            // handler is shared between replies.
            return new SmtpEmailHandler(config);
        }

    }
    #endregion
}

namespace MessageProcessing
{
    internal class MessageProcessor
    {
        /// <summary>
        /// The page cap comes from the configuration on the first ProcessMessages call and is kept
        /// afterwards. -1 means not yet read, and while the loaded value stays negative it is read
        /// again on each call. In ProcesData, a value of 0 or less means no cap.
        /// </summary>
        private int maxPages;

        public MessageProcessor()
        {
            maxPages=-1;
        } //constructor

        /// <summary>
        /// Retrieves every waiting message. If the sender is within the licensed number of users,
        /// the PDF attachments are redacted using the phrases from the message body and sent back;
        /// otherwise the sender is told that the license limit was reached. The message is then deleted.
        /// </summary>
        public void ProcessMessages(IIncomingEmailHandler incomingEmailHandler, MailServerConfig config)
        {
            if (maxPages < 0)
                maxPages = config.MaxPages;
            
            MailMessage message;                       
            try
            {
                // A MailBee failure is rewrapped as ApplicationException, which OnTimer counts
                // toward its consecutive-error limit.
                message = incomingEmailHandler.GetNextMessage();
            }
            catch (MailBeeException exc)
            {
                throw new ApplicationException(string.Format(Literals.FailedToGetNextMessage, exc.Message));
            }
            if (message == null)
                Logger.Log(Literals.DebugNoMessageFound, 4); // vvv log no data found
            // Drains the mailbox: each pass handles one message, removes it, and fetches the next
            // until the handler returns null.
            while (message != null)
            {
                string email = message.From.Email;

                // Check MaxUsers and act accordingly
                bool CanCreateMessage = false;
                // LicenseManager computes this once and caches it, so the lookup costs little for
                // each message.
                int maxUsers = NortaNex.LicenseManager.getNumUsers();     // Can be 0, which means unlimited
                if (maxUsers == 0)
                {
                    Logger.Log(Literals.LicenseCheckUnlimited, 4);
                    CanCreateMessage = true;
                }
                else
                {
                    // Check against DB
                    Logger.Log(string.Format(Literals.LicenseCheckUser, email), 4);
                    using (UserRepository da = new UserRepository())
                    {
                        // RegisterEmail's result alone decides whether this sender is served; the
                        // repository is created and disposed for each message.
                        CanCreateMessage = da.RegisterEmail(maxUsers, email);
                    }
                }
                
                if (CanCreateMessage)
                { 
                    ProcesData(message, config, incomingEmailHandler);
                } 
                else
                {
                    // A refused sender gets an error reply, and the message is still deleted, so
                    // it is not picked up again on the next poll.
                    IOutgoingEmailHandler outgoingEmailHandler = EmailHandlerRepository.NewOutgoingHandler(config);
                    outgoingEmailHandler.Body = string.Format(Literals.OverLicenseLimit);    // Add to GENERAL BODY
                    outgoingEmailHandler.SendError(message);
                    Logger.Log(Literals.OverLicenseLimit, 1);  //  $GENERAL ERROR%
                    Logger.WriteEventLog(Literals.OverLicenseLimit, EventLogEntryType.Error);
                    // Raised only around the delete here, because OnStop waits while it is true;
                    // if the delete throws, OnTimer's catch clears it.
                    EvleMex.forbidShutdown = true;

                    try
                    {
                        incomingEmailHandler.DeleteThisMessage();
                    }
                    catch (MailBeeException exc)
                    {
                        throw new ApplicationException(string.Format(Literals.FailedToDeleteMessage, exc.Message));
                    }
                    EvleMex.forbidShutdown = false;
                }

                try
                {
                    // Each message is disposed before the next fetch, whichever branch handled it.
                    message.Dispose();
                    message = incomingEmailHandler.GetNextMessage();
                }
                catch (MailBeeException exc)
                {
                    throw new ApplicationException(string.Format(Literals.FailedToGetNextMessage, exc.Message));
                }
            } // while

            if (message != null)
                message.Dispose();
        }

        /// <summary>
        /// Builds one reply for a message. Each PDF attachment is loaded into one shared engine,
        /// every page up to the cap is searched for every phrase, matches become redactions,
        /// optional footer and trial header stamps are added, and the produced file is attached to
        /// newMsg. The body collects three strings (disclaimer and trial text, attachment notes,
        /// per-phrase details) that are joined when sending. Any failure is rethrown as
        /// ApplicationException before the send, so the message is not deleted here.
        /// </summary>
        private void ProcesData(MailMessage message, MailServerConfig config, IIncomingEmailHandler incomingEmailHandler)
        {
            ICoordAnnotationEngine engine;
            try
            {
                // One engine serves every attachment of this message; a failed creation or a null
                // result from the cast surfaces later as an error.
                engine = AnnotationEngine.AnnotationEngineRepository.NewHandler(AnnotationEngine.API.Types.FileType.PDF) as ICoordAnnotationEngine;
            }
            catch (Exception exc)
            {
                throw new ApplicationException(string.Format(Literals.FailedToCreateAnnotationEngine, exc.Message));
            }


            Logger.Log(Literals.DebugFoundMessage, 4); // vvv log data found

            using (MailMessage newMsg = new MailMessage())
            {
                string bodyInfo = string.Empty;
                string bodyAttachInfo = string.Empty;
                string bodyDetailInfo = string.Empty;
                // Set when any produced document reports replaced fonts; one note is added to the
                // body for the whole message.
                bool fontsWereChanged = false;

                bodyInfo = Literals.DisclaimerMessage + Tokens.LINEFEED;
                
                if(NortaNex.LicenseManager.TrialRestrict)
                    bodyInfo += Literals.TrialModeMessage + Tokens.LINEFEED;

                string[] phrases;
                try
                {
                    // Each nonblank body line is one phrase; a parse failure is rewrapped before
                    // any attachment is touched.
                    phrases = GetPhrasesFromBody(message);    // Get phrases from the Body into an array
                }
                catch (Exception exc)
                {
                    throw new ApplicationException(string.Format(Literals.FailedParsingBodyIntoPhrases, exc.Message));
                }

                // The count cannot be negative, so this is the case of a message with no
                // attachments.
                if (message.Attachments.Count <= 0)
                    bodyAttachInfo += Literals.NoAttachmentFound + Tokens.LINEFEED;
                else
                {
                    foreach (Attachment attachment in message.Attachments)
                    {
                        // Treated as PDF: the PDF MIME type, or the generic stream type with a
                        // filename ending in the PDF extension, with the extension compared
                        // case-insensitively. Anything else only gets a not-PDF note.
                        if (attachment.ContentType.ToLower() == Tokens.MIME_PDF ||
                            (attachment.ContentType.ToLower() == Tokens.MIME_STREAM 
                                && attachment.Filename.EndsWith(Tokens.EXTENSION_PDF, true, System.Globalization.CultureInfo.InvariantCulture))
                           )
                        {
                            Logger.Log(string.Format(Literals.DebugAttachmentName, attachment.Filename), 4);  // vvv show attachment filename
                            // vvv pdfBytes data streams  
                            byte[] bytes = attachment.GetData();
                            try
                            {
                                engine.LoadFromStream(bytes);
                            }
                            catch (Exception exc)
                            {
                                throw new ApplicationException(string.Format(Literals.FailedLoadFromStream, exc.Message));
                            }
                            
                            // This local shadows the field. It starts as the document's page count
                            // and is cut to this.maxPages when a positive cap is smaller. With 12
                            // pages, cap 5 gives 5 and cap 0 gives 12; with 3 pages, cap 5 gives
                            // 3.
                            int maxPages = 0;
                            try
                            {
                                maxPages = engine.NumberOfPages;
                                if ((this.maxPages>0) && (maxPages > this.maxPages))
                                    maxPages = this.maxPages;
                            }
                            catch (Exception exc)
                            {
                                throw new ApplicationException(string.Format(Literals.FailedNumberOfPages, exc.Message));
                            }
                            // The detail section starts each attachment with its HTML-encoded,
                            // upper-cased filename.
                            bodyDetailInfo += Tokens.HTML_OPER + System.Net.WebUtility.HtmlEncode(attachment.Filename.ToUpper()) + Tokens.HTML_PHRASE_POST;

                            // Create the PageModification object
                            IList<PageModification> modifications = new List<PageModification>();

                            // Pages are numbered from 1, matching the page argument FindExact
                            // receives.
                            for (int pageCounter = 1; pageCounter <= maxPages; pageCounter++)
                            {
                                Logger.Log(string.Format(Literals.DebugPageNumber, pageCounter.ToString()), 3);   // verbose level 2 for each page worked through
                                // Create a new page modification for each page in the attachment.
                                PageModification modification = new PageModification();
                                modification.PageNumber = pageCounter;

                                //fetch phrase engine
                                ICoordPhraseEngine phraser =
                                    AnnotationEngine.AnnotationEngineRepository.NewPhraseHandler(AnnotationEngine.API.Types.FileType.PDF) as
                                    ICoordPhraseEngine;
                                // A fresh phrase engine is used for each page and disposed in the
                                // finally, even when a search throws.
                                try
                                {
                                    // Loop through redaction words, adding any that are found to the PagmeModification
                                    foreach(string phrase in phrases)
                                    {
                                        string processedPhrase = phrase;
                                        string label = string.Empty;
                                        string labelTokens = Tokens.LABEL + Tokens.OPERTOR;
                                        string labelTokensEnd = Tokens.OPERTOR;
                                        // A phrase may carry an inline label: the text between
                                        // Tokens.LABEL plus Tokens.OPERTOR (searched in the
                                        // lowercased phrase) and the next Tokens.OPERTOR. It
                                        // becomes the label. The span from the start token through
                                        // one character at the end token's position is cut out
                                        // before searching. Only the first label counts; without
                                        // an end token, the phrase is searched unchanged.
                                        int pos = processedPhrase.ToLower().IndexOf(labelTokens);
                                        if (pos > -1)                                       // We have a label
                                        {
                                            int posEnd = processedPhrase.IndexOf(labelTokensEnd, pos + labelTokens.Length);
                                            if (posEnd > -1)
                                            { 
                                                label = processedPhrase.Substring(pos+ labelTokens.Length, posEnd - pos - labelTokens.Length);
                                                processedPhrase = processedPhrase.Substring(0, pos) + processedPhrase.Substring(posEnd+1);
                                            }
                                        }
                                        IList<Redaction> list;
                                        try
                                        {
                                            // Searches only the current page. The cast needs the
                                            // concrete PDF engine; an InvalidCastException is
                                            // caught and rewrapped with the page number like any
                                            // search error.
                                            list = phraser.FindExact((PdfAnnotationEngine)engine, processedPhrase, pageCounter);
                                        }
                                        catch (Exception exc)
                                        {
                                            throw new ApplicationException(string.Format(Literals.FailedFindExact, pageCounter.ToString(), exc.Message));
                                        }
                                        // Logs the phrase as written in the body, label text
                                        // included, with the match count.
                                        Logger.Log(string.Format(Literals.DebugPhraseFound, phrase, list.Count.ToString()), 4);
                                        if (list.Count > 0)
                                        {
                                            foreach (Redaction red in list) 
                                            {
                                                // Every match of this phrase on the page gets the
                                                // same label.
                                                if(label!=string.Empty)
                                                    red.Label = label;

                                                modification.Redactions.Add(red);
                                            }

                                            // One of four detail formats is picked: label with
                                            // paragraph marker, label only, paragraph marker only,
                                            // or plain. The marker test uses the raw phrase, while
                                            // the split uses the phrase with the label cut out;
                                            // its first two parts are reported. The plain format
                                            // reports the raw phrase and ends with
                                            // Tokens.HTML_PHRASE_POST rather than a line feed.
                                            if (label != string.Empty && phrase.Contains(Tokens.PARAGRAPH))
                                            {
                                                string[] separators = { Tokens.PARAGRAPH_TOKEN };
                                                string[] splitted = processedPhrase.Split(separators, StringSplitOptions.None);
                                                bodyDetailInfo += string.Format(Literals.PhraseFoundWithPargraphAndReason,
                                                                    System.Net.WebUtility.HtmlEncode(splitted[0]), System.Net.WebUtility.HtmlEncode(splitted[1]),
                                                                    list.Count, pageCounter, System.Net.WebUtility.HtmlEncode(label)) + Tokens.HTML_LINE_FEED;
                                            }
                                            else if (label != string.Empty)
                                                bodyDetailInfo += string.Format(Literals.PhraseFoundWithReason,
                                                    System.Net.WebUtility.HtmlEncode(processedPhrase), list.Count, pageCounter, System.Net.WebUtility.HtmlEncode(label)) + Tokens.HTML_LINE_FEED;
                                            else if (phrase.Contains(Tokens.PARAGRAPH))
                                            {
                                                string[] separators = { Tokens.PARAGRAPH_TOKEN };
                                                string[] splitted = processedPhrase.Split(separators, StringSplitOptions.None);
                                                bodyDetailInfo += string.Format(Literals.PhraseFoundWithParagraph,
                                                                    System.Net.WebUtility.HtmlEncode(splitted[0]), System.Net.WebUtility.HtmlEncode(splitted[1]),
                                                                    list.Count, pageCounter) + Tokens.HTML_LINE_FEED;
                                            }
                                            else
                                                bodyDetailInfo += string.Format(Literals.PhraseFound, System.Net.WebUtility.HtmlEncode(phrase), list.Count, pageCounter) + Tokens.HTML_PHRASE_POST;
                                        }
                                    }
                                }
                                finally
                                {
                                    if (phraser != null)
                                        phraser.Dispose();
                                }

                                // Does the configuration want to override the footer with the email subject?
                                if (config.UseSubjectAsFooter)
                                {
                                    Stamp footer = new Stamp();
                                    // The subject goes into one slot chosen by the lowercased
                                    // footer position. An unrecognized position leaves every slot
                                    // empty, yet the empty footer still counts as a stamp below.
                                    if (config.FooterPosition.ToLower() == Tokens.FOOTER_LEFT)
                                        footer.Left = message.Subject;
                                    else if (config.FooterPosition.ToLower() == Tokens.FOOTER_CENTER)
                                        footer.Middle = message.Subject;
                                    else if (config.FooterPosition.ToLower() == Tokens.FOOTER_RIGHT)
                                        footer.Right = message.Subject;

                                    modification.Footer = footer;
                                }

                                if (NortaNex.LicenseManager.TrialRestrict)
                                {
                                    // Every page of a trial-restricted run gets the trial branding
                                    // centred in its header.
                                    Stamp header = new Stamp();
                                    header.Middle = Literals.TrialBranding;

                                    modification.Header = header;
                                }

                                // There should be at least one redaction or one stamp on each page 
                                if ((modification.Redactions.Count > 0) || (modification.Footer != null) || (modification.Header != null))
                                    modifications.Add(modification);
                            }

                            //Set the PageModifications parameter to the redaction pageModifications list reference.
                            engine.PageModifications = modifications;

                            // Producing, checking the warnings and saving run as one step, and any
                            // failure names the attachment. bytes is reused to hold the produced
                            // document.
                            try
                            {
                                // Process the redactions and stamps.
                                engine.ProduceDocument();
                                // Remember whether fonts had to be replaced
                                if (engine.Warnings.Contains(Tokens.REPLACED_FONTS))
                                    fontsWereChanged = true;
                                
                                // Get a stream of the new document to save as an attachment.
                                bytes = engine.SaveToStream();
                            }
                            catch (Exception exc)
                            {
                                throw new ApplicationException(string.Format(Literals.FailedProduceDocument, attachment.Filename,  exc.Message));
                            }

                            try
                            {
                                // The suffix goes before the original extension: "report.pdf"
                                // becomes "report" + Literals.FileNameSuffix + ".pdf".
                                string filename = Path.GetFileNameWithoutExtension(attachment.Filename) + Literals.FileNameSuffix
                                    + Path.GetExtension(attachment.Filename);
                                // Attached with the original content type and Base64 transfer
                                // encoding, so the reply keeps the sender's MIME type.
                                newMsg.Attachments.Add( bytes, // attachment byte stream
                                                        filename, // new attachment name
                                                        string.Empty,
                                                        attachment.ContentType,
                                                        null,
                                                        NewAttachmentOptions.None,
                                                        MailTransferEncoding.Base64);
                            }
                            catch (MailBeeInvalidArgumentException exc)
                            {
                                throw new ApplicationException(string.Format(Literals.FailedAttachToNewMessage, exc.Message));
                            }
                        }
                        else
                        {
                            // A non-PDF attachment is only reported in the body and not attached
                            // to the reply.
                            bodyAttachInfo += Tokens.HTML_ERROR + string.Format(Literals.AttachmentIsNotPdf, System.Net.WebUtility.HtmlEncode(attachment.Filename.ToUpper()))  + Tokens.HTML_STOP;
                        }
                    }
                } // if-else Attachments

                // Added once, after all attachments, however many documents needed font
                // replacement.
                if(fontsWereChanged)
                    bodyAttachInfo += Literals.FontsWereReplaced + Tokens.HTML_LINE_FEED;

                // Raised here and cleared only after the using block, so OnStop waits through both
                // the send and the delete; if either throws, OnTimer clears it.
                EvleMex.forbidShutdown = true;
                IOutgoingEmailHandler outgoingEmailHandler = EmailHandlerRepository.NewOutgoingHandler(config);
                // Body order: disclaimer and trial text, attachment notes, a line break, then the
                // per-phrase details.
                outgoingEmailHandler.Body = bodyInfo + bodyAttachInfo + Tokens.HTML_LINE_FEED + bodyDetailInfo;
                try
                {
                    // newMsg carries only the produced attachments; the incoming message is passed
                    // alongside it.
                    outgoingEmailHandler.Send(newMsg, message);
                }
                catch (MailBeeException exc)
                {
                    throw new ApplicationException(string.Format(Literals.FailedSendingNewMessage, exc.Message));
                }

                try
                {
                    // Deleted only after a successful send, so a failed send leaves the message in
                    // the mailbox.
                    incomingEmailHandler.DeleteThisMessage();
                }
                catch (MailBeeException exc)
                {
                    throw new ApplicationException(string.Format(Literals.FailedToDeleteMessage, exc.Message));
                }
            } // using    

            EvleMex.forbidShutdown = false;

        }

        /// <summary>
        /// Retrieve phrases from the email content
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private string[] GetPhrasesFromBody(MailMessage message)
        {
            // Splits the plain-text body on Tokens.LINEFEED and drops empty entries, so blank
            // lines give no phrases and an empty body gives an empty array. Whitespace is not
            // trimmed, so spaces on a line belong to its phrase.
            string PhrasesInBody = message.BodyPlainText;
            string[] Separator = { Tokens.LINEFEED };
            return  PhrasesInBody.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}

namespace NortaNex
{
    /// <summary>
    /// Service class that provides way to read commands from mail, processes them and sends results back.
    /// </summary>
    public class EvleMex : ServiceBase
    {
        private IContainer components;

        private EventLog eventLogger = null;

        private MailServerConfig     mailConfig          = null;
        private IIncomingEmailHandler incomingEmailHandler = null;
        private Timer timer                                = null;
        /// <summary>
        /// Shared by all the code that sends or deletes mail; OnStop keeps sleeping while it is
        /// true.
        /// </summary>
        public static bool forbidShutdown                  = false;
        /// <summary>
        /// Set by OnStop so that OnTimer's finally does not turn the timer back on after a stop.
        /// </summary>
        private bool stopped                               = false;
        /// <summary>
        /// Counts failed polls in a row; a successful poll or the error reply at maxErrors resets
        /// it.
        /// </summary>
        private int consecutiveErrors;
        private int maxErrors;
        private MessageProcessing.MessageProcessor     _pdfRetrieverEditor;


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {          

            this.eventLogger = new EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLogger)).BeginInit();
            // 
            // EvleMex
            // 
            this.ServiceName = Tokens.SERVICE_NAME;
            ((System.ComponentModel.ISupportInitialize)(this.eventLogger)).EndInit();

        }

        public EvleMex()
        {
            // Three failed polls in a row trigger the error reply to the sender of the first
            // waiting message.
            maxErrors = 3;
            InitializeComponent();

            // One processor is kept for the service's lifetime, so its page cap is read once.
            _pdfRetrieverEditor = new MessageProcessing.MessageProcessor();
        }

        /// <summary>
        /// Invoked when service is started.
        /// Performs all the initialization and checks.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            try
            {
                // A license failure is logged to both the file and the event log and rethrown, so
                // the service does not start.
                LicenseManager.CheckLicense();
            }
            catch (ApplicationException)
            {
                Logger.Log(Literals.ValidateLicenseFailed, 1);
                Logger.WriteEventLog(Literals.ValidateLicenseFailed, EventLogEntryType.Error);
                throw new ApplicationException(Literals.ValidateLicenseFailed);
            }

            try
            {                
                // A configuration failure is handled the same way: logged twice and rethrown to
                // stop the start.
                mailConfig = new MailServerConfig(true);
            }
            catch (Exception exc)
            {
                Logger.Log(string.Format(Literals.FailedToLoadConfig, exc.Message), 1);
                Logger.WriteEventLog(string.Format(Literals.FailedToLoadConfig, exc.Message), EventLogEntryType.Error);
                throw new ApplicationException(string.Format(Literals.FailedToLoadConfig, exc.Message));
            }


            // Created once and reused by every poll.
            incomingEmailHandler = EmailHandlerRepository.NewIncomingHandler(mailConfig);


            try
            {
                // Initialize the timer using the polling interval from the maila accounts
                timer = new System.Timers.Timer();
                timer.Elapsed += new ElapsedEventHandler(OnTimer);
                // PollingInterval is in seconds: 60 becomes 60000 ms. A zero or negative result
                // makes the Interval setter throw ArgumentException, which is caught below.
                timer.Interval = mailConfig.PollingInterval * 1000;
                timer.Enabled = true;
            }
            catch (ArgumentException exc)
            {
                Logger.Log(string.Format(Literals.FailedToStartTimer, exc.Message), 1);
                Logger.WriteEventLog(string.Format(Literals.FailedToStartTimer, exc.Message), EventLogEntryType.Error);
                throw new ApplicationException(string.Format(Literals.FailedToStartTimer, exc.Message));
            }


        }

        /// <summary>
        /// Invoked by the timer, actually performs the request
        /// processing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void OnTimer(object sender, ElapsedEventArgs args)
        {
            // Turn off the timer
            timer.Enabled = false;

            // The timer is switched off before this, so no new interval starts while a poll runs.
            Logger.Log(Literals.TimerTriggered, 4);

            // Perform task, and ensure that we re-enable the timer afterwards unless the service stopped
            try
            {
                // This method checks the messages and replies when required
                _pdfRetrieverEditor.ProcessMessages(incomingEmailHandler, mailConfig);
                // Reached only when the whole mailbox was drained without an exception.
                consecutiveErrors = 0;
            }
            catch (Exception exc)
            {
                // Clears the flag that the failing step may have left set, so OnStop is not kept
                // waiting.
                forbidShutdown = false;
                consecutiveErrors++;
                Logger.Log(string.Format(Literals.GeneralError, consecutiveErrors.ToString(), exc.Message), 2);
                Logger.WriteEventLog(string.Format(Literals.GeneralError, consecutiveErrors.ToString(), exc.Message), EventLogEntryType.Warning);

                // At the third failure in a row, the first waiting message gets the error text, is
                // logged and deleted, and the count restarts so later polls can go on to the rest.
                if (consecutiveErrors >= maxErrors)
                {
                    using (MailMessage message = incomingEmailHandler.GetNextMessage())
                    {
                        if (message != null)
                        {
                            IOutgoingEmailHandler outgoingEmailHandler = EmailHandlerRepository.NewOutgoingHandler(mailConfig);
                            outgoingEmailHandler.Body = string.Format(Literals.UnrecoverableErrorUserMessage, exc.Message);    // Add to GENERAL BODY
                            outgoingEmailHandler.SendError(message);
                            Logger.Log(string.Format(Literals.ReportUnrecoverableError, message.From.AsString, exc.Message), 1);  //  $GENERAL ERROR%
                            Logger.WriteEventLog(string.Format(Literals.ReportUnrecoverableError, message.From.AsString, exc.Message), EventLogEntryType.Error);  //  $GENERAL ERROR%
                            incomingEmailHandler.DeleteThisMessage();
                        }
                    }
                    consecutiveErrors = 0;
                }

            }
            finally
            {
                // Runs on every path, so the timer resumes after success or failure unless OnStop
                // has set stopped.
                timer.Enabled = !stopped;
            }
        }

        protected override void OnStop()
        {

            
            // Stop the timer
            stopped = true;
            timer.Enabled = false;

            // Give any spawned processes some time 
            // to finish
            int maxWaitCycles = 100;
            int sleepMilliseconds = 100;
            // Waits at most 100 cycles of 100 ms, that is 10 seconds, while forbidShutdown is set,
            // then returns whether or not the work has finished.
            for (int counter = 0; forbidShutdown && (counter < maxWaitCycles); counter++)
                System.Threading.Thread.Sleep(sleepMilliseconds);	
        }
    }
}
