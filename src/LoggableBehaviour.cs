namespace Logging
{
    using System;
    using uLink;

    /// <summary>
    /// Same thing as Loggable, but provides a handy Mono Behaviour base.
    /// </summary>
    public abstract class LoggableBehaviour<TEnum> : MonoBehaviour where TEnum : struct, IConvertible
    {
        /// <summary>
        /// Same role as in Loggable. Only Info, Warning and Error helpers are provided here.
        /// </summary>
        protected abstract TEnum category {get;}

        /// <summary>
        /// Format rules apply: a message containing "{" or "}" needs them doubled, even when there
        /// are no arguments.
        /// </summary>
        protected void Log(string format, params object[] args) { Logger.InfoFormat<TEnum>(category, format, args); }
        protected void LogWarning(string format, params object[] args) { Logger.WarningFormat<TEnum>(category, format, args); }
        protected void LogError(string format, params object[] args) { Logger.ErrorFormat<TEnum>(category, format, args); }
    }
}
