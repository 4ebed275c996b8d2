/*
 * Reads and answers the service's mail: two incoming handlers fetch the oldest message over POP3
 * or IMAP and later delete it, and an outgoing handler sends HTML replies over SMTP. Each fetch,
 * delete and send opens its own connection from the MailServerConfig settings and disconnects
 * before returning. A caller reads with GetNextMessage and then removes that same message with
 * DeleteThisMessage: the POP3 handler finds it again as index 0, and the IMAP handler uses the UID
 * it kept. For each server the user and password are passed only when its authentication setting
 * is Auto.
 */
using System.Collections.Generic;
using MailBee.ImapMail;
using MailBee.Mime;
using MailBee.Pop3Mail;
using MailBee.SmtpMail;
using MailKit;
using MimeKit;

namespace NortaNex
{
    /// <summary>
    /// Reads the service's mailbox over POP3: the oldest message first, one connection per call.
    /// </summary>
    public class Pop3EmailHandler : IIncomingEmailHandler
    {
        private readonly MailServerConfig config;

        public Pop3EmailHandler(MailServerConfig config)
        {
            this.config = config;
        }

        public MailMessage GetNextMessage()
        {
            using (Pop3 pop = Open())
            {
                // An empty mailbox yields null instead of an exception, which tells the caller
                // there is nothing to process.
                MailMessage message = pop.Count > 0 ? new MailMessage(pop.GetMessage(0)) : null;
                pop.Disconnect();
                return message;
            }
        }

        public bool DeleteThisMessage()
        {
            using (Pop3 pop = Open())
            {
                // Index 0 is the message GetNextMessage read, since both take index 0; POP3
                // applies a deletion only when the session ends, which the Disconnect below does.
                pop.Delete(0);
                pop.Disconnect();
            }
            // Only true is returned; connection or server failures arrive as exceptions.
            return true;
        }

        private Pop3 Open()
        {
            Pop3 pop = new Pop3();
            try
            {
                // Any setting other than Auto passes a null user, and the client then connects
                // without logging in.
                pop.Connect(config.IncomingMailServer, config.IncomingMailPort,
                    config.IncomingMailAuthentication == IncomingMailServerAuthenticationType.Auto ? config.IncomingMailUser : null, config.IncomingMailPassword);
            }
            catch
            {
                // The caller's using never receives a client whose connect failed, so it is
                // disposed here before rethrowing; on success the caller owns it.
                pop.Dispose();
                throw;
            }
            return pop;
        }
    }

    /// <summary>
    /// Reads the service's INBOX over IMAP: the oldest message first, deleted by its UID.
    /// </summary>
    public class ImapEmailHandler : IIncomingEmailHandler
    {
        private readonly MailServerConfig config;
        /// <summary>
        /// Set by the last GetNextMessage that found a message; DeleteThisMessage reuses it on a
        /// new connection, which works because an IMAP UID keeps naming the same message while the
        /// mailbox keeps its UIDVALIDITY.
        /// </summary>
        private UniqueId uid;

        public ImapEmailHandler(MailServerConfig config)
        {
            this.config = config;
        }

        public MailMessage GetNextMessage()
        {
            using (Imap imap = new Imap())
            {
                IList<UniqueId> uids = Open(imap);
                MailMessage message = null;
                if (uids.Count > 0)
                {
                    uid = uids[0];
                    message = new MailMessage(imap.GetMessage(uid));
                }
                imap.Disconnect();
                return message;
            }
        }

        public bool DeleteThisMessage()
        {
            using (Imap imap = new Imap())
            {
                // The UID list is not needed here, but opening the inbox selects the folder so
                // Delete can act on it.
                Open(imap);
                imap.Delete(uid);
                imap.Disconnect();
            }
            return true;
        }

        private IList<UniqueId> Open(Imap imap)
        {
            // No try here: the Imap object belongs to the caller's using, which disposes it if
            // Connect throws.
            imap.Connect(config.IncomingMailServer, config.IncomingMailPort,
                config.IncomingMailAuthentication == IncomingMailServerAuthenticationType.Auto ? config.IncomingMailUser : null, config.IncomingMailPassword);
            return imap.OpenInbox();
        }
    }

    /// <summary>
    /// Sends the replies over SMTP from the configured sender address to the sender of the original message.
    /// </summary>
    public class SmtpEmailHandler : IOutgoingEmailHandler
    {
        private readonly MailServerConfig config;

        public SmtpEmailHandler(MailServerConfig config)
        {
            this.config = config;
        }

        /// <summary>
        /// HTML body of every reply and error mail; set it before Send or SendError, which read it
        /// at call time.
        /// </summary>
        public string Body { get; set; }

        public bool Send(MailMessage newMessage, MailMessage originalMessage)
        {
            // The attachments come from newMessage, not from the original, and the subject is
            // SubjectPrefix followed by the original subject.
            return Deliver(originalMessage, Literals.SubjectPrefix + originalMessage.Subject, newMessage.Attachments);
        }

        public bool SendError(MailMessage originalMessage)
        {
            // Same body and recipient as Send, but a fixed error subject and no attachments.
            return Deliver(originalMessage, Literals.ErrorSubject, new Attachment[0]);
        }

        private bool Deliver(MailMessage original, string subject, IEnumerable<Attachment> attachments)
        {
            BodyBuilder body = new BodyBuilder { HtmlBody = Body };
            foreach (Attachment attachment in attachments)
                body.Attachments.Add(attachment.Part);
            MimeMessage reply = new MimeMessage();
            // MailboxAddress.Parse throws on a malformed SenderAddress, before any connection is
            // opened.
            reply.From.Add(MailboxAddress.Parse(config.SenderAddress));
            // Every From address of the original is copied, so the reply goes back to whoever sent
            // it.
            reply.To.AddRange(original.Message.From);
            // In-Reply-To lets mail clients thread the reply under the original message.
            reply.InReplyTo = original.Message.MessageId;
            reply.Subject = subject;
            reply.Body = body.ToMessageBody();
            using (Smtp smtp = new Smtp())
            {
                smtp.Connect(config.OutgoingMailServer, config.OutgoingMailPort,
                    config.OutgoingMailAuthentication == OutgoingMailServerAuthenticationType.Auto ? config.OutgoingMailUser : null, config.OutgoingMailPassword);
                smtp.Send(reply);
                smtp.Disconnect();
            }
            return true;
        }
    }
}
