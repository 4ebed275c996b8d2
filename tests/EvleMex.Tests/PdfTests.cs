/*
 * Checks PDF redaction end to end through the mail pipeline. Process resets the service and sender
 * mailboxes and the Users table, mails one attachment over SMTP and runs a single POP3 processing
 * pass. The main test builds a two-page PDF, then extracts the returned attachment's words with
 * PdfPig to confirm that the phrases are gone, the other text and the subject stamp remain, and
 * the HTML body lists each match. The failure test sends bytes that are not a PDF and expects the
 * load error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MessageProcessing;
using MimeKit;
using NortaNex;
using NUnit.Framework;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace EvleMex.Tests
{
    [TestFixture]
    public class PdfTests
    {
        /// <summary>
        /// The sender is pdf@localhost, which is the mailbox that Inbox("pdf") reads afterwards;
        /// the config is returned so a caller can reuse it.
        /// </summary>
        static MailServerConfig Process(string body, string file, byte[] data)
        {
            TestSupport.Empty("evlemex");
            TestSupport.Empty("pdf");
            TestSupport.ClearUsers();
            TestSupport.Deliver("pdf@localhost", "Case 42", body, new Dictionary<string, byte[]> { { file, data } });
            MailServerConfig cfg = TestSupport.Config(MailProtocol.POP3);
            new MessageProcessor().ProcessMessages(EmailHandlerRepository.NewIncomingHandler(cfg), cfg);
            return cfg;
        }

        [Test]
        public void RedactsPhrasesAndStampsSubject()
        {
            var b = new PdfDocumentBuilder();
            var f = b.AddStandard14Font(Standard14Font.Helvetica);
            PdfPageBuilder p = b.AddPage(PageSize.A4);
            // "end of a line" closes the first line and "start of next line" opens the second, so
            // that phrase only matches across the line break.
            p.AddText("Dear John Smith, at the end of a line", 12, new PdfPoint(50, 700), f);
            p.AddText("start of next line we stop.", 12, new PdfPoint(50, 685), f);
            b.AddPage(PageSize.A4).AddText("Page two of John Smith.", 12, new PdfPoint(50, 700), f);
            // The body holds one phrase per line: John Smith with the Personal label, and two
            // parts joined by [P] that are expected to be reported as one paragraph match.
            Process("John Smith label=\"Personal\"\r\nend of a line[P]start of next line", "case.pdf", b.Build());

            MimeMessage reply = TestSupport.Inbox("pdf").Single();
            var pdf = new MemoryStream();
            reply.Attachments.OfType<MimePart>().Single().Content.DecodeTo(pdf);
            using (PdfDocument doc = PdfDocument.Open(pdf.ToArray()))
            {
                string text = string.Join(" ", doc.GetPages().SelectMany(pg => pg.GetWords()).Select(w => w.Text));
                // Redacted words must be absent from the extracted text on both pages.
                Assert.That(text, Does.Not.Contain("John").And.Not.Contain("end of").And.Not.Contain("next"));
                Assert.That(text, Does.Contain("Dear").And.Contain("we stop.").And.Contain("Page two of").And.Contain("Case 42"));
            }
            // Expects one John Smith entry per page, which differ only in the second number and
            // both carry the Personal reason.
            Assert.That(reply.HtmlBody, Does.Contain(string.Format(Literals.PhraseFoundWithReason, "John Smith", 1, 1, "Personal"))
                .And.Contain(string.Format(Literals.PhraseFoundWithReason, "John Smith", 1, 2, "Personal"))
                .And.Contain(string.Format(Literals.PhraseFoundWithParagraph, "end of a line", "start of next line", 1, 1)));
        }

        [Test]
        public void NotAPdfFails()
        {
            var ex = Assert.Throws<ApplicationException>(() => Process("x", "x.pdf", new byte[] { 1, 2, 3 }));
            Assert.That(ex.Message, Does.StartWith(Literals.FailedLoadFromStream.Replace("{0}", "")));
            // The message that failed is left in the service mailbox, so it is cleared here.
            TestSupport.Empty("evlemex");
        }
    }
}
