/*
 * Backs up the top-level files of one folder into a folder named for today's date, then runs a
 * flush program, and exits with 0 only when that run succeeds. Main first sets the help text and
 * the argument definitions, whose handlers fill the static fields below. It then parses the
 * command line, opens the log and loads the settings, which can also feed arguments to the same
 * handlers. Last, it reads the backup settings and copies the files. Every failure after the log
 * opens closes Cns before returning 1.
 */
using System;
using System.IO;
using ConsLib;

namespace Example
{
    /// <summary>
    /// Copies the files of a source folder into a dated backup folder, logging as it goes.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Used when no /log flag is given; the /log handler replaces it with a full path.
        /// </summary>
        private static string logFolder = "/tmp/conslib-example";
        /// <summary>
        /// Stays null unless /config is given, and is passed to LoadConfigFile as it stands.
        /// </summary>
        private static string configFile = null;
        /// <summary>
        /// Set only by the simple-argument handler, either from the command line or from a
        /// CmdLnArgs section in the settings.
        /// </summary>
        private static string sourceFolder = null;

        public static int Main(string[] args)
        {
            Cns.InitializeCns();
            Cns.CmdLnHelp = new string[] {
                Cns.ArgTitleStr,
                "  Example [/log:<folder>] [/config:<file>] [<source folder>]",
                "    /log:<folder>     the folder for example.log (default: /tmp/conslib-example)",
                "    /config:<file>    the settings file (default: config.xml)",
                "    <source folder>   the folder to back up (default: the settings' CmdLnArgs)",
                Cns.ArgSyntaxHelpTxt };

            CommandLine cmdLine = new CommandLine(2, 1, Cns.CmdLnHelpOption.ShowHowToGetHelp);
            // The handlers run inside ParseArgs, so GetFullPath resolves a relative folder against
            // the working directory at parse time.
            cmdLine.DefineFlagArg("log", "log folder", false, false, true, true,
                delegate(CommandLineFlagArg arg) { logFolder = Path.GetFullPath(arg.argContent); return true; });
            cmdLine.DefineFlagArg("config", "settings file", false, false, true, true,
                delegate(CommandLineFlagArg arg) { configFile = Path.GetFullPath(arg.argContent); return true; });
            // Returning Directory.Exists turns a source folder that does not exist into a parse
            // failure, so Main stops with 1.
            cmdLine.DefineSimpleArg(false, true, 0, "source folder",
                delegate(CommandLineArg arg) { sourceFolder = arg.argContent; return Directory.Exists(sourceFolder); });
            // Stored before the settings load so that their CmdLnArgs section can reach these same
            // handlers. As the settings tests show, a flag already given on the command line keeps
            // its command-line value.
            Cns.cmdLn = cmdLine;
            if (!cmdLine.ParseArgs(ref args)) return 1;

            // Nothing is open yet if this fails, so Main returns without closing Cns.
            if (!Cns.OpenLogFile(logFolder, "example.log")) return 1;
            if (!Cns.LoadConfigFile(configFile, false)) { Cns.CloseCns(); return 1; }
            ConfigFile config = Cns.config;
            double version;
            config.getFloatByName("version", out version);
            Cns.ShowBanner("ConsLib example: backup", "version " + version.ToString("0.0"), true, true);

            int syncSeconds;
            // A missing syncSeconds setting falls back to the library's default time limit.
            if (!config.getIntByName("syncSeconds", out syncSeconds)) syncSeconds = Cns.defaultTimeout;
            string backupName = config.getStringByName("backupName", "backup");
            // When 'backups' is not defined, the default 'backups' comes back unchanged, without a
            // trailing backslash.
            string backups = config.getFullPathByName("backups", "backups");
            string syncProgram = config.getFilePathByName("syncProgram", "sync");

            // Gives a folder under backups named from backupName and the date, emptied of any
            // earlier content, so a second run on the same day replaces that day's backup. Null
            // means the folder could not be made.
            string datedFolder = Cns.GetEmptyDatedFolder(backups, backupName, DateTime.Now);
            if (datedFolder == null) { Cns.CloseCns(); return 1; }

            // A 22-character dotted first column lines the four labels up with their values.
            Cns.SetColumn(0, 22, '.');
            Cns.WriteNewLine();
            Cns.TwoColumnWrite("Source folder", " " + sourceFolder, true, true);
            Cns.TwoColumnWrite("Backup folder", " " + datedFolder, true, true);
            Cns.TwoColumnWrite("Sync program", " " + syncProgram, true, true);
            Cns.TwoColumnWrite("Sync time limit", " " + syncSeconds + " seconds", true, true);
            Cns.WriteNewLine();

            Cns.ReportOperationStart("copying", true, true);
            // Only the top-level files are copied and subfolders are not walked; any negative copy
            // result stops the run.
            foreach (string file in Directory.GetFiles(sourceFolder))
                if (Cns.copyNewerFile(file, datedFolder) < 0) { Cns.CloseCns(); return 1; }
            Cns.ReportOperationEnd("Copied the files of '" + sourceFolder + "'.", true, true);

            // Runs the flush program with no arguments from the working directory and stops it
            // after syncSeconds; its result decides the exit code.
            bool synced = Cns.runProcess(syncProgram, "", Environment.CurrentDirectory, "sync",
                                         "Flushing the backup to disk...", syncSeconds, true);
            Cns.ReportTotalElapsedTime(true, true);
            Cns.CloseCns();
            return synced ? 0 : 1;
        }
    }
}
