namespace Logging
{
    using System;
    using System.Threading;
    using System.Diagnostics;
    using System.Collections.Generic;
    using UnityEngine;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// A static class used to log output to the console.  
    /// Can be used safely from multiple threads, though log calls are deferred until ProcessDeferredCalls is called from the main thread.
    /// </summary>
    public static partial class Logger
    {
        /// <summary>
        /// Holds deferred log calls from background threads, in the order they arrived. Every
        /// access takes a lock on this queue.
        /// </summary>
        static Queue<Action> logCalls = new Queue<Action>();

        /// <summary>
        /// While this is null, every call logs immediately on whatever thread made it, and nothing
        /// is ever queued.
        /// </summary>
        public static Thread MainThread {private get; set;}


        /// <summary>
        /// Process all deferred unity logger calls.  This routine must be called from the main Unity thread.
        /// </summary>
        public static void ProcessDeferredCalls()
        {
            // Callbacks run while the lock is held. Background threads that log meanwhile wait
            // here until the whole queue is drained. Because Monitor locks are re-entrant, a
            // main-thread log made from inside a callback still runs immediately.
            lock (logCalls)
            {
                // Drains everything queued so far, so messages appear in the order they were
                // enqueued.
                while (logCalls.Count > 0)
                {
                    logCalls.Dequeue()();
                }
            }
        }

        // Helper method to allow logging from background threads.  
        // The supplied logging func (e.g. UnityEngine.Debug.Log) is run asynchronously, 
        // on the main thread the next time Logger.ProcessDeferredCalls() is called.
        private static void Log(Action<object, UnityEngine.Object> logFunc, string message, UnityEngine.Object context)
        {
            // If we're on the main thread, we run the callback immediately, otherwise we defer it.
            if (Thread.CurrentThread == MainThread || MainThread == null)
            {
                logFunc(message, context);
            }
            else
            {
                // Captured here, on the calling thread, because that thread's stack is gone by the
                // time the main thread prints the message. Passing true includes file and line
                // information.
                StackTrace st = new StackTrace(true);

                // Use a string builder rather than format to avoid the string.Format is culture dependant
                // issue.
                StringBuilder sb = new StringBuilder(message);
                // Marks the message as deferred, so a reader does not take the main-thread context
                // shown by the console for the real call site.
                sb.Append("\n<background thread>\n");
                
                // Start at frame index 2 so that we skip the Log and Debug.* calls
                for (int i = 2; i < st.FrameCount; i++)
                {
                    // Frames 0 and 1 are this method and the public Debug/Info/Warning/Error
                    // wrapper. Callers that add another wrapper layer will see it in the trace.
                    System.Diagnostics.StackFrame sf = st.GetFrame(i);
                    MethodBase mb = sf.GetMethod();
                    string name = mb.Name;
                    // Keeps only the part after the last dot, e.g. "Ns.IFace.Method" becomes
                    // "Method", so the type is not repeated next to DeclaringType.
                    int lastDotIndex = mb.Name.LastIndexOf('.');
                    if (lastDotIndex != -1)
                    {
                        name = name.Substring(lastDotIndex + 1);
                    }
                    // Each frame renders as "Type:Method(ParamType name, ...)" followed by an
                    // optional location, e.g. "Foo:Bar(System.Int32 x) (at Assets/Foo.cs:12)".
                    sb.AppendFormat("{0}:{1}({2})", 
                                    mb.DeclaringType, 
                                    name, 
                                    string.Join(", ", mb.GetParameters().Select(pi => pi.ParameterType + " " + pi.Name).ToArray()));
                    if (! string.IsNullOrEmpty(sf.GetFileName()))
                    {
                        // Strip the path so the logs are machine independent
                        string filename = sf.GetFileName();
                        // Finds the first occurrence of "Assets" anywhere in the path, not only a
                        // whole directory name. When it is absent, the full path is kept.
                        int assetsIndex = filename.IndexOf("Assets");
                        if (assetsIndex != -1)
                        {
                            // This strips the path so the logs are machine independent
                            filename = filename.Substring(assetsIndex);
                        }

                        // Use forward slashes as path separators
                        filename = filename.Replace('\\', '/');

                        // The line number is whatever the runtime reports. It is 0 when no debug
                        // symbols are available.
                        sb.AppendFormat(" (at {0}:{1})", filename, sf.GetFileLineNumber());
                    }
                    // Every frame ends with a newline. The trailing one is removed after the loop.
                    sb.Append('\n');
                }

                // Remove the last newline character
                sb.Length--;

                // The lambda captures the builder itself, so the final string is produced only
                // when the main thread runs the call.
                lock (logCalls)
                {
                    logCalls.Enqueue(() => { logFunc(sb.ToString(), context); });
                }
            }
        }


        /// <summary>
        /// Placed between the arguments by the non-Concat variants, e.g. ("a", null, 3) becomes "a
        /// -- null -- 3".
        /// </summary>
        public const string Separator = " -- ";

        /// <summary>
        /// The level check happens before any string building, so a disabled category costs only a
        /// flag lookup. With several category flags, the message is logged if any one of them is
        /// enabled.
        /// </summary>
        public static void Debug<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.DEBUG, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, Separator), AutoContext(objs));
            }
        }

        /// <summary>
        /// Same as Debug, but the arguments are joined with no separator, e.g. ("x=", 5) becomes
        /// "x=5".
        /// </summary>
        public static void DebugConcat<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.DEBUG, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, ""), AutoContext(objs));
            }
        }

        /// <summary>
        /// string.Format uses the current culture, unlike the other variants. It throws
        /// FormatException when the placeholders do not match the arguments, and that happens only
        /// when the level is enabled.
        /// </summary>
        public static void DebugFormat<TEnum>(TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.DEBUG, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, string.Format(format, objs), AutoContext(objs));
            }
        }

        /// <summary>
        /// The given context is passed to the console in place of one derived from the arguments.
        /// </summary>
        public static void DebugWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.DEBUG, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, Separator), context);
            }
        }

        public static void DebugConcatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.DEBUG, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, ""), context);
            }
        }

        public static void DebugFormatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.DEBUG, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, string.Format(format, objs), context);
            }
        }
        
        /// <summary>
        /// Info, Warning and Error mirror the six Debug variants and differ only in the level
        /// checked and the Unity log function used.
        /// </summary>
        public static void Info<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.INFO, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, Separator), AutoContext(objs));
            }
        }

        public static void InfoConcat<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.INFO, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, ""), AutoContext(objs));
            }
        }

        public static void InfoFormat<TEnum>(TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.INFO, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, string.Format(format, objs), AutoContext(objs));
            }
        }

        public static void InfoWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.INFO, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, Separator), context);
            }
        }

        public static void InfoConcatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.INFO, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, ObjectsToString(objs, ""), context);
            }
        }

        public static void InfoFormatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.INFO, categoryFlags))
            {
                Log(UnityEngine.Debug.Log, string.Format(format, objs), context);
            }
        }

        /// <summary>
        /// Warnings go through Debug.LogWarning. Info and Debug messages both go through Debug.Log,
        /// so the console does not tell them apart.
        /// </summary>
        public static void Warning<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.WARNING, categoryFlags))
            {
                Log(UnityEngine.Debug.LogWarning, ObjectsToString(objs, Separator), AutoContext(objs));
            }
        }

        public static void WarningConcat<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.WARNING, categoryFlags))
            {
                Log(UnityEngine.Debug.LogWarning, ObjectsToString(objs, ""), AutoContext(objs));
            }
        }

        public static void WarningFormat<TEnum>(TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.WARNING, categoryFlags))
            {
                Log(UnityEngine.Debug.LogWarning, string.Format(format, objs), AutoContext(objs));
            }
        }

        public static void WarningWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.WARNING, categoryFlags))
            {
                Log(UnityEngine.Debug.LogWarning, ObjectsToString(objs, Separator), context);
            }
        }

        public static void WarningConcatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.WARNING, categoryFlags))
            {
                Log(UnityEngine.Debug.LogWarning, ObjectsToString(objs, ""), context);
            }
        }

        public static void WarningFormatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.WARNING, categoryFlags))
            {
                Log(UnityEngine.Debug.LogWarning, string.Format(format, objs), context);
            }
        }

        public static void Error<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.ERROR, categoryFlags))
            {
                Log(UnityEngine.Debug.LogError, ObjectsToString(objs, Separator), AutoContext(objs));
            }
        }

        public static void ErrorConcat<TEnum>(TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.ERROR, categoryFlags))
            {
                Log(UnityEngine.Debug.LogError, ObjectsToString(objs, ""), AutoContext(objs));
            }
        }

        public static void ErrorFormat<TEnum>(TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.ERROR, categoryFlags))
            {
                Log(UnityEngine.Debug.LogError, string.Format(format, objs), AutoContext(objs));
            }
        }

        public static void ErrorWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.ERROR, categoryFlags))
            {
                Log(UnityEngine.Debug.LogError, ObjectsToString(objs, Separator), context);
            }
        }

        public static void ErrorConcatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.ERROR, categoryFlags))
            {
                Log(UnityEngine.Debug.LogError, ObjectsToString(objs, ""), context);
            }
        }

        public static void ErrorFormatWithExplicitContext<TEnum>(UnityEngine.Object context, TEnum categoryFlags, string format, params object[] objs)
            where TEnum : struct,  IConvertible
        {
            if (IsLogLevelEnabled(LogLevel.ERROR, categoryFlags))
            {
                Log(UnityEngine.Debug.LogError, string.Format(format, objs), context);
            }
        }
        
        /// <summary>
        /// The first query for a TEnum creates its logger and registers it, with the default levels
        /// from Reset.
        /// </summary>
        public static bool IsLogLevelEnabled<TEnum>(LogLevel logLevel, TEnum categoryFlags) where TEnum : struct, IConvertible
        {
            LoggerGeneric<TEnum> logger = LoggerRegistry.GetLogger<TEnum>();
            // The enum is converted to its integer value and used as a bit mask, so categories are
            // meant to be distinct flag bits.
            return logger.IsLogLevelEnabled(logLevel, categoryFlags.ToInt32(null));
        }

        /// <summary>
        /// Get the maximum verbosity level for the specified category.
        /// </summary>
        /// <param name = "loggerCategoryType">An enum type under which the queried category is defined.</param>
        /// <param name = "loggerCategory">The category to query.</param>
        /// <returns>The maximum verbosity level for the specified category, or null if it has none.</returns>
        public static LogLevel? GetLevel(Type loggerCategoryType, Enum loggerCategory)
        {
            LoggerBase logger;
            // Returns null both when the type has no logger and when the category has never been
            // given a level. A category set to OFF returns OFF, not null.
            if (LoggerRegistry.TryGetOrCreateLogger(loggerCategoryType, out logger))
            {
                // Convert.ToInt32 throws OverflowException for enum values outside the int range.
                return logger.GetMaxVerbosityLevel(Convert.ToInt32(loggerCategory));
            }
            return null;
        }

        /// <summary>
        /// Set the maximum verbosity level for the specified categories.
        /// </summary>
        /// <param name = "categoryFlags">The category to set the level of; if more than one are
        ///     specified, their per-category maximum verbosity will be the same.</param>
        /// <param name = "level">The maximum verbosity level to set to the specified categories.
        ///     This includes less verbose levels.</param>
        public static void SetLevel<TEnum>(TEnum categoryFlags, LogLevel level) where TEnum : struct, IConvertible
        {
            LoggerGeneric<TEnum> logger = LoggerRegistry.GetLogger<TEnum>();
            // With several flags, each one receives the same level. Other categories keep their
            // levels.
            logger.SetLevel(categoryFlags.ToInt32(null), level);
        }

        /// <summary>
        /// Set the global maximum verbosity level for the all categories defined under the specified type.
        /// </summary>
        /// <param name = "level">The maximum verbosity level to set across all the categories.</param>
        public static void SetGlobalLevel<TEnum>(LogLevel level) where TEnum : struct, IConvertible
        {
            LoggerGeneric<TEnum> logger = LoggerRegistry.GetLogger<TEnum>();
            // Adds to the per-category levels rather than replacing them. A category stays enabled
            // up to the higher of its own level and the global one.
            logger.SetGlobalLevel(level);
        }
        
        /// <summary>
        /// Try to set the maximum verbosity level for the specified category.
        /// </summary>
        /// <param name = "loggerCategoryType">An enum type under which the category is defined.</param>
        /// <param name = "loggerCategory">The category to set the level of.</param>
        /// <param name = "logLevel">The maximum verbosity level to set the specified category to.</param>
        /// <returns>
        ///     True if the level for the specified category was successfully set.
        ///     False if the specified category type is not a valid logging category type.
        /// </returns>
        public static bool TrySetLevel(Type loggerCategoryType, Enum loggerCategory, LogLevel logLevel)
        {
            LoggerBase logger;
            // Getting the logger also creates and registers it, so a previously unused enum type
            // succeeds here.
            if (LoggerRegistry.TryGetOrCreateLogger(loggerCategoryType, out logger))
            {
                logger.SetLevel(Convert.ToInt32(loggerCategory), logLevel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Try to set the global maximum verbosity level for all the categories defined under the specified type.
        /// </summary>
        /// <param name = "loggerCategoryType">An enum type under which the categories are defined.</param>
        /// <param name = "level">The maximum verbosity level to set across all the categories.</param>  
        /// <returns>
        ///     True if the global logging level for the logging category type was successfully set.
        ///     False if the specified category type is not a valid logging category type.
        /// </returns>
        public static bool TrySetGlobalLevel(Type loggerCategoryType, LogLevel level)
        {
            LoggerBase logger;
            if (LoggerRegistry.TryGetOrCreateLogger(loggerCategoryType, out logger))
            {
                logger.SetGlobalLevel(level);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set the logging levels back to their defaults.
        /// </summary>
        public static void Reset()
        {
            // Only loggers that already exist are reset. Their registration stays, but every
            // per-category level is cleared and the global level goes back to WARNING.
            foreach (KeyValuePair<Type, LoggerBase> pair in LoggerRegistry.ListLoggers())
            {
                pair.Value.Reset();
            }
        }

        /// <summary>
        /// Get the enum type by the fully qualified namespace.Typename.
        /// </summary>
        /// <param name="typeName">A string of format namespace.Typename, e.g. MyApp.MyNamespace.MyEnum</param>
        /// <param name="enumType">The resulting enum type, or null if the namespace.Typename is not in any
        /// assemblies or is not an enum.</param>
        public static bool TryGetEnumType(string typeName, out Type enumType)
        {
            // Assemblies are searched in the order the AppDomain returns them. The first enum with
            // that full name wins. A name that is not an enum in an earlier assembly does not stop
            // the search.
            foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                enumType = a.GetType(typeName);
                if(enumType != null && enumType.IsEnum)
                {
                    return true;
                }
            }
            enumType = null;
            return false;
        }

        /// <summary>
        /// Returns "" for a null or empty array. Null elements are written as "null" instead of
        /// throwing.
        /// </summary>
        private static string ObjectsToString(object[] objs, string separator) {
            if (objs == null || objs.Length == 0) {
              return "";
            }

            StringBuilder sb = new StringBuilder((objs[0] == null) ? "null" : objs[0].ToString());
            for (int i = 1; i < objs.Length; ++i) {
              sb.Append(separator).Append((objs[i] == null) ? "null" : objs[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// The context derived from the arguments: the first one that is a UnityEngine.Object, or
        /// null when there is none or no arguments at all.
        /// </summary>
        private static UnityEngine.Object AutoContext(object[] objs)
        {
            return objs == null ? null : objs.OfType<UnityEngine.Object>().FirstOrDefault();
        }
    }
}
