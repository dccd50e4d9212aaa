namespace Logging
{
    /// <summary>
    /// Defines the set of available log levels, sorted from least to most verbose.
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// All messages are suppressed.
        /// </summary>
        OFF = 0,
        /// <summary>
        /// Only error messages are printed.  Due to the performance impact of printing a callstack for every log message, this contains the least verbose logging level.
        /// </summary>
        ERROR = 1,
        /// <summary>
        /// Only warning messages and error messages are printedl
        /// </summary>
        WARNING = 2,
        /// <summary>
        /// Info messages, warning messages and error messages are printed.  This has the default log level of warning set globally.
        /// </summary>
        INFO = 3,
        /// <summary>
        /// All messages are printed.
        /// </summary>
        DEBUG = 4
    }
}
