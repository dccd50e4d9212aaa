namespace Logging
{
    using System;

    /// <summary>
    /// Used to allow just wrapping of the logger functions with a simple method call in any .cs file for the current static lcass.
    /// Usage:
    ///    Add to the Logger a specific set of logging categories
    /// 
    ///    Create logger specific extension to this class:
    ///      public class DebugLoggable : Loggable<DebugCategories> {
    ///         protected override DebugCategories category { get { return DebugCategories.DEBUG; } }
    ///      }
    ///  
    ///  Wherever you wish to record a log entry, simply call Log(string format, params object[] args).  E.g.
    ///      Log("AH CHYEA");
    ///
    /// </summary>
    public abstract class Loggable<TEnum> where TEnum : struct, IConvertible
    {
        /// <summary>
        /// Every call from a subclass is logged under this category.
        /// </summary>
        protected abstract TEnum category {get;}

        /// <summary>
        /// All four helpers go through the Format variants, so literal braces in messages must be
        /// doubled. Log maps to the INFO level.
        /// </summary>
        protected void LogDebug(string format, params object[] args) { Logger.DebugFormat<TEnum>(category, format, args); }
        protected void Log(string format, params object[] args) { Logger.InfoFormat<TEnum>(category, format, args); }
        protected void LogWarning(string format, params object[] args) { Logger.WarningFormat<TEnum>(category, format, args); }
        protected void LogError(string format, params object[] args) { Logger.ErrorFormat<TEnum>(category, format, args); }
    }
}
