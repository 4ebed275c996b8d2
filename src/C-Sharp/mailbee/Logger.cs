/*
 * Writes diagnostic lines to a log file beside the executing assembly and, for warnings and
 * errors, also to the Windows event log. The static constructor fixes the file path, registers the
 * event source when it has the rights to, then reads the enabled flag and verbosity threshold from
 * app settings. A failed conversion leaves any value not yet assigned at its default (enabled, 6).
 * Log filters by verbosity before appending. WriteEventLog writes only when a source was set and
 * then mirrors the text to the file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Resources;
using System.Configuration;
using System.Collections.Specialized;
using NortaNex;

namespace Logging
{ 
    internal class Logger
    {
        private static EventLog eventLog = null;
        private static bool enabled = true;
        private static string location = string.Empty;
        /// <summary>
        /// Messages whose level is at or below this value are written: with the default 6, levels 1
        /// through 6 pass and 7 or higher are dropped.
        /// </summary>
        private static int verbosity = 6;

        static Logger()
        {
            eventLog = null;
            enabled = true;
            // The log file sits in the folder of the running assembly, so every instance of the
            // service writes next to its own binaries.
            location = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + Tokens.BACKSLASH + Tokens.LOGFILE;
            verbosity = 6;

            // Created before the source check, so WriteEventLog can test its Source even when
            // registration fails below.
            eventLog = new EventLog();

            bool sourceExists = false;
            string source = Tokens.SERVICE_SOURCE;
            try
            {
                // SourceExists and CreateEventSource can throw SecurityException without
                // sufficient rights; only that exception is caught, and file logging keeps
                // working.
                sourceExists = EventLog.SourceExists(source);
                if (!sourceExists)
                {
                    // The source is registered under the log named by Tokens.EVENT_LOGS, while the
                    // instance is pointed at Tokens.LOG_APP below.
                    EventLog.CreateEventSource(source, Tokens.EVENT_LOGS);
                    sourceExists = true;
                }

                if (sourceExists)
                {
                    eventLog.Source = source;
                    eventLog.Log = Tokens.LOG_APP;
                }
            }
            catch (SecurityException)
            {
                sourceExists = false;
                // Runs with the defaults still in force (enabled, verbosity 6), so this level-1
                // line reaches the file.
                Log(Literals.DebugFailedEventLogCreate, 1);
            }

            try
            {
                NameValueCollection appSettings = ConfigurationManager.AppSettings;
                // Convert.ToBoolean returns false for a missing (null) setting, so an absent key
                // turns logging off. Convert.ToInt32 returns 0 for null, which drops every Log
                // call with a positive level.
                enabled = Convert.ToBoolean(appSettings.Get(Tokens.ENABLED));
                verbosity = Convert.ToInt32(appSettings.Get(Tokens.LOGGER_VERBOSITY));
            }
            catch(FormatException exc)         //bool conversion issue 
            {
                // If the source could not be set, Source is still empty and WriteEventLog drops
                // this warning.
                WriteEventLog(string.Format(Literals.FailedToLoadConfig, (Tokens.LOGGER_FORMAT_ISSUE + exc.Message)), EventLogEntryType.Warning);
            }
            catch (OverflowException exc)      //int conversion issue
            {
                WriteEventLog(string.Format(Literals.FailedToLoadConfig, (Tokens.LOGGER_OVERFLOW + exc.Message)), EventLogEntryType.Warning);
            }
            catch (ConfigurationErrorsException exc)    //accessing the app.config
            {
                WriteEventLog(string.Format(Literals.FailedToLoadConfig, (Tokens.LOGGER_ACCESS_ISSUE + exc.Message)), EventLogEntryType.Warning);
            }
        }

        public static void Log(string text, int messageVerbosity)
        {
            // Example: with verbosity 3, calls at level 4 are skipped and levels 1 to 3 are
            // written, each prefixed with Tokens.VERBOSITY.
            if ((messageVerbosity <= verbosity) && enabled)
                Write(Tokens.VERBOSITY + text);
        }

        private static void Write(string text)
        {
            // Opens, appends and closes the file on every call, so each line is on disk before Log
            // returns; an I/O exception here propagates to the caller.
            StreamWriter w = File.AppendText(location);
            w.WriteLine(text);
            w.Close();
        }

        public static void DeleteLogFile()
        {
            // Runs only while logging is enabled; any exception from the delete is swallowed, so a
            // file that cannot be removed simply stays.
            if (enabled)
            {
                try
                {
                    File.Delete(location);
                }
                catch(Exception)
                {
                    // Do nothing, don't fail if deletion cannot succeed
                }
            }
        }

        public static void WriteEventLog(string text, EventLogEntryType type)
        {
            // Nothing goes to either target when no event source was set; the file copy depends on
            // enabled but ignores verbosity.
            if (eventLog.Source != string.Empty)
            {
                eventLog.WriteEntry(text, type);
                if (enabled)
                    Write(Tokens.VERBOSITY + text);
            }
        }


    }
}
