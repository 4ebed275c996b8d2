// Stand-in for MailBee's POP3, IMAP and SMTP clients, on MailKit; every transport failure becomes a MailBeeException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Pop3;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;

namespace MailBee
{
    public abstract class MailClient : IDisposable
    {
        protected readonly MailService service;

        protected MailClient(MailService service)
        {
            this.service = service;
        }

        // user null: no login; port 0: the protocol's default port.
        public void Connect(string host, int port, string user, string password)
        {
            // Connecting and signing in happen in this one call here; MailBee's own Pop3 and Imap
            // connect with Connect and sign in with a separate Login call.
            Run(() =>
            {
                service.Connect(host, port, SecureSocketOptions.Auto);
                if (user != null)
                    service.Authenticate(user, password);
            });
        }

        public void Disconnect()
        {
            Run(() => service.Disconnect(true));
        }

        public void Dispose()
        {
            service.Dispose();
        }

        protected static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        protected static T Run<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception exc) when (exc is IOException || exc is SocketException || exc is AuthenticationException
                || exc is ProtocolException || exc is CommandException || exc is ServiceNotConnectedException || exc is SslHandshakeException)
            {
                throw new MailBeeException(exc.Message, exc);
            }
        }
    }
}

namespace MailBee.Pop3Mail
{
    public class Pop3 : MailClient
    {
        public Pop3() : base(new Pop3Client())
        {
        }

        private Pop3Client Client => (Pop3Client)service;
        public int Count => Run(() => Client.Count);
        /// <summary>
        /// Message indexes start at 0 here, as in MailKit's Pop3Client, whereas MailBee's own Pop3
        /// numbers messages from 1.
        /// </summary>
        public MimeMessage GetMessage(int index) => Run(() => Client.GetMessage(index));
        public void Delete(int index) => Run(() => Client.DeleteMessage(index));
    }
}

namespace MailBee.ImapMail
{
    public class Imap : MailClient
    {
        public Imap() : base(new ImapClient())
        {
        }

        private IMailFolder Inbox => ((ImapClient)service).Inbox;

        public IList<UniqueId> OpenInbox() => Run(() =>
        {
            Inbox.Open(FolderAccess.ReadWrite);
            return Inbox.Search(SearchQuery.NotDeleted);
        });

        public MimeMessage GetMessage(UniqueId uid) => Run(() => Inbox.GetMessage(uid));

        public void Delete(UniqueId uid) => Run(() =>
        {
            Inbox.AddFlags(uid, MessageFlags.Deleted, true);
            Inbox.Expunge(new[] { uid });
        });
    }
}

namespace MailBee.SmtpMail
{
    public class Smtp : MailClient
    {
        public Smtp() : base(new SmtpClient())
        {
        }

        public void Send(MimeMessage message) => Run(() => { ((SmtpClient)service).Send(message); });
    }
}
