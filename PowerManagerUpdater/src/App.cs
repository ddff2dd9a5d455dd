namespace PowerManagerUpdater
{
    using System;
    using System.Linq;
    using System.Windows;

    /// <summary>
    /// The updater's entry point. DorroVik starts it as "&lt;build&gt; &lt;type&gt; -c -p x64|x86" (check only),
    /// then with -u (ask) and last with neither (show the update and download it).
    /// </summary>
    public static class App
    {
        /// <summary>
        /// The editions in the order the feedback service numbers them (WidgetUserFeedbackClass).
        /// </summary>
        private static readonly string[] VersionTypes = { "std", "pro", "lite" };

        public static int CurrentBuild { get; private set; }

        public static int VersionType { get; private set; }

        public static bool IsQuestionForUpdate { get; private set; }

        public static bool OnlyCheckForUpdate { get; private set; }

        public static bool Isx64 { get; private set; }

        [STAThread]
        public static int Main(string[] args)
        {
            ReadArguments(args);
            Application application = new Application();
            return application.Run(new MainWindow());
        }

        /// <summary>
        /// A missing or unreadable build gives 0, on which MainWindow shuts down.
        /// </summary>
        public static void ReadArguments(string[] args)
        {
            int build;
            CurrentBuild = args.Length > 0 && int.TryParse(args[0], out build) ? build : 0;
            VersionType = args.Length > 1 ? Array.IndexOf(VersionTypes, args[1]) : -1;
            OnlyCheckForUpdate = args.Contains("-c");
            IsQuestionForUpdate = args.Contains("-u");
            int platform = Array.IndexOf(args, "-p") + 1;
            Isx64 = platform > 0 && platform < args.Length && args[platform] == "x64";
        }
    }
}
