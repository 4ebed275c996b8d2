// Stand-in for MailBee's exceptions and MailBee.Mime messages and attachments, on MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace MailBee
{
    public class MailBeeException : Exception
    {
        public MailBeeException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }

    public class MailBeeInvalidArgumentException : MailBeeException
    {
        public MailBeeInvalidArgumentException(string message) : base(message)
        {
        }
    }
}

namespace MailBee.Mime
{
    public enum NewAttachmentOptions { None }
    public enum MailTransferEncoding { None, Base64 }

    public class MailMessage : IDisposable
    {
        public MailMessage() : this(new MimeMessage())
        {
        }

        public MailMessage(MimeMessage message)
        {
            Message = message;
            Attachments = new AttachmentCollection(message.Attachments.OfType<MimePart>().Select(p => new Attachment(p)));
        }

        public MimeMessage Message { get; }
        public AttachmentCollection Attachments { get; }
        public EmailAddress From => new EmailAddress(Message.From.Mailboxes.FirstOrDefault());
        public string Subject => Message.Subject;
        public string BodyPlainText => (Message.TextBody ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");

        public void Dispose()
        {
            Message.Dispose();
        }
    }

    public class EmailAddress
    {
        internal EmailAddress(MailboxAddress mailbox)
        {
            Email = mailbox?.Address ?? string.Empty;
            AsString = mailbox?.ToString() ?? string.Empty;
        }

        public string Email { get; }
        public string AsString { get; }
    }

    public class Attachment
    {
        internal Attachment(MimePart part)
        {
            Part = part;
        }

        public MimePart Part { get; }
        public string ContentType => Part.ContentType.MimeType;
        public string Filename => Part.FileName ?? string.Empty;

        public byte[] GetData()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                Part.Content.DecodeTo(stream);
                return stream.ToArray();
            }
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
        internal AttachmentCollection(IEnumerable<Attachment> items) : base(items)
        {
        }

        /// <summary>
        /// This stub ignores headers and options; MailBee's Add puts the given custom headers on
        /// the new attachment.
        /// </summary>
        public void Add(byte[] data, string filename, string contentId, string contentType, HeaderList headers, NewAttachmentOptions options, MailTransferEncoding encoding)
        {
            ContentType type;
            if (data == null || string.IsNullOrEmpty(filename) || !MimeKit.ContentType.TryParse(contentType ?? string.Empty, out type))
                throw new MailBeeInvalidArgumentException("Invalid attachment " + filename);
            MimePart part = new MimePart(type)
            {
                Content = new MimeContent(new MemoryStream(data)),
                FileName = filename,
                ContentTransferEncoding = encoding == MailTransferEncoding.Base64 ? ContentEncoding.Base64 : ContentEncoding.Default
            };
            if (!string.IsNullOrEmpty(contentId))
                part.ContentId = contentId;
            Add(new Attachment(part));
        }
    }
}
