/*
 * Holds the mail server, sender and processing settings and, when constructed with true, fills
 * each property from appSettings through Read. Read looks up the key and hands the value to a
 * parser; any exception becomes a ConfigurationErrorsException whose message begins with the key,
 * so a bad setting names itself. With false, every property keeps its default (null, 0 or false)
 * for the caller to set.
 */
using System;
using System.Configuration;

namespace NortaNex
{
    /// <summary>
    /// Mail server and processing settings, read from the appSettings of the configuration file.
    /// </summary>
    public class MailServerConfig
    {
        public MailProtocol IncomingMailProtocol { get; set; }
        public string IncomingMailServer { get; set; }
        public int IncomingMailPort { get; set; }
        public IncomingMailServerAuthenticationType IncomingMailAuthentication { get; set; }
        public string IncomingMailUser { get; set; }
        public string IncomingMailPassword { get; set; }
        public string OutgoingMailServer { get; set; }
        public int OutgoingMailPort { get; set; }
        public OutgoingMailServerAuthenticationType OutgoingMailAuthentication { get; set; }
        public string OutgoingMailUser { get; set; }
        public string OutgoingMailPassword { get; set; }
        public string SenderAddress { get; set; }
        public int MaxPages { get; set; }
        public int PollingInterval { get; set; }
        public bool UseSubjectAsFooter { get; set; }
        public string FooterPosition { get; set; }

        public MailServerConfig(bool load)
        {
            if (!load)
                return;
            IncomingMailProtocol = Read("IncomingMailProtocol", Enum<MailProtocol>);
            IncomingMailServer = Read("IncomingMailServer", Text);
            // ushort.Parse limits ports to 0 through 65535: "70000" throws OverflowException,
            // reported as "IncomingMailPort: ...".
            IncomingMailPort = Read("IncomingMailPort", ushort.Parse);
            IncomingMailAuthentication = Read("IncomingMailAuthentication", Enum<IncomingMailServerAuthenticationType>);
            IncomingMailUser = Read("IncomingMailUser", Text);
            IncomingMailPassword = Read("IncomingMailPassword", Text);
            OutgoingMailServer = Read("OutgoingMailServer", Text);
            OutgoingMailPort = Read("OutgoingMailPort", ushort.Parse);
            OutgoingMailAuthentication = Read("OutgoingMailAuthentication", Enum<OutgoingMailServerAuthenticationType>);
            OutgoingMailUser = Read("OutgoingMailUser", Text);
            OutgoingMailPassword = Read("OutgoingMailPassword", Text);
            SenderAddress = Read("SenderAddress", Text);
            MaxPages = Read("MaxPages", int.Parse);
            PollingInterval = Read("PollingInterval", int.Parse);
            UseSubjectAsFooter = Read("UseSubjectAsFooter", bool.Parse);
            FooterPosition = Read("FooterPosition", Text);
        }

        private static T Read<T>(string key, Func<string, T> parse)
        {
            try
            {
                // A missing key gives null from AppSettings, and every parser used here throws on
                // null, so each setting is required.
                return parse(ConfigurationManager.AppSettings[key]);
            }
            catch (Exception exc)
            {
                // Example: a missing IncomingMailServer becomes "IncomingMailServer: Value cannot
                // be null.", with the original exception kept as the inner one.
                throw new ConfigurationErrorsException(key + ": " + exc.Message, exc);
            }
        }

        private static string Text(string value)
        {
            return value ?? throw new ArgumentNullException();
        }

        private static T Enum<T>(string value)
        {
            // Written as System.Enum because inside this class the name Enum refers to this
            // method; parsing ignores case, so "pop3" matches POP3.
            object parsed = System.Enum.Parse(typeof(T), value, true);
            // Enum.Parse also accepts numbers, so "7" parses even when no member has that value;
            // IsDefined rejects it.
            if (!System.Enum.IsDefined(typeof(T), parsed))
                throw new ArgumentException(value);
            return (T)parsed;
        }
    }
}
