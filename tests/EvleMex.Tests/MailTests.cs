/*
 * End-to-end mail tests that run MessageProcessor against the local mail server once for POP3 and
 * once for IMAP. Each case delivers a message through TestSupport, runs one processing pass and
 * then reads the mailboxes to check the outcome. SetUp empties the service and sender mailboxes
 * and clears the Users table before every case, so inbox assertions count only what that case
 * produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MessageProcessing;
using MimeKit;
using NortaNex;
using NUnit.Framework;

namespace EvleMex.Tests
{
    [TestFixture]
    public class MailTests
    {
        [SetUp]
        public void SetUp()
        {
            TestSupport.Empty("evlemex");
            TestSupport.Empty("alice");
            TestSupport.ClearUsers();
        }

        [TestCase(MailProtocol.POP3)]
        [TestCase(MailProtocol.IMAP)]
        public void RepliesWithRedactedPdfsAndDeletesTheMessage(MailProtocol protocol)
        {
            MailServerConfig cfg = TestSupport.Config(protocol);
            TestSupport.Deliver("alice@localhost", "Case 7", "John Smith\r\nAcme Ltd\r\n",
                new Dictionary<string, byte[]> { { "a.pdf", TestSupport.Pdf("John Smith signed.") }, { "b.pdf", TestSupport.Pdf("Acme Ltd paid.") } });

            // Runs a single processing pass, using an incoming handler built from the same config
            // that selects the protocol.
            new MessageProcessor().ProcessMessages(EmailHandlerRepository.NewIncomingHandler(cfg), cfg);

            MimeMessage reply = TestSupport.Inbox("alice").Single();
            StringAssert.StartsWith(Literals.SubjectPrefix, reply.Subject);
            // Each PDF is expected back under its base name with _redacted appended, so a.pdf
            // becomes a_redacted.pdf.
            CollectionAssert.AreEquivalent(new[] { "a_redacted.pdf", "b_redacted.pdf" }, reply.Attachments.Select(a => ((MimePart)a).FileName));
            Assert.IsEmpty(TestSupport.Inbox("evlemex"));
        }

        [TestCase(MailProtocol.POP3)]
        [TestCase(MailProtocol.IMAP)]
        public void WrongPasswordFailsToGetTheMessage(MailProtocol protocol)
        {
            MailServerConfig cfg = TestSupport.Config(protocol);
            // Only the password differs from the config that succeeds in the other test.
            cfg.IncomingMailPassword = "wrong";

            ApplicationException exc = Assert.Throws<ApplicationException>(() =>
                new MessageProcessor().ProcessMessages(EmailHandlerRepository.NewIncomingHandler(cfg), cfg));
            // Splitting at the first brace keeps the fixed text ahead of the format placeholder,
            // so only that prefix is compared with the message.
            StringAssert.StartsWith(Literals.FailedToGetNextMessage.Split('{')[0], exc.Message);
        }
    }
}
