namespace Logging
{
    using System;

    /// <summary>
    /// The base class for log levels.  Defines the logging levels.  Note that for optimization purposes, this class is NOT generic.
    /// </summary>
    public class LoggerBase
    {
        /// <summary>
        /// The global minimum severity level has precedence over the log-level per flags.  If set to DEBUG, then all calls will be logged.
        /// </summary>
        internal LogLevel globalMinSeverityLevel;

        /// <summary>
        /// The log categories grouped by severity level.  An arry is used for efficiencies sake.
        /// </summary>
        private int[] categoriesAtLevel;

        /// <summary>
        /// Starts every logger at the defaults: global WARNING and no per-category levels.
        /// </summary>
        internal LoggerBase()
        {
            Reset();
        }

        internal bool IsLogLevelEnabled(LogLevel logLevel, int categoryFlags)
        {
            // A level passes if the global level is at least as verbose, e.g. global WARNING(2)
            // allows ERROR(1) and WARNING(2). Otherwise any one of the category bits set at that
            // level is enough.
            return globalMinSeverityLevel >= logLevel || (categoriesAtLevel[(int)logLevel] & categoryFlags) != 0;
        }
        
        internal int ErrorFlags { get { return categoriesAtLevel[(int)LogLevel.ERROR]; } set { categoriesAtLevel[(int)LogLevel.ERROR] = value; } }
        internal int WarningFlags { get { return categoriesAtLevel[(int)LogLevel.WARNING]; } set { categoriesAtLevel[(int)LogLevel.WARNING] = value; } }
        internal int InfoFlags { get { return categoriesAtLevel[(int)LogLevel.INFO]; } set { categoriesAtLevel[(int)LogLevel.INFO] = value; } }
        internal int DebugFlags { get { return categoriesAtLevel[(int)LogLevel.DEBUG]; } set { categoriesAtLevel[(int)LogLevel.DEBUG] = value; } }
        
        public void SetGlobalLevel(LogLevel newLevel) {
          globalMinSeverityLevel = newLevel;
        }

        /// <summary>
        /// Sets the bit at every index up to the level and clears it above. For example, INFO(3)
        /// sets indices 0–3 and clears 4. Index 0 (OFF) therefore marks "has an explicit level".
        /// </summary>
        public void SetLevel(int categoryFlags, LogLevel level)
        {
            for (int i = 0; i <= (int)level; ++i)
            {
                categoriesAtLevel[i] |= categoryFlags;
            }
            for (int i = (int)level + 1; i < categoriesAtLevel.Length; ++i)
            {
                categoriesAtLevel[i] &= ~categoryFlags;
            }
        }

        public LogLevel GetGlobalLogLevel()
        {
            return globalMinSeverityLevel;
        }
    
        /// <summary>
        /// Uses the index-0 marker to tell "never set" apart from "set to OFF". The result is the
        /// last index before the first one where none of the flags are set, e.g. bits at 0–3 give
        /// INFO.
        /// </summary>
        public LogLevel? GetMaxVerbosityLevel(int categoryFlags, bool includeGlobal = false)
        {
            if(0 == (categoriesAtLevel[0] & categoryFlags) && !includeGlobal)
            {
                return null;
            }
            // If every index has the bit, the category is at the most verbose level, DEBUG.
            LogLevel maxVerbosity = (LogLevel)categoriesAtLevel.Length - 1;
            for(int i = 1; i < categoriesAtLevel.Length; ++i)
            {
                if(0 == (categoriesAtLevel[i] & categoryFlags))
                {
                    maxVerbosity = (LogLevel)i - 1;
                    break;
                }
            }
            // With includeGlobal, the more verbose of the category and global levels is returned.
            if(includeGlobal && globalMinSeverityLevel > maxVerbosity)
            {
                return globalMinSeverityLevel;
            }
            return maxVerbosity;
        }

        /// <summary>
        /// Replacing the array clears every category at once. Its size follows the numeric values
        /// of LogLevel, so DEBUG must remain the highest value.
        /// </summary>
        internal void Reset()
        {
          globalMinSeverityLevel = LogLevel.WARNING;
          categoriesAtLevel = new int[(int)LogLevel.DEBUG + 1];
        }
    }

    /// <summary>
    /// A logger for enums.
    /// </summary>
    internal class LoggerGeneric<TE> : LoggerBase where TE : struct, IConvertible
    {
        static volatile LoggerGeneric<TE> _instance;
        static readonly object instanceLock = new object();

        internal static LoggerGeneric<TE> Instance {
            get {
                // Created lazily on first use, once per closed generic type. Creation registers
                // the instance with LoggerRegistry. The lock keeps it to one instance across threads.
                if (_instance == null) {
                    lock (instanceLock) {
                        if (_instance == null) {
                            _instance = new LoggerGeneric<TE>(typeof(TE));
                        }
                    }
                }
                return _instance;
            }
        }

        internal LoggerGeneric (Type enumType) {
            LoggerRegistry.RegisterLogger(enumType, this);
        }
    }
}
