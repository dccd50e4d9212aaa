namespace Logging
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// A registy of loggers referenced by their enum types.  
    /// </summary>
    public static class LoggerRegistry
    {
        /// <summary>
        /// Holds one entry per enum type. Entries are added only by the LoggerGeneric constructor
        /// and are never removed. Every access takes a lock on this dictionary.
        /// </summary>
        private static Dictionary<Type, LoggerBase> loggersByType = new Dictionary<Type, LoggerBase>();

        internal static void RegisterLogger (Type enumType, LoggerBase logger)
        {
            // Dictionary.Add throws on a duplicate type. The single Instance per enum type keeps
            // this to one call.
            lock (loggersByType)
            {
                loggersByType.Add(enumType, logger);
            }
        }

        internal static LoggerGeneric<TEnum> GetLogger<TEnum>() where TEnum : struct, IConvertible
        {
            return LoggerGeneric<TEnum>.Instance;
        }

        /// <summary>
        /// Reading Instance through reflection forces the logger to be created and registered, so
        /// the following lookup finds it.
        /// </summary>
        public static bool TryGetOrCreateLogger(Type loggerCategoryType, out LoggerBase logger)
        {
            // MakeGenericType checks the struct/IConvertible constraints on the type that is
            // passed in.
            Type genericType = typeof(LoggerGeneric<>).MakeGenericType(loggerCategoryType);
            PropertyInfo instanceProperty = genericType.GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static);
            instanceProperty.GetValue(null, null);
            lock (loggersByType)
            {
                return loggersByType.TryGetValue(loggerCategoryType, out logger);
            }
        }

        public static IEnumerable<KeyValuePair<Type, LoggerBase>> ListLoggers()
        {
            lock (loggersByType)
            {
                return new List<KeyValuePair<Type, LoggerBase>>(loggersByType);
            }
        }
    }
}
