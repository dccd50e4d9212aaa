// Logger and the console are process-wide, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Logging.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using Xunit;

    [Flags]
    public enum TestCategories
    {
        NETWORK = 1,
        AI = 2,
        UI = 4
    }

    public enum OtherCategories
    {
        SOUND = 1
    }

    /// <summary>
    /// Logs under AI, so once AI is set to INFO the test expects the LogDebug call to leave no line
    /// while the other three print with their format arguments filled in.
    /// </summary>
    public class AiScript : Loggable<TestCategories>
    {
        protected override TestCategories category { get { return TestCategories.AI; } }

        public void LogEachLevel()
        {
            LogDebug("debug {0}", 1);
            Log("info {0}", 2);
            LogWarning("warning {0}", 3);
            LogError("error {0}", 4);
        }
    }

    /// <summary>
    /// Derives from LoggableBehaviour, which the context test assigns to a UnityEngine.Object
    /// variable, so an instance can be passed as a message's context and prints as its type name.
    /// </summary>
    public class UiBehaviour : LoggableBehaviour<TestCategories>
    {
        protected override TestCategories category { get { return TestCategories.UI; } }

        public void LogEachLevel()
        {
            Log("info {0}", 2);
            LogWarning("warning {0}", 3);
            LogError("error {0}", 4);
        }
    }

    /// <summary>
    /// Each test starts from the default levels, logs on its own thread, and reads what the
    /// stand-in console printed.
    /// </summary>
    public class LoggerTests : IDisposable
    {
        /// <summary>
        /// Keeps the process console so Dispose can put it back after the test redirects standard
        /// output.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();

        public LoggerTests()
        {
            // Reset drops every level set by an earlier test, and a null MainThread makes calls
            // from any thread print at once instead of waiting.
            Logger.Reset();
            Logger.MainThread = null;
            Console.SetOut(output);
        }

        public void Dispose()
        {
            Console.SetOut(console);
        }

        private string Printed()
        {
            // Line endings are normalised so the expected strings can use "\n" on every platform.
            return output.ToString().Replace(Environment.NewLine, "\n");
        }

        [Fact]
        public void LevelsFilterByCategoryAndEnumType()
        {
            Logger.Error(TestCategories.AI, "error");
            Logger.Warning(TestCategories.AI, "warning");
            Logger.Info(TestCategories.AI, "hidden");
            Logger.SetLevel(TestCategories.AI, LogLevel.DEBUG);
            Logger.Debug(TestCategories.AI, "ai debug");
            Logger.Debug(TestCategories.UI, "hidden");
            // A combined category passes when any of its flags allows the level: UI is still at
            // the default, but AI is at DEBUG, so this prints.
            Logger.Debug(TestCategories.UI | TestCategories.AI, "either flag");
            Logger.SetLevel(TestCategories.AI, LogLevel.INFO);
            Logger.Debug(TestCategories.AI, "hidden");
            Logger.Info(TestCategories.AI, "ai info");
            // The global level covers NETWORK, which has no level of its own.
            Logger.SetGlobalLevel<TestCategories>(LogLevel.DEBUG);
            Logger.Debug(TestCategories.NETWORK, "global debug");
            // Levels are kept per enum type, so the TestCategories global level does not reach
            // SOUND, even though SOUND has the same bit value as NETWORK.
            Logger.Info(OtherCategories.SOUND, "hidden");
            Assert.Equal("LogError: error\nLogWarning: warning\nLog: ai debug\nLog: either flag\nLog: ai info\nLog: global debug\n", Printed());
        }

        [Fact]
        public void MessagesJoinConcatOrFormatTheirArguments()
        {
            // Plain arguments are joined with " -- ", and a null argument prints as "null".
            Logger.Warning(TestCategories.UI, "a", null, 3);
            Logger.Warning(TestCategories.UI);
            Logger.WarningConcat(TestCategories.UI, "x=", 5);
            Logger.WarningFormat(TestCategories.UI, "{1}/{0}", 1, 2);
            // Info is filtered out before the format string is used, so a missing {1} argument
            // throws nothing here.
            Logger.InfoFormat(TestCategories.UI, "{1}", 1);
            // A warning passes the filter, so the same bad format string reaches formatting and
            // throws.
            Assert.Throws<FormatException>(() => Logger.WarningFormat(TestCategories.UI, "{1}", 1));
            Assert.Equal("LogWarning: a -- null -- 3\nLogWarning: \nLogWarning: x=5\nLogWarning: 2/1\n", Printed());
        }

        [Fact]
        public void EachLevelWritesThroughItsConsoleFunction()
        {
            Logger.SetGlobalLevel<TestCategories>(LogLevel.DEBUG);
            // Debug and Info both go through Debug.Log; only Warning and Error have console
            // functions of their own.
            Logger.Debug(TestCategories.UI, "d");
            Logger.Info(TestCategories.UI, "i");
            Logger.Warning(TestCategories.UI, "w");
            Logger.Error(TestCategories.UI, "e");
            Assert.Equal("Log: d\nLog: i\nLogWarning: w\nLogError: e\n", Printed());
        }

        [Fact]
        public void ContextIsTheFirstObjectArgumentUnlessGiven()
        {
            UnityEngine.Object found = new UnityEngine.Object();
            UnityEngine.Object given = new UiBehaviour();
            // The first UnityEngine.Object argument becomes the context and is still printed in
            // the message.
            Logger.Warning(TestCategories.NETWORK, "lost", found, 3);
            Logger.Error(TestCategories.NETWORK, "none");
            // An explicit context takes the place of the one that would be found among the
            // arguments.
            Logger.ErrorWithExplicitContext(given, TestCategories.NETWORK, "kicked", found);
            Assert.Equal("LogWarning: lost -- UnityEngine.Object -- 3 [context: UnityEngine.Object]\n"
                + "LogError: none\n"
                + "LogError: kicked -- UnityEngine.Object [context: Logging.Tests.UiBehaviour]\n", Printed());
        }

        [Fact]
        public void LoggableLogsUnderItsCategoryAtEachLevel()
        {
            Logger.SetLevel(TestCategories.AI, LogLevel.INFO);
            new AiScript().LogEachLevel();
            Assert.Equal("Log: info 2\nLogWarning: warning 3\nLogError: error 4\n", Printed());
        }

        [Fact]
        public void LoggableBehaviourLogsUnderItsCategoryAtEachLevel()
        {
            Logger.SetLevel(TestCategories.UI, LogLevel.INFO);
            new UiBehaviour().LogEachLevel();
            Assert.Equal("Log: info 2\nLogWarning: warning 3\nLogError: error 4\n", Printed());
        }

        [Fact]
        public void OtherThreadsWaitForTheMainThreadOnlyWhileItIsSet()
        {
            Logger.MainThread = Thread.CurrentThread;
            Thread worker = new Thread(() =>
            {
                Logger.Warning(TestCategories.NETWORK, "first");
                Logger.Error(TestCategories.NETWORK, "second");
            });
            worker.Start();
            worker.Join();
            Logger.Error(TestCategories.NETWORK, "main");
            // With MainThread set, the worker's two calls are held back, and only the main
            // thread's call has printed.
            Assert.Equal("LogError: main\n", Printed());

            // Each held-back call prints in order, followed by "<background thread>" and a stack
            // trace whose first line names this test class and file. The trace length varies, so
            // the second call is located by search rather than by a fixed index.
            Logger.ProcessDeferredCalls();
            string[] lines = Printed().Split('\n');
            Assert.Equal("LogWarning: first", lines[1]);
            Assert.Equal("<background thread>", lines[2]);
            Assert.StartsWith("Logging.Tests.LoggerTests", lines[3]);
            Assert.Contains("LoggerTests.cs:", lines[3]);
            int second = Array.IndexOf(lines, "LogError: second");
            Assert.True(second > 3);
            Assert.Equal("<background thread>", lines[second + 1]);

            // Clearing MainThread makes a worker's call print immediately again.
            Logger.MainThread = null;
            output.GetStringBuilder().Clear();
            worker = new Thread(() => Logger.Error(TestCategories.NETWORK, "at once"));
            worker.Start();
            worker.Join();
            Assert.Equal("LogError: at once\n", Printed());
        }

        [Fact]
        public void LevelsAreReadAndSetByType()
        {
            Type type;
            // A name that resolves to a class rather than an enum is rejected.
            Assert.False(Logger.TryGetEnumType("Logging.Tests.LoggerTests", out type));
            Assert.True(Logger.TryGetEnumType("Logging.Tests.TestCategories", out type));
            Assert.Equal(typeof(TestCategories), type);

            // GetLevel gives null for a category that has no level of its own.
            Assert.Null(Logger.GetLevel(type, TestCategories.UI));
            Assert.True(Logger.TrySetLevel(type, TestCategories.UI, LogLevel.OFF));
            Assert.True(Logger.TrySetLevel(type, TestCategories.AI, LogLevel.INFO));
            Assert.Equal(LogLevel.OFF, Logger.GetLevel(type, TestCategories.UI));
            Assert.Equal(LogLevel.INFO, Logger.GetLevel(type, TestCategories.AI));

            // The registry holds exactly one logger for each enum type.
            LoggerBase logger = Assert.Single(LoggerRegistry.ListLoggers(), pair => pair.Key == type).Value;
            Assert.Equal(LogLevel.INFO, logger.GetMaxVerbosityLevel((int)TestCategories.AI, includeGlobal: true));
            Assert.True(Logger.TrySetGlobalLevel(type, LogLevel.DEBUG));
            // With includeGlobal, the result is the more verbose of the two: DEBUG from the global
            // level rather than AI's own INFO.
            Assert.Equal(LogLevel.DEBUG, logger.GetMaxVerbosityLevel((int)TestCategories.AI, includeGlobal: true));
            Logger.Debug(TestCategories.NETWORK, "global debug");
            Assert.Equal("Log: global debug\n", Printed());

            // Another thread creates loggers for the runtime's enum types while this one lists them.
            Type[] enumTypes = Array.FindAll(typeof(object).Assembly.GetTypes(), t => t.IsEnum && t.IsPublic);
            // Setting a global level creates a logger for each of the core library's public enum
            // types on another thread.
            Thread worker = new Thread(() => Array.ForEach(enumTypes, t => Logger.TrySetGlobalLevel(t, LogLevel.WARNING)));
            worker.Start();
            while (worker.IsAlive)
            {
                // Meanwhile this thread keeps listing loggers, checking that listing stays usable
                // while new ones are added.
                Assert.NotEmpty(LoggerRegistry.ListLoggers());
            }
            Assert.All(enumTypes, t => Assert.Contains(LoggerRegistry.ListLoggers(), pair => pair.Key == t));
        }

        [Fact]
        public void ResetRestoresTheDefaults()
        {
            Logger.SetLevel(TestCategories.AI, LogLevel.DEBUG);
            Logger.SetGlobalLevel<TestCategories>(LogLevel.OFF);
            // Reset clears both the per-category and the global levels, so Info is hidden again
            // and Warning still prints.
            Logger.Reset();
            Assert.Null(Logger.GetLevel(typeof(TestCategories), TestCategories.AI));
            Logger.Info(TestCategories.AI, "hidden");
            Logger.Warning(TestCategories.AI, "warning");
            Assert.Equal("LogWarning: warning\n", Printed());
        }
    }
}
