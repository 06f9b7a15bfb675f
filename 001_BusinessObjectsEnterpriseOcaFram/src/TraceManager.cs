/*
 * Gives each caller a named logger whose level checks all read one shared static switch, so
 * changing that switch's level turns the same levels on or off for every logger at once. Each
 * logging method hands the switch flag for its level to write. When that flag is on, write formats
 * one line and sends it to Trace, with the logger's name as the category. A logger holds only its
 * name, so making one costs little.
 */
namespace BusinessObjects.Enterprise.Lib.Tracing
{

    using System;
    using System.Diagnostics;

    /// <summary>
    /// Hands out loggers that write through System.Diagnostics.Trace. The TraceSwitch
    /// "OcaFramework", set in the application's configuration, decides which levels are on:
    /// Verbose for debug, Info, Warning, and Error for error and fatal. It is off by default.
    /// </summary>
    public class TraceManager
    {
        /// <summary>
        /// A static shared by every logger, so no logger can have levels of its own.
        /// </summary>
        private static TraceSwitch m_switch = new TraceSwitch("OcaFramework", "Levels written by the framework's loggers");

        public static ILogger getLogger(string name)
        {
            return new TraceLogger(name);
        }

        private class TraceLogger : ILogger
        {
            private string m_name;

            internal TraceLogger(string name)
            {
                m_name = name;
            }

            public bool isDebugEnabled()
            {
                return m_switch.TraceVerbose;
            }

            public bool isInfoEnabled()
            {
                return m_switch.TraceInfo;
            }

            public void debug(string message)
            {
                write(m_switch.TraceVerbose, "DEBUG", message, null);
            }

            public void info(string message)
            {
                write(m_switch.TraceInfo, "INFO", message, null);
            }

            public void warn(string message, Exception cause)
            {
                write(m_switch.TraceWarning, "WARN", message, cause);
            }

            public void error(string message, Exception cause)
            {
                write(m_switch.TraceError, "ERROR", message, cause);
            }

            public void fatal(string message, Exception cause)
            {
                // Fatal has no level of its own: it is on exactly when errors are on.
                write(m_switch.TraceError, "FATAL", message, cause);
            }

            public void assertLog(bool condition, string message)
            {
                if (!condition)
                {
                    // A failed assertion is only logged, never thrown, so execution goes on. With
                    // errors off, nothing is written at all.
                    error("assertion failed: " + message, null);
                }
            }

            public void assertNotNull(object value, string name)
            {
                assertLog(value != null, name + " is null");
            }

            private void write(bool enabled, string level, string message, Exception cause)
            {
                if (enabled)
                {
                    // Example: warn("slow", e) writes "WARN slow: " followed by e.ToString() under
                    // category m_name. A null cause adds nothing after the message.
                    Trace.WriteLine(level + " " + message + ((cause == null) ? "" : ": " + cause), m_name);
                }
            }
        }
    }

}
