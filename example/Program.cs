namespace Example
{
    using System;
    using System.Threading;
    using Logging;

    /// <summary>
    /// The categories the game's scripts log under, one flag bit each.
    /// </summary>
    [Flags]
    public enum GameCategories
    {
        NETWORK = 1,
        AI = 2,
        UI = 4
    }

    /// <summary>
    /// A plain script class that logs under AI.
    /// </summary>
    public class Pathfinder : Loggable<GameCategories>
    {
        protected override GameCategories category { get { return GameCategories.AI; } }

        public void Search()
        {
            LogDebug("searching from node {0}", 3);
            Log("found a path of {0} steps", 7);
            LogWarning("path blocked at node {0}", 5);
            LogError("no path left");
        }
    }

    /// <summary>
    /// A networked script that logs under NETWORK.
    /// </summary>
    public class Player : LoggableBehaviour<GameCategories>
    {
        protected override GameCategories category { get { return GameCategories.NETWORK; } }

        public void Connect()
        {
            Log("connecting");
            LogWarning("slow link: {0} ms", 300);
            LogError("disconnected");
        }
    }

    public static class Program
    {
        public static void Main()
        {
            Logger.MainThread = Thread.CurrentThread;
            Player player = new Player();

            // Filtering: by default only warnings and errors print; SetLevel opens one category.
            Logger.Info(GameCategories.UI, "not shown");
            Logger.Warning(GameCategories.UI, "menu", null, 2);
            Logger.SetLevel(GameCategories.AI, LogLevel.DEBUG);
            Logger.SetLevel(GameCategories.NETWORK, LogLevel.INFO);
            Logger.Debug(GameCategories.AI | GameCategories.UI, "AI is at DEBUG");

            // Message forms, the console function per level and the context.
            Logger.InfoConcat(GameCategories.AI, "fps=", 60);
            Logger.ErrorFormat(GameCategories.NETWORK, "{0} lost {1} packets", player, 4);
            Logger.WarningWithExplicitContext(player, GameCategories.NETWORK, "kicked");

            // The two base classes.
            new Pathfinder().Search();
            player.Connect();

            // A call from another thread waits for the main thread.
            Thread worker = new Thread(() => Logger.Error(GameCategories.NETWORK, "from a worker"));
            worker.Start();
            worker.Join();
            Logger.ProcessDeferredCalls();

            // Levels by type at run time, then back to the defaults.
            Type type;
            if (Logger.TryGetEnumType("Example.GameCategories", out type) && Logger.TrySetGlobalLevel(type, LogLevel.INFO))
            {
                Logger.Info(GameCategories.UI, "UI level", Logger.GetLevel(type, GameCategories.UI), "AI level", Logger.GetLevel(type, GameCategories.AI));
            }
            Logger.Reset();
            Logger.Debug(GameCategories.AI, "not shown");
            Logger.Warning(GameCategories.AI, "after Reset, AI level", Logger.GetLevel(type, GameCategories.AI));
        }
    }
}
