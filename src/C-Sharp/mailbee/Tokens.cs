namespace NortaNex
{
    /// <summary>
    /// Fixed strings: setting names, MIME types, phrase syntax, HTML pieces and logging names.
    /// </summary>
    internal static class Tokens
    {
        // Licence
        public const string NUM_USERS = "numusers";

        // Mail and attachments
        public const string LINEFEED = "\r\n";
        public const string MIME_PDF = "application/pdf";
        public const string MIME_STREAM = "application/octet-stream";
        public const string EXTENSION_PDF = ".pdf";

        // Phrase syntax: John Smith label="Personal data", and [P] where a phrase goes on in the next paragraph
        public const string LABEL = " label=";
        public const string OPERTOR = "\"";
        public const string PARAGRAPH = "[P]";
        public const string PARAGRAPH_TOKEN = "[P]";

        // HTML summary
        public const string HTML_OPER = "<hr/><b>";
        public const string HTML_PHRASE_POST = "</b><br/>";
        public const string HTML_LINE_FEED = "<br/>";
        public const string HTML_ERROR = "<font color=\"red\">";
        public const string HTML_STOP = "</font><br/>";

        // Footer positions (setting FooterPosition) and the annotation engine's warning
        public const string FOOTER_LEFT = "left";
        public const string FOOTER_CENTER = "center";
        public const string FOOTER_RIGHT = "right";
        public const string REPLACED_FONTS = "FontsReplaced";

        // Service and logging
        public const string SERVICE_NAME = "EvleMex";
        public const string SERVICE_SOURCE = "EvleMex";
        public const string EVENT_LOGS = "Application";
        public const string LOG_APP = "Application";
        public const string ENABLED = "LogEnabled";
        public const string LOGGER_VERBOSITY = "LogVerbosity";
        public const string BACKSLASH = "\\";
        public const string LOGFILE = "EvleMex.log";
        public const string LOGGER_FORMAT_ISSUE = "A logging setting is not well formed: ";
        public const string LOGGER_OVERFLOW = "LogVerbosity is out of range: ";
        public const string LOGGER_ACCESS_ISSUE = "The configuration cannot be read: ";
        public const string VERBOSITY = "- ";
    }
}
