/*
 * Contracts for reading, deleting and replying to mail using MailBee message objects, plus enums
 * for the mail protocol and the server authentication modes.
 */
using MailBee.Mime;

namespace NortaNex
{
    public interface IIncomingEmailHandler
    {
        MailBee.Mime.MailMessage GetNextMessage();
        bool DeleteThisMessage();
    }

    public interface IOutgoingEmailHandler
    {
        string Body { get; set; }
        bool Send(MailBee.Mime.MailMessage newMessage, MailBee.Mime.MailMessage originalMessage);
        bool SendError(MailBee.Mime.MailMessage originalMessage);
    }

    /// <summary>
    /// Values start at 1, so a default-initialised field of these enum types (0) matches no named
    /// member.
    /// </summary>
    public enum MailProtocol { POP3 = 1, IMAP = 2 }
    public enum IncomingMailServerAuthenticationType { None = 1, Auto = 2 }
    public enum OutgoingMailServerAuthenticationType { None = 1, Auto = 2 }
}
