namespace BusinessObjects.Enterprise.Lib.Tracing
{

    using System;

    /// <summary>
    /// A named logger. Callers ask isDebugEnabled or isInfoEnabled before building a costly
    /// message; the assertions log an error and do not throw.
    /// </summary>
    public interface ILogger
    {
        bool isDebugEnabled();

        bool isInfoEnabled();

        void debug(string message);

        void info(string message);

        void warn(string message, Exception cause);

        void error(string message, Exception cause);

        void fatal(string message, Exception cause);

        void assertLog(bool condition, string message);

        void assertNotNull(object value, string name);
    }

}
