// Stand-in for the Unity engine's UnityEngine assembly, not the real one: only the members that src/ calls.
// Inside Unity the engine's own UnityEngine assembly replaces this file.
namespace UnityEngine
{
    using System;

    /// <summary>
    /// Stand-in for the base class of everything the engine can reference, such as a log message's context.
    /// </summary>
    public class Object
    {
    }

    /// <summary>
    /// Stand-in for the engine's console: each call writes one line to standard output that names
    /// the function, the message and the context where one was given.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message, Object context) { Write("Log", message, context); }
        public static void LogWarning(object message, Object context) { Write("LogWarning", message, context); }
        public static void LogError(object message, Object context) { Write("LogError", message, context); }

        private static void Write(string function, object message, Object context)
        {
            Console.WriteLine(context == null ? function + ": " + message : function + ": " + message + " [context: " + context + "]");
        }
    }
}
