/*
 * Runs one POP3 pass over five messages from four senders, db1 writing twice, and checks replies,
 * the refusal, the emptied service mailbox and the Users rows. The expected counts follow
 * RegisterEmail: three distinct addresses are stored, db4 is refused, and db1's repeat is served
 * as a known address.
 */
using System.Collections.Generic;
using System.Linq;
using MessageProcessing;
using MimeKit;
using NortaNex;
using NUnit.Framework;

namespace EvleMex.Tests
{
    [TestFixture]
    public class DatabaseTests
    {
        [Test]
        public void OnlyTheFirstThreeSendersAreServed()
        {
            string[] senders = { "db1", "db2", "db3", "db4", "db1" };
            // Mailboxes and Users are emptied first so every count below starts from zero;
            // Distinct avoids clearing db1 twice.
            TestSupport.Empty("evlemex");
            foreach (string sender in senders.Distinct())
                TestSupport.Empty(sender);
            TestSupport.ClearUsers();
            foreach (string sender in senders)
                TestSupport.Deliver(sender + "@localhost", "Case", "Smith", new Dictionary<string, byte[]> { { "c.pdf", TestSupport.Pdf("Smith") } });
            MailServerConfig cfg = TestSupport.Config(MailProtocol.POP3);

            new MessageProcessor().ProcessMessages(EmailHandlerRepository.NewIncomingHandler(cfg), cfg);

            // db1 gets two replies: its first message registers it, and its second, sent after
            // db4, is accepted because the address is already stored.
            Assert.AreEqual(2, TestSupport.Inbox("db1").Count(m => m.Subject.StartsWith(Literals.SubjectPrefix) && m.Attachments.Any()));
            Assert.AreEqual(1, TestSupport.Inbox("db2").Count(m => m.Subject.StartsWith(Literals.SubjectPrefix)));
            Assert.AreEqual(1, TestSupport.Inbox("db3").Count(m => m.Subject.StartsWith(Literals.SubjectPrefix)));
            MimeMessage refused = TestSupport.Inbox("db4").Single();
            Assert.AreEqual(Literals.ErrorSubject, refused.Subject);
            StringAssert.Contains(Literals.OverLicenseLimit, refused.HtmlBody);
            // An empty service mailbox shows that every message, the refused one included, was
            // deleted after handling.
            Assert.IsEmpty(TestSupport.Inbox("evlemex"));
            using (NortaNex.Data.evlemexserverEntitiesConn db = new NortaNex.Data.evlemexserverEntitiesConn())
                Assert.AreEqual(3, db.Users.Count());
        }
    }
}
