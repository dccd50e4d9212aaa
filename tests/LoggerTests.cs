// Logger and the console are process-wide, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Logging.Tests
{
    using System;
    using System.IO;
    using Xunit;

    [Flags]
    public enum TestCategories
    {
        NETWORK = 1,
        AI = 2,
        UI = 4
    }

    /// <summary>
    /// Each test starts from the default levels, logs on its own thread, and reads what the
    /// stand-in console printed.
    /// </summary>
    public class LoggerTests : IDisposable
    {
        private readonly TextWriter console = Console.Out;
        private readonly StringWriter output = new StringWriter();

        public LoggerTests()
        {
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
            return output.ToString().Replace(Environment.NewLine, "\n");
        }

        [Fact]
        public void WarningJoinsArgumentsAndTakesTheirObjectAsContext()
        {
            UnityEngine.Object context = new UnityEngine.Object();
            Logger.Warning(TestCategories.NETWORK, "lost", context, 3);
            Assert.Equal("LogWarning: lost -- UnityEngine.Object -- 3 [context: UnityEngine.Object]\n", Printed());
        }
    }
}
