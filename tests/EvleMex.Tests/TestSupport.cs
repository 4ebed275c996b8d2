/*
 * Shared helpers that act on the local mail server, the service database and PDF bytes. Deliver
 * sends a message to the service's address over SMTP. Inbox and Empty read or clear one user's
 * POP3 mailbox through the private Pop login, and ClearUsers wipes the Users table. Config and Pdf
 * build the inputs that the tests hand to the processor.
 */
using System.Collections.Generic;
using System.IO;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MimeKit;
using NortaNex;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace EvleMex.Tests
{
    /// <summary>
    /// Mail, database and PDF helpers for the tests: local SMTP on 2525, POP3 boxes with password "evlemex".
    /// </summary>
    internal static class TestSupport
    {
        public static void Deliver(string from, string subject, string body, IDictionary<string, byte[]> attachments)
        {
            BodyBuilder builder = new BodyBuilder { TextBody = body };
            // The content type follows the file extension: a name ending in .pdf is sent as
            // application/pdf even when its bytes are invalid, and anything else as
            // application/octet-stream.
            if (attachments != null)
                foreach (KeyValuePair<string, byte[]> a in attachments)
                    builder.Attachments.Add(a.Key, a.Value, ContentType.Parse(a.Key.EndsWith(".pdf") ? "application/pdf" : "application/octet-stream"));
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            // Every message goes to the service mailbox, the one the tests empty and inspect as
            // evlemex.
            message.To.Add(MailboxAddress.Parse("evlemex@localhost"));
            message.Subject = subject;
            message.Body = builder.ToMessageBody();
            using (SmtpClient smtp = new SmtpClient())
            {
                // Plain connection to the local SMTP listener, without TLS.
                smtp.Connect("127.0.0.1", 2525, MailKit.Security.SecureSocketOptions.None);
                smtp.Send(message);
                smtp.Disconnect(true);
            }
        }

        public static List<MimeMessage> Inbox(string user)
        {
            using (Pop3Client pop = Pop(user))
            {
                List<MimeMessage> messages = new List<MimeMessage>();
                // Messages are fetched by index from 0 to Count - 1; nothing is marked for
                // deletion, so the box keeps them.
                for (int i = 0; i < pop.Count; i++)
                    messages.Add(pop.GetMessage(i));
                pop.Disconnect(true);
                return messages;
            }
        }

        public static void Empty(string user)
        {
            using (Pop3Client pop = Pop(user))
            {
                // The delete is skipped for an empty box, so no range with a zero count is sent.
                if (pop.Count > 0)
                    pop.DeleteMessages(0, pop.Count);
                // In POP3, messages marked for deletion are removed only when the session ends
                // with QUIT, which Disconnect(true) sends.
                pop.Disconnect(true);
            }
        }

        public static void ClearUsers()
        {
            using (NortaNex.Data.evlemexserverEntitiesConn db = new NortaNex.Data.evlemexserverEntitiesConn())
                db.ExecuteStoreCommand("DELETE FROM Users");
        }

        public static MailServerConfig Config(MailProtocol protocol)
        {
            // The default config with only the incoming protocol changed.
            return new MailServerConfig(true) { IncomingMailProtocol = protocol };
        }

        public static byte[] Pdf(string text)
        {
            PdfDocumentBuilder builder = new PdfDocumentBuilder();
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            // A single A4 page holding the text as one line of 12 point Helvetica at (50, 700).
            builder.AddPage(PageSize.A4).AddText(text, 12, new PdfPoint(50, 700), font);
            return builder.Build();
        }

        private static Pop3Client Pop(string user)
        {
            Pop3Client pop = new Pop3Client();
            // Plain POP3 on port 110, without TLS.
            pop.Connect("127.0.0.1", 110, MailKit.Security.SecureSocketOptions.None);
            pop.Authenticate(user, "evlemex");
            return pop;
        }
    }
}
