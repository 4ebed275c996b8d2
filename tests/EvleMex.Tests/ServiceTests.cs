/*
 * Exercises the service class through reflection by invoking its private OnTimer and OnStart
 * methods and writing its private fields directly. SetUp clears the mailboxes and the Users table.
 * It then gives the service a default config, an incoming handler built from that config and an
 * unstarted timer, so each test begins from the same state without going through OnStart. Logger
 * keeps its switches in static fields that every test shares, so TearDown restores them. The tests
 * check their results in the log file beside the assembly, in mailboxes and in the application
 * event log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Logging;
using NortaNex;
using NUnit.Framework;

namespace EvleMex.Tests
{
    /// <summary>
    /// The service's timer runs and its start, begun behind the licence check with the handler and config that OnStart builds.
    /// </summary>
    [TestFixture]
    public class ServiceTests
    {
        /// <summary>
        /// Resolved from the folder of the assembly that holds the service; every test reads its
        /// log lines from this path.
        /// </summary>
        private static readonly string LogFile = Path.Combine(Path.GetDirectoryName(typeof(NortaNex.EvleMex).Assembly.Location), Tokens.LOGFILE);
        private NortaNex.EvleMex service;

        [SetUp]
        public void SetUp()
        {
            TestSupport.Empty("evlemex");
            TestSupport.Empty("bob");
            TestSupport.ClearUsers();
            MailServerConfig cfg = new MailServerConfig(true);
            service = new NortaNex.EvleMex();
            Set(service, "mailConfig", cfg);
            Set(service, "incomingEmailHandler", EmailHandlerRepository.NewIncomingHandler(cfg));
            // A System.Timers.Timer stays disabled until it is started; this one-hour timer exists
            // so that TearDown has one to dispose.
            Set(service, "timer", new System.Timers.Timer(3600000));
            // Deleting the log means each test sees only the lines it produced.
            Logger.DeleteLogFile();
        }

        [TearDown]
        public void TearDown()
        {
            // Logger's static switches outlive the test, so they are put back to enabled with
            // verbosity 4 before the next test runs.
            SetLogger(true, 4);
            ((System.Timers.Timer)typeof(NortaNex.EvleMex).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service)).Dispose();
        }

        [Test]
        public void ThirdFailureInARowIsReportedAndDeletedWhileAGoodMailResetsTheCount()
        {
            Dictionary<string, byte[]> broken = new Dictionary<string, byte[]> { { "broken.pdf", new byte[] { 1, 2, 3 } } };
            TestSupport.Deliver("bob@localhost", "Broken", "x", broken);
            // The broken mail fails twice; emptying the service mailbox then removes it, so the
            // good mail is the next one processed.
            OnTimer(2);
            TestSupport.Empty("evlemex");
            TestSupport.Deliver("bob@localhost", "Good", "x", new Dictionary<string, byte[]> { { "good.pdf", TestSupport.Pdf("Good.") } });
            // This successful run is what the test relies on to reset the consecutive-failure
            // count.
            OnTimer(1);
            TestSupport.Deliver("bob@localhost", "Broken", "x", broken);
            // Two more failures: no error reply yet, so bob holds only the good mail's reply and
            // the broken mail is still waiting in the service mailbox.
            OnTimer(2);
            Assert.AreEqual(1, TestSupport.Inbox("bob").Count);
            Assert.AreEqual(1, TestSupport.Inbox("evlemex").Count);

            // The third failure in a row, counted from after the good mail, is expected to send
            // the error reply and remove the message.
            OnTimer(1);

            MimeKit.MimeMessage error = TestSupport.Inbox("bob").Last();
            Assert.AreEqual(Literals.ErrorSubject, error.Subject);
            StringAssert.StartsWith(Literals.UnrecoverableErrorUserMessage.Split('{')[0], error.HtmlBody);
            Assert.IsEmpty(TestSupport.Inbox("evlemex"));
        }

        [Test]
        public void LogHoldsTheLinesOfTheConfiguredVerbosityAndNoneWhenSwitchedOff()
        {
            // With the SetUp logger settings, one run must log both the trigger line and the debug
            // line for an empty mailbox, each prefixed with Tokens.VERBOSITY.
            OnTimer(1);
            string[] lines = File.ReadAllLines(LogFile);
            CollectionAssert.Contains(lines, Tokens.VERBOSITY + Literals.TimerTriggered);
            CollectionAssert.Contains(lines, Tokens.VERBOSITY + Literals.DebugNoMessageFound);

            Logger.DeleteLogFile();
            // At verbosity 3 neither line is written, and because the file was deleted beforehand,
            // none is created.
            SetLogger(true, 3);
            OnTimer(1);
            Assert.IsFalse(File.Exists(LogFile));

            // With logging switched off, nothing is written even at a higher verbosity.
            SetLogger(false, 6);
            OnTimer(1);
            Assert.IsFalse(File.Exists(LogFile));
        }

        [Test]
        public void LogValueThatDoesNotParseIsWrittenToTheLogAsAWarning()
        {
            string folder = Path.GetDirectoryName(LogFile);
            string config = Path.Combine(folder, "unparsed.config");
            // A copy of the test config is made in which only the enabled setting changes from
            // "true" to "yes".
            string enabled = "key=\"" + Tokens.ENABLED + "\" value=";
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(enabled + "\"true\"", enabled + "\"yes\""));
            // A fresh domain is needed because a type's static constructor runs once per
            // AppDomain, and Logger's has already run in this one.
            AppDomain domain = AppDomain.CreateDomain("unparsed", null, new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = config });
            try
            {
                domain.DoCallBack(() => RuntimeHelpers.RunClassConstructor(typeof(Logger).TypeHandle));
            }
            finally
            {
                // Unloading in finally frees the extra domain even if the callback throws.
                AppDomain.Unload(domain);
            }

            // The warning is expected to be the last line of the shared log file.
            StringAssert.StartsWith(Tokens.VERBOSITY + Literals.FailedToLoadConfig.Split('{')[0], File.ReadAllLines(LogFile).Last());
        }

        [Test]
        public void RefusedStartIsWrittenToTheLogAndTheEventLog()
        {
            MethodInfo onStart = typeof(NortaNex.EvleMex).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance);

            // Reflection wraps whatever OnStart throws in a TargetInvocationException, so the
            // inner exception is the one OnStart raised.
            Exception exc = Assert.Throws<TargetInvocationException>(() => onStart.Invoke(service, new object[] { new string[0] })).InnerException;

            Assert.AreEqual(Literals.ValidateLicenseFailed, exc.Message);
            CollectionAssert.Contains(File.ReadAllLines(LogFile), Tokens.VERBOSITY + Literals.ValidateLicenseFailed);
            // Takes the newest entry of the event log named by Tokens.LOG_APP.
            EventLogEntry entry = new EventLog(Tokens.LOG_APP).Entries.Cast<EventLogEntry>().Last();
            Assert.AreEqual(Literals.ValidateLicenseFailed, entry.Message);
            Assert.AreEqual(EventLogEntryType.Error, entry.EntryType);
        }

        private void OnTimer(int times)
        {
            MethodInfo onTimer = typeof(NortaNex.EvleMex).GetMethod("OnTimer", BindingFlags.NonPublic | BindingFlags.Instance);
            // Null sender and event args are passed, and each call runs synchronously on the test
            // thread.
            for (int i = 0; i < times; i++)
                onTimer.Invoke(service, new object[] { null, null });
        }

        private static void SetLogger(bool enabled, int verbosity)
        {
            // These are private static fields, so the new values affect every later Logger call in
            // this process.
            typeof(Logger).GetField("enabled", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, enabled);
            typeof(Logger).GetField("verbosity", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, verbosity);
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
