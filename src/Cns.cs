using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Xml;

namespace ConsLib
{
    /// <summary>
    /// A class with static methods and properties that display formatted information to the console,
    /// and/or write information to a log-file that the user has set up using the equivalent 'log file'
    /// methods.  The static methods can write strings of different lengths to aligned columns within a
    /// line of output, or show the operation of a process that is going on (.NET Framework 2.0+).
    /// </summary>
    public static class Cns
    {

        // general properties that specify the standard values of main the console, logfile & timing constants...
        private static int margin = 2;       // the standard minimum number of spaces from the left edge of the screen
        private static int levSize = 2;      // the standard added number of spaces for each level in hierarchy
        private static int curLevel = 0;     // the current level of indentation
        private static int minLevel = 0;     // the minimum allowable level
        private static int maxLevel = 32;    // the maximum allowable level
        private static int curIndent = 0;    // the standard number of spaces to indent output at current level
        private static int lineLen = 80;       // the standard character length of lines
        // parameters used by the TwoColumnWrite and FourColumnWrite methods...
        public const int maxColumns = 12;     // max. number of columns used (indexed from 0-11)
        public const int defaultTimeout = 300;  // the default timeout for processes (in seconds)
        // return values used by copyNewerFile and IsSrcFileNewer...
        public const int errorValue = -2;
        public const int emptyValue = -1;
        public const int noActValue = 0;
        public const int createValue = 1;
        public const int updateValue = 2;
        // flags used by WriteError...
        public const int SINGLE_LINE_BEFORE_FLAG = 1;
        public const int DOUBLE_LINE_BEFORE_FLAG = 2;
        public const int LINE_BEFORE_MASK = 3;
        public const int SINGLE_LINE_AFTER_FLAG = 4;
        public const int DOUBLE_LINE_AFTER_FLAG = 8;
        public const int LINE_AFTER_MASK = 12;
        private static int colMargin = 2;       // the left-margin for the formatted columns
        private static char colMarChar = ' ';   // the fill character for the column margin
        private static int[] colWidth = new int[maxColumns];    // default column widths
        private static char[] colChar = new char[maxColumns];   // column fill characters
        private static DateTime startTime = DateTime.MinValue;  // hold the starting time in SetStartTime & others
        private static DateTime procStart = DateTime.MinValue;  // holds start time of a operation/process run
        private static int standardTimeout = defaultTimeout;    // the standard timeout for processes (300 seconds)
   
        /// <summary>
        /// it is assumed that if Cns.Log is not null then there is a valid log file and a stream writer was established for it
        /// </summary>
        private static StreamWriter log = null;
        private static string logName;
        private static string logPath;
        private static string curFileName;
        private static int curLineNum;
        public static string[] cmdLnHelp = null;
        public static ConfigFile config = null;
        public static CommandLine cmdLn = null;
        public static bool waiting = false;
        public static bool piped = false;
        public static StreamWriter Log { get { return log; } }
        public static string[] CmdLnHelp { get { return cmdLnHelp; } set { cmdLnHelp = value; } }
        /// <summary>
        /// Setting the level goes through setIndent, so an out-of-range value is clamped rather
        /// than stored.
        /// </summary>
        public static int IndentLevel { get { return curLevel; }  set { curLevel = value; setIndent(); } }
        public static int LeftMargin { get { return margin; }  set { margin = value; setIndent(); } }
        public static int ColumnMargin { get { return colMargin; } set { colMargin = value; } }
        public static char ColumnMarginCharacter { get { return colMarChar; } set { colMarChar = value; } }
        public static int IndentLevelSize { get { return levSize; } set { levSize = value; setIndent(); } }
        public static int MinIndentLevel  { get { return minLevel; }  set {
            // The minimum is clamped to 0..maxLevel. The initial value is 0.
            minLevel = value < 0 ? 0 : (value > maxLevel ? maxLevel : value);  setIndent(); } }
        public static int MaxIndentLevel { get { return maxLevel; }  set {
            // The maximum is capped at 32 and never drops below the current minimum.
            maxLevel = value > 32 ? 32 : (value < minLevel ? minLevel : value);  setIndent(); } }
        /// <summary>
        /// The length is clamped to 10..510. Separator, banner and progress widths all derive from
        /// it.
        /// </summary>
        public static int LineLength { get { return lineLen; } set { lineLen = value < 10 ? 10 : (value > 510 ? 510 : value); } }
        public static int StandardTimeout { get { return standardTimeout; }
            // Values outside 0..100000 become 0 rather than being clamped to the nearest limit.
            set { standardTimeout = (value < 0 || value > 100000) ? 0 : value; } }
        public static string CurFile { get { return curFileName; } set { curFileName = value; } }
        public static int CurLine { get { return curLineNum; } set { curLineNum = value; } }

        // the empty string, new-line string, and other standard string values used...
        public static string backslash = "\\";
        public static string defaultConfigName = "config.xml";
        public static string userHomeFolder = "%HOMEDRIVE%%HOMEPATH%\\";
        public static string fullDateFormat = "dddd, d MMM yyyy' at 'h:mm tt";
        public static string fileDateFormat = "_yyyy-MM-dd";
        public static string hourStr = " hours, ";
        public static string minuteStr = " minutes, ";
        public static string secondStr = " seconds";
        public static string errStr = "  ERROR: ";
        public static string warnStr = "  WARNING: ";
        public static string fileWarningStr = "  File Warning: ";
        public static string fileErrStr = "  File ERROR: ";
        public static string procPrefix = "--  ";
        public static string cmdLnErrStr = "  Command-Line ERROR: ";
        public static string ReasonStr = "\r\n    Reason: ";
        public static string getHelpStr =
            "    (to get command-line help, run the program with the -? flag)";
        public static string emptyStr = "";
        public static string newLn = "\r\n";
        public static string[] signal = new string[] { "|", "/", "-", "\\" };
        public static string ArgTitleStr = "  Command-Line Arguments\r\n  ----------------------";
        public static string ArgSyntaxHelpTxt = "  Command-line flag arguments that are followed by a value may be separated"
          + "\r\n  from that value by a colon (for example, /x:100 ), or an equal sign ( /x=100 ),"
          + "\r\n  or a space character, with the flag and its content in quotes ( \"/x 100\" ),"
          + "\r\n  or the value may appear as the next argument after the flag ( /x 100 ).\r\n";
        public static string ArgNotCaseSensStr = "  Command-line arguments and values are NOT case-sensitive in this program.\r\n";

        /// <summary>
        /// the options for how much help to show with a command-line error
        /// </summary>
        public enum CmdLnHelpOption
        {
            ErrorMessageOnly = 0,
            ErrMsgPlusBottomLine = 1,
            ShowHowToGetHelp = 2,
            ShowCmdLnHelpText = 3,
        }

        /// <summary>
        /// Must run before any waiting output: it records the program start time, resets all column
        /// widths and fill characters, and decides whether the spinner can be drawn.
        /// </summary>
        public static void InitializeCns()
        {
            startTime = System.DateTime.Now;
            for (int i = 0; i < maxColumns; i++) //set default column widths and fill characters
            {
                colWidth[i] = 12;
                colChar[i] = ' ';
            }

            // on various hardware platforms the setting of the console CursorLeft and CursorTop throws
            // an exception, which mean that the program is being piped.  So we test that here, and set
            // the Cns.piped boolean value accordingly, so that we don't print the signalling
            // characters '|' '/' '-' '\' when we are waiting...
            try
            {
                // Reading and setting the cursor position throws IOException when output is
                // redirected. The spinner needs to move the cursor, so in that case it is turned
                // off for the rest of the run. The position saved here is overwritten when waiting
                // starts.
                cursorLeft = System.Console.CursorLeft;
                cursorTop = System.Console.CursorTop;
                System.Console.SetCursorPosition(cursorLeft, cursorTop);
            }
            catch (System.IO.IOException)
            {
                // Once set, piped stays true. StartWaitingForOperation then never starts the
                // timer, and waitForProcess waits without drawing the rotation.
                piped = true;
            }
        }


        // the main parameters used for logfiles...
        public static bool logFileIsOpen = false;    // a flag showing that a log-file is open

        /// <summary>
        /// reports ending time, closes log file if needed
        /// </summary>
        public static void CloseCns()
        {
            // A wait still in progress is finished as a success, so the timer is disposed and the
            // elapsed time is written before the log closes.
            if (waiting) StopWaitingOperationSucceeded(null);    // messages will print as necessary on errors
            // The log is closed last, so the elapsed-time lines from the line above still reach
            // the file.
            if (logFileIsOpen) CloseLogFile();
        }

        /// <summary>
        /// Loads a config file, either into a new config or adding to the previously loaded one
        /// </summary>
        /// <param name="configFileSpec">the file spec of the config file</param>
        /// <param name="addToPreviousFile">if false, then clear any previously loaded config first</param>
        /// <returns>the result of loading the config file</returns>
        public static bool LoadConfigFile(string configFileSpec, bool addToPreviousFile)
        {
            // The first call creates the config. Later calls either merge into it or clear it
            // first. The current directory and the parsed command line are passed through to the
            // loader.
            if (config == null) config = new ConfigFile();
            else if (!addToPreviousFile) config.Clear();
            return config.LoadConfigFile(configFileSpec, Environment.CurrentDirectory, cmdLn);
        }


        //------ These methods set the console parameters for formatted output lines --------
        // These methods set the values for left margin & level indentation widths
        /// <summary>
        /// Sets the standard indentation settings for a program.  This is used by Report(), etc. methods.
        /// </summary>
        /// <param name="marginSize">the standard minimum offset from the edge of the console window.</param>
        /// <param name="levelSize">the standard added number of spaces for each level of indentation.</param>
        /// <param name="cur">the current indentation level (will be adjusted as necessary).</param>
        /// <param name="min">the minimum indentation level.</param>
        /// <param name="max">the maximum indentation level.</param>
        public static void SetIndentSettings(int marginSize, int levelSize, int cur, int min, int max)
        {
            // The fields are assigned without checks. setIndent then clamps curLevel into the
            // min..max range and recomputes curIndent.
            levSize = levelSize;
            margin = marginSize;
            curLevel = cur;
            minLevel = min;
            maxLevel = max;
            setIndent();
        }

        /// <summary>
        /// Sets the current indent level to one more than its current value
        /// </summary>
        public static void IncrementIndent()
        {
            // An increment past maxLevel is clamped by setIndent, so repeated calls stop at the
            // maximum.
            curLevel++;
            setIndent();
        }

        /// <summary>
        /// Sets the current indent level to one less than its current value
        /// </summary>
        public static void DecrementIndent()
        {
            // A decrement below minLevel is clamped the same way, so unmatched calls stop at the
            // minimum rather than going negative.
            curLevel--;
            setIndent();
        }


        //------ These methods set the console parameters for 2-column or 4-column output lines --------
        // These methods set the values for the column-arranged output (2 or 4 columns only)
        /// <summary>
        /// Sets the standard column settings for a program.  This is used by TwoColumnWrite(), etc. methods.
        /// </summary>
        /// <param name="leftMarginWidth">The starting position of the left margin (0-250).</param>
        /// <param name="marginFillChar">the standard margin fill-character.</param>
        public static void SetColumnMargin(int leftMarginWidth, char marginFillChar)
        {
            // Neither value is range-checked here.
            colMargin = leftMarginWidth;
            colMarChar = marginFillChar;
        }

        /// <summary>
        /// Sets the parameters for a column that is used to align text in TwoColumnWrite(), etc. methods
        /// </summary>
        /// <param name="columnIndex">An integer showing the index of the column to set (from 0-11).</param>
        /// <param name="columnWidth">An integer showing the new width of the column for alignment (from 4-510).</param>
        /// <param name="rightFillChar">The fill character to pad the output with when it is not as long as the
        /// column width (at the right end of the column).</param>
        public static void SetColumn(int columnIndex, int columnWidth, char rightFillChar)
        {
            // An index outside 0..maxColumns-1 changes no column. It is reported as an error
            // instead.
            if (columnIndex >= 0 && columnIndex < maxColumns)
            {
                colWidth[columnIndex] = columnWidth;
                colChar[columnIndex] = rightFillChar;
            }
            else ReportError("Cannot set a column with an index of " + columnIndex.ToString() + ".");
        }


        //------ These methods manipulate and measure data sent to the Console and/or Log --------
        // These methods open and use a file to log formatted output in different ways
        /// <summary>
        /// Opens a log file to which log output will be sent (if the log file is not already open).
        /// </summary>
        /// <param name="logFilePath">the path to the log-file, can literally end in "\\"or not.</param>
        /// <param name="logFileName">a name for the log-file.</param>
        /// <returns>Returns false if logFilePath is invalid or can't be created, or if the log file cannot
        /// be created.  Returns true if the log-file is already open, or if the logfile can be created.</returns>
        public static bool OpenLogFile(string logFilePath, string logFileName)
        {
            // If the log is already open, the call succeeds and the new path and name are ignored.
            // The open log keeps its original file.
            if (logFileIsOpen && log != null) return true;
            else logFileIsOpen = false;  // i.e. log == null, so start over

            logName = logFileName;
            // The path always ends in a backslash, so the name can be appended directly. For
            // example, "C:\\Logs" becomes "C:\\Logs\\".
            logPath = logFilePath.EndsWith("\\") ? logFilePath : logFilePath + "\\";
            
            if (!Directory.Exists(logPath))
            {
                try { Directory.CreateDirectory(logPath); }
                catch (Exception Oops) {
                    ReportException("Could not create the log-file folder: '" + logPath + "';", Oops.Message);
                    return false;
                }
            }
            // StreamWriter(path) overwrites any existing file with the same name rather than
            // appending.
            try { log = new System.IO.StreamWriter(logPath + logName); }
            catch (Exception Oops) {
                ReportException("Could not create the log-file: '" + logName + "';", Oops.Message);
                // log is left null on failure, so the "log != null" check at the top allows a
                // later retry.
                log = null;
                return false;
            }
            // logFileIsOpen is set only after the writer exists. Every write method relies on this
            // flag alone to mean log is usable.
            logFileIsOpen = true;
            return true;
        }

        /// <summary>
        /// Closes the log file that the Cns methods have open for log output.
        /// </summary>
        public static void CloseLogFile()
        {
            if (log != null)
            {
                // Buffered output is flushed before closing so the tail of the run is not lost.
                log.Flush();
                log.Close();
                log.Dispose();
                log = null;
                logFileIsOpen = false;
            }
        }

        /// <summary>
        /// Flushes the log file the Cns methods have open for log output (if the file is open), so that it has
        /// current data written to it before the program runs perhaps thousands of lines still to go.
        /// </summary>
        public static void FlushLog()
        {
            // Only the flag is checked. It is true only while log is non-null.
            if (logFileIsOpen) log.Flush();
        }

        /// <summary>
        /// Writes the specified message to the console, and to a log file that the user must have already
        /// opened using Cns.OpenLogFile( logPath, logName ) prior to calling this routine.
        /// </summary>
        /// <param name="line">the String to print to the console and to the opened log file if needed.</param>
        public static void WriteLine(string line)
        {
            // While the spinner is running, console output is suppressed because the timer is
            // rewriting the cursor position. The log still receives the line.
            if (!waiting) System.Console.WriteLine(line);
            if (logFileIsOpen) log.WriteLine(line);
        }

        /// <summary>
        /// Writes the specified message to the console and/or to a log file selectively.  If the specified
        /// line is to be sent to the log file, the user must have already opened the log file using 
        /// Cns.OpenLogFile( logPath, logName ).
        /// </summary>
        /// <param name="line">the String to print to the console and to the opened log file if needed.</param>
        /// <param name="toConsole">a flag indicating whether to send the output to the console.</param>
        /// <param name="toLog">a flag indicating whether to send the output to the log file (if it is open).</param>
        public static void WriteLine(string line, bool toConsole, bool toLog)
        {
            // toConsole is ignored while waiting, for the same reason as the single-argument
            // overload.
            if (toConsole && !waiting) System.Console.WriteLine(line);
            if (toLog && logFileIsOpen) log.WriteLine(line);
        }

        /// <summary>
        /// Writes a blank line to either or both the console and a log file (if the programmer has opened one
        /// using Cns.OpenLogFile( logPath, logName ) prior to calling this routine).
        /// </summary>
        public static void WriteNewLine()
        {
            if (!waiting) System.Console.WriteLine();
            if (logFileIsOpen) log.WriteLine();
        }

        /// <summary>
        /// Writes a blank line to either or both the console and a log file (if the programmer has opened one
        /// using Cns.OpenLogFile( logPath, logName ) prior to calling this routine).
        /// </summary>
        /// <param name="toConsole">a flag indicating whether to send the output to the console.</param>
        /// <param name="toLog">a flag indicating whether to send the output to the log file (if it is open).</param>
        public static void WriteNewLine(bool toConsole, bool toLog)
        {
            if (toConsole && !waiting) System.Console.WriteLine();
            if (toLog && logFileIsOpen) log.WriteLine();
        }

        /// <summary>
        /// Writes a line of single hyphens to either or both the console and a log file (if the programmer has
        /// opened one using Cns.OpenLogFile( logPath, logName ) prior to calling this routine).
        /// </summary>
        public static void WriteSingleLine()
        {
            // The hyphen line is rebuilt from lineLen on each call, so it follows any LineLength
            // change.
            if (!waiting) System.Console.WriteLine(singleLine());
            if (logFileIsOpen) log.WriteLine(singleLine());
        }

        /// <summary>
        /// Writes a line of single hyphens to either or both the console and a log file (if the programmer has
        /// opened one using Cns.OpenLogFile( logPath, logName ) prior to calling this routine).
        /// </summary>
        /// <param name="toConsole">a flag indicating whether to send the output to the console.</param>
        /// <param name="toLog">a flag indicating whether to send the output to the log file (if it is open).</param>
        public static void WriteSingleLine(bool toConsole, bool toLog)
        {
            if (toConsole && !waiting) System.Console.WriteLine(singleLine());
            if (toLog && logFileIsOpen) log.WriteLine(singleLine());
        }

        /// <summary>
        /// Writes a line of double-hyphens to either or both the console and a log file (if the programmer has
        /// opened one using Cns.OpenLogFile( logPath, logName ) prior to calling this routine).
        /// </summary>
        public static void WriteDoubleLine()
        {
            if (!waiting) System.Console.WriteLine(doubleLine());
            if (logFileIsOpen) log.WriteLine(doubleLine());
        }

        /// <summary>
        /// Writes a line of double-hyphens to either or both the console and a log file (if the programmer has
        /// opened one using Cns.OpenLogFile( logPath, logName ) prior to calling this routine).
        /// </summary>
        /// <param name="toConsole">a flag indicating whether to send the output to the console.</param>
        /// <param name="toLog">a flag indicating whether to send the output to the log file (if it is open).</param>
        public static void WriteDoubleLine(bool toConsole, bool toLog)
        {
            if (toConsole && !waiting) System.Console.WriteLine(doubleLine());
            if (toLog && logFileIsOpen) log.WriteLine(doubleLine());
        }

        /// <summary>
        /// Writes an error message to the console, as well as to a log-file (if the programmer has set up one
        /// to capture output off of this method).  The error message's form and other attributes are defined
        /// by the 'flags' integer, which can be set up by adding together constants like:
        ///     Cns.SINGLE_LINE_BEFORE_FLAG, Cns.SINGLE_LINE_AFTER_FLAG, Cns.DOUBLE_LINE_BEFORE_FLAG,
        ///     Cns.DOUBLE_LINE_AFTER_FLAG.
        /// </summary>
        /// <param name="errorMsg">a String with the error message.</param>
        /// <param name="flags">an integer with one-bit flags defining any special options to use.</param>
        public static void WriteError(string errorMsg, int flags)
        {
            // Any running spinner is stopped and the operation is reported as failed before the
            // error. This way the error starts on a fresh line and is not overwritten by the
            // timer.
            if (waiting) stopWaitingOperationFailed();

            // Flag bits: 1 is a single line before, 2 a double line before, 4 a single line after,
            // 8 a double line after. If both bits of a pair are set, the single line wins. For
            // example, 5 gives a single line above and below, and 8 gives only a double line
            // below.
            if ((flags & LINE_BEFORE_MASK) > 0) // we have some line before the message...
                System.Console.WriteLine((flags & SINGLE_LINE_BEFORE_FLAG) > 0 ? singleLine() : doubleLine());
            // The error always goes to the console, regardless of waiting, because the wait was
            // already stopped above.
            System.Console.WriteLine(errorMsg);                            // always print the error message
            if ((flags & LINE_AFTER_MASK) > 0) // we have some line below the message...
                System.Console.WriteLine((flags & SINGLE_LINE_AFTER_FLAG) > 0 ? singleLine() : doubleLine());

            if (logFileIsOpen)   // send core output to a log-file, if it is open
            {
                if ((flags & LINE_BEFORE_MASK) > 0) // we have some line before the message...
                    log.WriteLine((flags & SINGLE_LINE_BEFORE_FLAG) > 0 ? singleLine() : doubleLine());
                log.WriteLine(errorMsg);
                if ((flags & LINE_AFTER_MASK) > 0) // we have some line below the message...
                    log.WriteLine((flags & SINGLE_LINE_AFTER_FLAG) > 0 ? singleLine() : doubleLine());

                // The log is flushed after each error so that the message survives if the program
                // ends abruptly.
                log.Flush();
            }
        }

        /// <summary>
        /// Adds the output to the console, and to a log-file if one has been set up using OpenLogFile(),
        /// The output will be indented by the current indentation level set using LeftMargin(), etc.
        /// </summary>
        /// <param name="msg">The message contents to be added (as one display line) and printed.</param>
        public static void Report(string msg)
        {
            // The indent comes from curIndent, which setIndent keeps equal to margin + level *
            // levelSize.
            string s = emptyStr.PadRight(curIndent) + msg;

            if (!waiting) System.Console.WriteLine(s);  // if we are waiting then do not print to the console
            if (logFileIsOpen) log.WriteLine(s);
        }

        /// <summary>
        /// Adds the output to the console and/or a log-file, depending on the flags.  The output is also
        /// indented at the current indentation level.
        /// </summary>
        /// <param name="msg">The message contents to be added (as one display line) and printed.</param>
        /// <param name="toConsole">boolean flag, if false do not send to console</param>
        /// <param name="toLog">boolean flag, if false do not send to log-file</param>
        public static void ReportSelectively(string msg, bool toConsole, bool toLog)
        {
            WriteLine(emptyStr.PadRight(curIndent) + msg, toConsole, toLog);
        }
        public static void ReportFileMsg(string Msg, bool toConsole, bool toLog)
        {
            // While waiting, console output is dropped so that the spinner line is not corrupted.
            // The log still gets the message.
            if (waiting) toConsole = false;
            WriteLine(Msg + " on line " + curLineNum + " of '" + curFileName + "'.", toConsole, toLog);
        }

        public static void ReportProgramStartTime(int indent, bool toConsole, bool toLog)
        {   // 60 is arbitrary max. for startTime statement
            // The indent is clamped to 0..60. A negative value would make PadRight throw.
            if (indent < 0) indent = 0; else if (indent > 60) indent = 60;

            // If InitializeCns was never called, the start is taken as now, so the reported time
            // is the time of this call.
            if (startTime == DateTime.MinValue) startTime = DateTime.Now; // in case someone sets start at the end
            WriteLine(emptyStr.PadRight(indent) + "Program started at: " +
                            startTime.ToString("hh:mm:ss tt"), toConsole, toLog);
        }

        /// <summary>
        /// Sets the starting point for a process being run (for ReportTotalTimeElapsed method)
        /// </summary>
        /// <param name="msg">an optional message to report</param>
        public static void LogOperationStart(string msg)
        {
            // This resets the operation clock used by ReportOperationEnd. The message goes only to
            // the log, never to the console.
            procStart = DateTime.Now;
            if (msg != null && logFileIsOpen)
                log.WriteLine(emptyStr.PadRight(curIndent) + msg);
        }

        /// <summary>
        /// Reports the starting of a procedure to the console and log-file.  It prints the operation name indented by
        /// (curIndent + 6) and with " ...starting" with it, and it marks the start time of the operation.
        /// </summary>
        /// <param name="operationName">The title of the operation being started</param>
        /// <param name="toConsole">if true, then print the type of operation to the console</param>
        /// <param name="toLog">if true, then log the process info in the log-file</param>
        public static void ReportOperationStart(string operationName, bool toConsole, bool toLog)
        {
            // The operation clock restarts here, so each operation's elapsed time counts only from
            // its own start.
            procStart = DateTime.Now;    // set so that the Total-Time-Elapsed values aren't cumulative, but restart
            // opName is kept so the spinner callback and the failure messages can name the
            // operation.
            opName = operationName;
            WriteLine(emptyStr.PadRight(curIndent + 6) + "...starting " + operationName + "  operation...",
                            toConsole, toLog);
        }



        public static void StartWaitingForOperation(string operationName)
        {
            procStart = DateTime.Now;
            opName = operationName;

            string waitingMsg = emptyStr.PadRight(curIndent + 6) + operationName + "   ";
            // The log gets the start line now, because nothing is written to the log while the
            // spinner runs.
            if (logFileIsOpen) log.WriteLine(waitingMsg); // write beginning to the log-file before waiting
            System.Console.Write(waitingMsg);

            if (!piped)
            {   // the piped flag is set in the InitializeCns method
                // The position is saved after the operation name is written, so the spinner draws
                // in the column just after the name.
                cursorLeft = System.Console.CursorLeft;   // setCursorPosition was already called once...
                cursorTop = System.Console.CursorTop;
                rotation = 0;
                // waiting must be true before the timer starts. Otherwise the first callback,
                // which runs immediately with a 0 due time, would take the "finished" branch.
                waiting = true;
                // The callback runs on a thread-pool thread: first at once, then about every 249
                // ms. Four steps make roughly one turn per second.
                waitTimer = new System.Threading.Timer(Wait, null, 0, 249);
            }
        }
        private static System.Threading.Timer waitTimer = null;
        private static int rotation;
        private static int cursorLeft, cursorTop;
        private static string opName;

        /// <summary>
        /// The timer callback does two jobs. While waiting, it draws the next spinner character at
        /// the saved position. Once waiting is cleared, it disposes the timer and reports the end
        /// of the operation.
        /// </summary>
        private static void Wait(object nullObj)

        {
            if (waiting) // show the '-' type object...
            {
                // The cursor goes back to the same cell each tick, so the four characters
                // overwrite one another in place.
                System.Console.SetCursorPosition(cursorLeft, cursorTop);
                System.Console.Write(signal[rotation]);
                // rotation cycles through 0, 1, 2, 3 and back to 0, matching the four entries of
                // signal.
                if (rotation > 2) rotation = 0; else rotation++;
            }
            else
            {
                // This branch runs only if waiting was cleared without the timer being disposed.
                // It stops the timer and reports the end on its behalf; a callback that finds the
                // timer already disposed by a stop call reports nothing.
                if (waitTimer != null)
                {
                    waitTimer.Dispose(); waitTimer = null;
                    ReportOperationEnd(opName + " run completed.", true, true);
                }
            }
        }

        /// <summary>
        /// This is called from the error paths. The spinner cell is overwritten with a space, and
        /// the line is ended before the failure is written.
        /// </summary>
        public static void stopWaitingOperationFailed()
        {
            if (waitTimer != null)
            {
                waitTimer.Dispose(); waitTimer = null;
                System.Console.SetCursorPosition(cursorLeft, cursorTop);
                System.Console.WriteLine(" ");
            }
            // waiting is cleared here, also when waitForProcess set it without a timer, so the
            // Report call below reaches the console again.
            waiting = false;
            // The failure is written at the current indent, using the saved operation name.
            Report(errStr + "Operation '" + opName + "' failed!");
        }

        /// <summary>
        /// Calls ReportError with the given msg on the console and log-file
        /// </summary>
        /// <param name="msg">The desired error message to be reported</param>
        public static void StopWaitingOperationFailed(string msg)
        {
            // The cleanup is the same as in the parameterless overload. It is done before
            // ReportError so the error prints on a clean line.
            if (waitTimer != null)
            {
                waitTimer.Dispose(); waitTimer = null; waiting = false;
                System.Console.SetCursorPosition(cursorLeft, cursorTop);
                System.Console.WriteLine(" ");
            }
            // A null message falls back to a standard failure text that uses the saved operation
            // name.
            if (msg == null) msg = "Operation '" + opName + "' failed!";
            ReportError(msg);
        }

        /// <summary>
        /// The spinner cell is blanked and the line ended. Then the message and the elapsed time
        /// are reported to both the console and the log.
        /// </summary>
        public static void StopWaitingOperationSucceeded(string msg)
        {
            if (waitTimer != null)
            {
                waitTimer.Dispose(); waitTimer = null;
                System.Console.SetCursorPosition(cursorLeft, cursorTop);
                System.Console.WriteLine(" ");
            }
            waiting = false;
            // A null msg prints only the elapsed-time line.
            ReportOperationEnd(msg, true, true);    // prints to console & log
        }

        /// <summary>
        /// Ends the report of the operation's ending time and time-elapsed message, and prints the message
        /// specified at the indent position (print nothing if null)
        /// </summary>
        /// <param name="msg">The message to tell the user about (can be null)</param>
        /// <param name="toConsole">If true, then print the msg also to the console</param>
        /// <param name="toLog">If true, then send the msg to the log-file</param>
        public static void ReportOperationEnd(string msg, bool toConsole, bool toLog)
        {
            // The message is printed at the current indent. The elapsed time follows on its own
            // line, indented 8 more.
            if(msg != null) WriteLine(emptyStr.PadRight(curIndent) + msg, toConsole, toLog);
                                                    // e.g. "Process X completed:"
            // e.g. "(Process X ran for: 45 minutes, 11 seconds)"
            WriteLine(emptyStr.PadRight(curIndent + 8) + "(" + formatTimeSpan(DateTime.Now - procStart) + ")",
                                    toConsole, toLog);
            // The clock restarts so that a following operation without its own start call measures
            // from here.
            procStart = DateTime.Now; // Set procStart for potential next operation
        }

        /// <summary>
        /// Reports the total time elapsed, to the console or a log-file or both, as specified. It reports at
        /// the current indent position.
        /// </summary>
        /// <param name="toConsole">boolean flag, if true then write output to Console</param>
        /// <param name="toLog">boolean flag, if true then write output to log-file if it is open</param>
        public static void ReportTotalElapsedTime(bool toConsole, bool toLog)
        {
            // The time is measured from startTime, which InitializeCns sets. Each call also resets
            // it, so a second call reports only the time since the first.
            WriteLine(emptyStr.PadRight(curIndent) + "Total elapsed time: " +
                        formatTimeSpan(DateTime.Now - startTime), toConsole, toLog);
            startTime = DateTime.Now; // set for potential next totTime report
        }


        /// <summary>
        /// starts procInfo, reports to console and/or log-file as needed while waiting for the process to run...
        /// </summary>
        /// <param name="procInfo">an initialized process start info class</param>
        /// <param name="procName">a single-word short name, useful if runningMsg is null...</param>
        /// <param name="runningMsg">the 'active' tense statement to the user while process is running</param>
        /// <param name="waitSeconds">the approximate number of seconds to show the rotation while waiting</param>
        /// <returns>true if process exited with an ExitCode of 0, false otherwise</returns>
        public static bool waitForProcess(ProcessStartInfo procInfo, string procName,
                                          string runningMsg, int waitSeconds)
        {
            // waiting is set before the start message. This suppresses other console writes while
            // the rotation draws at the saved cursor position.
            procStart = DateTime.Now;
            waiting = true;

            string indentSpace = emptyStr.PadRight(curIndent + 6);
            string waitingMsg = (runningMsg == null) ? (indentSpace + "...starting " + procName + "...  ")
                                                     : (indentSpace + runningMsg + "  ");

            System.Console.Write(waitingMsg);
            // The log gets the start text now, because the completion line is written later.
            if (logFileIsOpen) log.WriteLine(waitingMsg); // write beginning of msg to log-file before waiting...

            // The saved position is just after the message, where the rotation characters are
            // drawn. When output is redirected, the cursor cannot be read.
            if (!piped)
            {
                cursorLeft = System.Console.CursorLeft;
                cursorTop = System.Console.CursorTop;
            }
            rotation = 0;
            bool success = false;
            // Process.Start can throw for a bad file spec. Nothing here catches it, so the
            // exception reaches the caller with waiting still true; runProcess reports it, and
            // the error report clears waiting.
            using (Process proc = Process.Start(procInfo))
            {
                // Redirected output is read and dropped, so the process cannot block on a full
                // pipe.
                if (procInfo.RedirectStandardOutput) proc.BeginOutputReadLine();
                if (procInfo.RedirectStandardError) proc.BeginErrorReadLine();
                // When output is redirected, the cursor cannot be moved, so the wait has no time
                // limit and shows no rotation.
                if (piped)
                    proc.WaitForExit(); // can't get a handle to console thread, so wait w/out rotation...
                else
                {
                    // Each pass draws four characters with up to 249 ms of waiting each, so about
                    // one second per pass. waitSeconds is therefore roughly a timeout in seconds.
                    // For example, 300 gives up to about 1200 waits of 249 ms.
                    for (int sec = 0; sec < waitSeconds; sec++)
                    {
                        System.Console.Write(signal[0]);
                        // The loop breaks as soon as the process exits, leaving the last drawn
                        // character for the blanking below.
                        if (proc.WaitForExit(249)) break;
                        System.Console.SetCursorPosition(cursorLeft, cursorTop);

                        System.Console.Write(signal[1]);
                        if (proc.WaitForExit(249)) break;
                        System.Console.SetCursorPosition(cursorLeft, cursorTop);

                        System.Console.Write(signal[2]);
                        if (proc.WaitForExit(249)) break;
                        System.Console.SetCursorPosition(cursorLeft, cursorTop);

                        System.Console.Write(signal[3]);
                        if (proc.WaitForExit(249)) break;
                        System.Console.SetCursorPosition(cursorLeft, cursorTop);
                    }

                    // The last rotation character is overwritten with a space and the line is
                    // ended.
                    System.Console.SetCursorPosition(cursorLeft, cursorTop);
                    System.Console.WriteLine(" ");
                }
                // A process still running after the wait counts as failed. ExitCode is read only
                // once it has exited, while the process object is still open, before Close.
                if (proc.HasExited && proc.ExitCode == 0) success = true;
                proc.Close();
            }

            // waiting is cleared before reporting, so the WriteLine and ReportError calls below
            // reach the console.
            waiting = false;
            if (!piped) System.Console.SetCursorPosition(cursorLeft, cursorTop);
            System.Console.WriteLine(" ");

            if (success) // report within the same (but completed) line as above...
            {   // eg.  "...RevPrep run (run took: 1 minutes, 11 seconds)"
                // The elapsed time is indented 3 past the start message, so it lines up under it.
                WriteLine(indentSpace + "   (" + procName + " operation took: " +
                                    formatTimeSpan(DateTime.Now - procStart) + ")", true, true);
            }
            else ReportError(procName + " run failed!");

            // The clock restarts so a following operation measures from here.
            procStart = DateTime.Now; // Set procStart for potential next operation
            return success;
        }

        /// <summary>
        /// reports the given subject with a msg formatted to show 60 spaces, filling with '.' characters
        /// </summary>
        /// <param name="item">The subject to report on</param>
        /// <param name="msg">Any message to report after the subject filled to position 60 with periods...</param>
        public static void ReportProcessProgress(string item, string msg)
        {
            // The prefix "--  " is 4 characters long, so the dots pad msg out to the line end. For
            // example, with lineLen 80, curIndent 4 and an item of 20 characters, msg is padded
            // with dots on the left to 52 characters. An item too long for the line gets no dots.
            WriteLine(emptyStr.PadRight(curIndent) + procPrefix + item +
                            msg.PadLeft(Math.Max(0, lineLen - 4 - curIndent - item.Length), '.'), true, true);
        }





        //------ The next several methods manipulate columnar arranged output strings --------
        // These methods align output with a starting std_column_margin of 2 or only one tab column (4 levels):
        public static void TwoColumnWrite(string col_A, string col_B, bool toConsole, bool toLog)
        {
            // Only column 0's width and fill apply. col_B is appended as is. PadRight never
            // truncates, so text longer than the width pushes col_B further right.
            WriteLine(emptyStr.PadRight(colMargin, colMarChar) + col_A.PadRight(colWidth[0], colChar[0]) + col_B,
                            toConsole, toLog);
        }
        // indented by the specified leftMargin, col_A right-padded to width_A with the AB fill-char to align col_B...
        public static void TwoColumnWrite(int leftMargin, string col_A, int width_A, char AB, string col_B,
                                          bool toConsole, bool toLog)
        {
            // This overload ignores the stored column settings. The margin is always spaces.
            WriteLine(emptyStr.PadRight(leftMargin, ' ') + col_A.PadRight(width_A, AB) + col_B, toConsole, toLog);
        }



        // These methods align output with a starting std_column_margin of 2 or only one tab column (4 levels):
        public static void ThreeColumnWrite(string col_A, string col_B, string col_C, bool toConsole, bool toLog)
        {
            // Columns 0 and 1 come from the stored settings. The last column is not padded.
            WriteLine(emptyStr.PadRight(colMargin, colMarChar) + col_A.PadRight(colWidth[0], colChar[0]) + 
                        col_B.PadRight(colWidth[1], colChar[1]) + col_C, toConsole, toLog);
        }
        // all are indented by the specified leftMargin, with 'X'_width and the 'XY' fill-char to pad each column to its end...
        public static void ThreeColumnWrite(int leftMargin, string col_A, int width_A, char AB, string col_B,
                                            int width_B, char BC, string col_C, bool toConsole, bool toLog)
        {
            WriteLine(emptyStr.PadRight(leftMargin, ' ') + col_A.PadRight(width_A, AB) + col_B.PadRight(width_B, BC) +
                      col_C, toConsole, toLog);
        }


        // These methods align output with a starting std_column_margin of 2 or only one tab column (4 levels):
        public static void FourColumnWrite(string col_A, string col_B, string col_C, string col_D,
                                           bool toConsole, bool toLog)
        {
            // Columns 0 to 2 come from the stored settings. col_D is appended unpadded.
            WriteLine(emptyStr.PadRight(colMargin, colMarChar) + col_A.PadRight(colWidth[0], colChar[0]) + 
                        col_B.PadRight(colWidth[1], colChar[1]) +  col_C.PadRight(colWidth[2], colChar[2]) + col_D, 
                        toConsole, toLog);
        }
        // all indented by the specified leftMargin, with all three widths of: A, B, & C, and their fill chars...
        public static void FourColumnWrite(int leftMargin, string col_A, int width_A, char AB, string col_B, int width_B, 
                      char BC, string col_C, int width_C, char CD, string col_D, bool toConsole, bool toLog)
        {
            WriteLine(emptyStr.PadRight(leftMargin, ' ') + col_A.PadRight(width_A, AB) + col_B.PadRight(width_B, BC) +
                      col_C.PadRight(width_C, CD) + col_D, toConsole, toLog);
        }


        // These methods align output with a starting std_column_margin of 2 or only one tab column (4 levels):
        public static void FiveColumnWrite(string col_A, string col_B, string col_C, string col_D, string col_E, 
                                           bool toConsole, bool toLog)
        {
            // Columns 0 to 3 come from the stored settings. col_E is appended unpadded.
            WriteLine(emptyStr.PadRight(colMargin, colMarChar) + col_A.PadRight(colWidth[0], colChar[0]) + 
                        col_B.PadRight(colWidth[1], colChar[1]) +  col_C.PadRight(colWidth[2], colChar[2]) +
                        col_D.PadRight(colWidth[3], colChar[3]) + col_E, toConsole, toLog);
        }
        // all indented by the specified leftMargin, with all four widths of: A, B, C, & D, and their fill characters...
        public static void FiveColumnWrite(int leftMargin, string col_A, int width_A, char AB, string col_B,
                                           int width_B, char BC, string col_C, int width_C, char CD, string col_D,
                                           int width_D, char DE, string col_E, bool toConsole, bool toLog)
        {
            WriteLine(emptyStr.PadRight(leftMargin, ' ') + col_A.PadRight(width_A, AB) + 
                      col_B.PadRight(width_B, BC) +  col_C.PadRight(width_C, CD) + col_D.PadRight(width_D, DE) +
                      col_E, toConsole, toLog);
        }

        // Lower-level working methods to generate the formatted output lines, for any configuration of which
        // columns are used, whether or not to go to the console, and whether or not to go to a log-file...
        public static void WriteMargin(int leftMargin, bool toConsole, bool toLog)
        {
            // Unlike the WriteLine methods, this does not check waiting before writing to the
            // console.
            string marginStr = emptyStr.PadRight(leftMargin, ' ');
            if (toConsole) System.Console.Write(marginStr);
            if (toLog && logFileIsOpen) log.Write(marginStr);
        }
        public static void WriteOneColumn(string content, int ColWidth, char fillChar, bool toConsole, bool toLog)
        {
            // Content longer than ColWidth is written whole, and the column is not truncated.
            string columnStr = content.PadRight(ColWidth, fillChar);

            if (toConsole) System.Console.Write(columnStr);

            if (toLog && logFileIsOpen) log.Write(columnStr);
        }



        //------ Some sets of methods report special types of errors, print banners, etc. --------
        // methods to print errors...
        public static void ReportError(string msg)
        {
            // Flag 8 puts a double line below the message and none above.
            WriteError(errStr + msg, DOUBLE_LINE_AFTER_FLAG);
        }
        public static void ReportProblem(string msg)
        {
            // Flag 0 writes the message alone, with no separator lines.
            WriteError(errStr + msg, 0 );
        }
        public static void ReportCmdLnError(string msg, CmdLnHelpOption helpForm)
        {
            // A running spinner is stopped first, so the command-line error is not overwritten.
            if (waiting) stopWaitingOperationFailed();
            string ErrMsg = cmdLnErrStr + msg;
            // ErrorMessageOnly writes a plain line. Because it goes through WriteLine, it is
            // dropped from the console while waiting.
            if (helpForm == CmdLnHelpOption.ErrorMessageOnly)
                WriteLine(ErrMsg, true, true);
            else if (helpForm == CmdLnHelpOption.ErrMsgPlusBottomLine)
                WriteError(ErrMsg, DOUBLE_LINE_AFTER_FLAG);
            else if (helpForm == CmdLnHelpOption.ShowHowToGetHelp)
            {
                // The separator before the help hint goes to the console only. The hint itself
                // goes through WriteError, so it also reaches the log.
                WriteLine(ErrMsg, true, true);
                WriteLine(singleLine(), true, false);
                WriteError(getHelpStr, DOUBLE_LINE_AFTER_FLAG);
            }
            else
            {
                // Any other option value shows the full help text from cmdLnHelp. The separator
                // and "HELP:" heading go to the console only.
                WriteLine(ErrMsg, true, true);
                WriteLine(doubleLine(), true, false);
                WriteLine("HELP:", true, false);
                ShowCmdLineHelp();
            }
        }

        public static void ReportException(string msg, string eMsg)
        {
            if (waiting) stopWaitingOperationFailed();
            // The exception text follows on its own line after "Reason:", and a double line goes
            // below.
            WriteError(errStr + msg + ReasonStr + eMsg, DOUBLE_LINE_AFTER_FLAG);
        }
        public static void ReportProblemException(string msg, string eMsg)
        {
            if (waiting) stopWaitingOperationFailed();
            // This is the same as ReportException but without the separator line.
            WriteError(errStr + msg + ReasonStr + eMsg, 0 );
        }

        public static void nextLine()
        {
            // curLineNum is shown by the file messages. Callers advance it once for each line read
            // from CurFile.
            curLineNum++;
        }

        public static void ReportFileWarning(string Msg, bool toConsole, bool toLog)
        {
            // While waiting, the console is skipped and only the log receives the warning.
            if (waiting) toConsole = false;
            WriteLine(fileWarningStr + Msg, toConsole, toLog);
            WriteLine("   (on line " + curLineNum + " of '" + curFileName + "').", toConsole, toLog);
        }

        public static void ReportFileError(string Msg)
        {
            if (waiting) stopWaitingOperationFailed();
            WriteLine(fileErrStr + Msg);
            // The location line goes through WriteError, so a double line follows it and the log
            // is flushed.
            WriteError("  (on line " + curLineNum + " of '" +  curFileName + "').", DOUBLE_LINE_AFTER_FLAG);
        }

        public static void ShowBanner(string leftSide, string rightSide, bool onConsole, bool inLogFile)
        {
            string s = BannerString(leftSide, rightSide);

            // The console gets an extra leading newline so the banner never starts partway along a
            // line. The log does not get one.
            if (onConsole) System.Console.Write(newLn + s);
            if (inLogFile && logFileIsOpen)
            {
                log.Write(s);
                log.Flush();
            }
        }

        public static string BannerString(string leftSide, string rightSide)
        {
            // startTime is set here if it was never initialized, so the banner date and later
            // total-time reports agree.
            if (startTime == DateTime.MinValue) startTime = System.DateTime.Now;
            string userInfo = "Run by " + Environment.UserName + " on " + startTime.ToString(fullDateFormat) + ".";
            StringBuilder banner = new StringBuilder();
            banner.Append(doubleLine());
            banner.Append(newLn);
            banner.Append(leftSide);
            // The right text is padded so it ends exactly at lineLen. For example, with lineLen 80
            // and a left side of 30 characters, it is padded to 50. A left side longer than
            // lineLen makes the pad width negative, and PadLeft then throws.
            banner.Append(rightSide.PadLeft(lineLen - leftSide.Length, ' '));
            banner.Append(newLn);
            // This centers the user line. With lineLen 80 and a 40-character string, it pads to
            // 60, leaving 20 spaces on the left.
            banner.Append(userInfo.PadLeft((lineLen + userInfo.Length) / 2));
            banner.Append(newLn);
            banner.Append(singleLine());
            banner.Append(newLn);
            return banner.ToString();
        }

        /// <summary>
        /// Puts the stored Cns.CmdLnHelp string values on the console and in the log-file
        /// </summary>
        public static void ShowCmdLineHelp()
        {
            // A null or empty help array prints nothing, not even separators.
            if (cmdLnHelp != null && cmdLnHelp.Length > 0)
            {
                for (int i = 0; i < cmdLnHelp.Length; i++)
                    System.Console.WriteLine(cmdLnHelp[i]);
                // Help lines go straight to the console, so they still print while waiting.
                System.Console.WriteLine(doubleLine() + newLn);
                if (logFileIsOpen)
                {
                    // The log version starts with a single line, which the console version lacks.
                    log.WriteLine(singleLine());
                    for (int i = 0; i < cmdLnHelp.Length; i++)
                        log.WriteLine(cmdLnHelp[i]);
                    log.WriteLine(doubleLine() + newLn);
                    log.Flush();
                }
            }
        }



        // This method updates a file from one location to another if the source file is newer...
        /// <summary>
        /// copy from one location to another if source is newer than destination
        /// </summary>
        /// <param name="srcFile">file spec for source file</param>
        /// <param name="destFolder">folder spec for destination folder</param>
        /// <returns>returns 0 if copy not needed, 1 if dest created, 2 if copied over destination,
        /// otherwise copying failed...</returns>
        public static int copyNewerFile(string srcFile, string destFolder)
        {
            // The default is 1 (created), used when no destination file exists yet to compare
            // with.
            int retFlag = createValue;       // added, if no destination file to compare to
            string fName = Path.GetFileName(srcFile);
            endPathWithBackslash(ref destFolder);
            string destFile = destFolder + fName;    
            // This can replace retFlag with 0 (no copy), 2 (update) or -2 (date error). Only
            // values above 0 copy.
            if(File.Exists( destFile )) retFlag = IsSrcFileNewer( srcFile, destFile, fName );
 
            if( retFlag > 0)   // then copy file...
            {
                // The copy overwrites the destination. It runs for both a new file and an update.
                try{ File.Copy(srcFile, destFile, true); }
                catch (Exception Oops) {
                    ReportException("Could not copy file '" + fName + "' to '" + destFolder + "';", Oops.Message);
                    return errorValue;
                }
            }
            // The result is reported as a dotted column: the name starts at position 8 and is
            // padded with '.' to 60, followed by the status.
            string doIt = retFlag == noActValue ? "(already up to date)." : 
                          retFlag == createValue ? "was added." : retFlag == updateValue ? "was updated." : "Error!";
            TwoColumnWrite( 8, fName, 60, '.', doIt, true, true );
            return retFlag;
        }

        public static int IsSrcFileNewer( string srcFile, string destFile, string fName) // srcFile : destFile
        {
            int retFlag = noActValue;
            if (File.Exists(destFile))    // ignore borderline cases in both...
            {
                // A time before 1900 is treated as unreadable. File.GetLastWriteTime returns a
                // 1601 date instead of throwing when the file is missing.
                DateTime minDt = new DateTime(1900, 1, 1);
                DateTime srcDt = File.GetLastWriteTime(srcFile); // could be error if files in use & locked
                if (srcDt < minDt) { ReportError("Couldn't get the date of source-file '" + fName + "'!"); return errorValue; }
                DateTime destDt = File.GetLastWriteTime(destFile); // could be error if files in use & locked
                if (destDt < minDt) { ReportError("Couldn't get the date of destination file '" + fName + "'!"); return errorValue; }
                    
                // The source must be more than 4 seconds newer. Timestamp differences of a few
                // seconds between file systems do not count. For example, a 3-second difference
                // returns 0 and a 5-second one returns 2.
                if (srcDt > destDt)    // if src is more than 4 seconds later than destination, then copy...
                {
                    TimeSpan age = srcDt - destDt;
                    if (age.TotalSeconds > 4) retFlag = updateValue;  // to copy to destination, use retFlag...
                }
            }
            else retFlag = createValue;  // no destination file...
            return retFlag  ;
        }


        /// <summary>
        /// Runs a self-contained exe or a bat file, writing warning/error messages & output errors to stdErr & stdOut
        /// if timeout is exceeded, if exitCode is non-zero, if exeSpec is bad, or an exception is thrown;
        /// </summary>
        /// <param name="exeSpec">exe or bat file to run, w/ or w/out path</param>
        /// <param name="arguments">arguments to pass exe or bat</param>
        /// <param name="workingDir">working directory to use (searches for files here - safer)</param>
        /// <param name="procName">name of process, if different than root-only filename of exeSpec</param>
        /// <param name="runningMsg">must be specified if 'reportWait' flag is true (else used only w/ bool version)</param>
        /// <param name="timeoutSeconds">max. number of seconds to wait for normal process completion</param>
        /// <param name="reportWait"><para>if true then report the wait, then the results (and, for waitForProcess: if
        /// piped/redirected, then do not show the rotation);</para><para>if false then print the same with
        /// a standard short delay between reports</para></param>
        /// <returns>true if no errors or exit problems, otherwise false</returns>
        public static bool runProcess(string exeSpec, string arguments, string workingDir, string procName,
                                      string runningMsg, int timeoutSeconds, bool reportWait)
        {
            ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(exeSpec);
            startInfo.Arguments = arguments;
            // UseShellExecute must be false so the output streams can be redirected and no window
            // is created.
            startInfo.CreateNoWindow = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.UseShellExecute = false;
            startInfo.WorkingDirectory = workingDir;

            bool success = false;
            try
            {
                // With reportWait, the wait is delegated and the redirected streams are read and
                // dropped. timeoutSeconds is used as the approximate number of rotation seconds.
                if (reportWait) // then report the start, etc
                    return waitForProcess(startInfo, procName, runningMsg, timeoutSeconds);
                using (Process process = Process.Start(startInfo))
                {
                    // Both streams are read to the end on their own tasks, so neither pipe can fill
                    // and block the process, and the timed wait below applies.
                    Task<string> exeError = process.StandardError.ReadToEndAsync();
                    Task<string> exeOutput = process.StandardOutput.ReadToEndAsync();

                    // The timeout is in milliseconds. For example, 300 seconds becomes 300000 ms.
                    process.WaitForExit((timeoutSeconds * 1000));     // limited time for exit run in seconds

                    // HasExited decides between a failure report with the captured output and a
                    // timeout report.
                    if (process.HasExited)
                    {
                        if (process.ExitCode == 0) success = true;  // then return success 
                        else
                        {
                            string errMsg = Path.GetFileName(exeSpec) + " run failed!\r\n   (args: " + arguments + ")";
                            if (exeOutput.Result.Length > 0) errMsg += "\r\n   " + exeOutput.Result; // not ideal, but consistent...
                            if (exeError.Result.Length > 0) errMsg += "\r\n   " + exeError.Result;
                            // Flags 5 put a single line above and below the failure text.
                            WriteError(errMsg, SINGLE_LINE_BEFORE_FLAG + SINGLE_LINE_AFTER_FLAG);
                        }
                    }
                    else
                    {
                        process.Close();
                        ReportError(Path.GetFileName(exeSpec) + 
                                    " run timed out...\r\n   (args: " + arguments + ")");
                    }
                }
            }
            catch (Exception Oops)
            {
                // This catches a failed start, such as a missing exe, as well as stream or wait
                // errors. Each is reported as an exception, and the method returns false.
                ReportException(procName + " run threw an exception...\r\n      (arguments: " + arguments + ")", 
                                Oops.Message);
                return false;
            }
            return success;
        }


        /// <summary>
        /// Checks for existence of a directory by name, and if not present created it... carries out user specs.
        /// </summary>
        /// <param name="path">folder path to either check or create</param>
        /// <param name="description">if folder cannot be created, report "Could not create the 'description' folder"</param>
        /// <param name="deleteFiles">if true, then delete all files found within the folder</param>
        /// <param name="deleteSubfolders">if true then also delete all subfolders in the specified folder</param>
        /// <returns>returns false if the folder does not exist and cannot be created</returns>
        public static bool EstablishFolder(string path, string description, bool deleteFiles, bool deleteSubfolders)
        {
            // An existing folder is only emptied as requested. Delete failures are reported, but
            // the method still returns true.
            if (Directory.Exists(path))
            {
                if (deleteFiles) deleteAllFilesInFolder(path);
                if (deleteSubfolders) deleteAllSubfolders(path);
            }
            else
            {
                // Only the creation failure makes this method return false.
                try { Directory.CreateDirectory(path); }
                catch (Exception Oops) {
                    ReportException("Could not create the " + description + " folder:" + newLn + path, Oops.Message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Deletes just the files (not any subfolders) in the specified folder
        /// </summary>
        /// <param name="folderPath">the full-path to the folder to delete files within</param>
        /// <returns>true if success else false</returns>
        public static bool deleteAllFilesInFolder(string folderPath)
        {
            // index is declared outside the loop so the catch can name the file that failed. Files
            // before it are already deleted.
            int index = 0;  // if an error occurs the index shows which file had the error
            // This call is outside the try. A missing or unreadable folder throws to the caller
            // instead of being reported.
            string[] thefiles = Directory.GetFiles(folderPath);
            try {
                for (index = 0; index < thefiles.Length; index++)
                    File.Delete(thefiles[index]);
            }
            catch (Exception Oops) {
                ReportException("Could not delete file '" + Path.GetFileName(thefiles[index]) +
                                "'" + "\r\n   (folder: " + folderPath + ")", Oops.Message);
                return false;
            }
            return true;
        }
        public static bool emptyFolder(string folderPath, bool deleteSubFolders)
        {
            // The short-circuit means subfolders are touched only after all files were deleted.
            // With deleteSubFolders false, only the files are removed.
            return deleteAllFilesInFolder(folderPath) && (!deleteSubFolders || deleteAllSubfolders(folderPath));
        }
        /// <summary>
        /// empties then deletes all the specified folder's sub-folders
        /// </summary>
        /// <param name="folderPath">full-path to the folder</param>
        /// <returns>true if success else, false</returns>
        public static bool deleteAllSubfolders(string folderPath)
        {
            // Each subfolder is emptied recursively and then deleted. Processing stops at the
            // first failure, so later subfolders stay untouched.
            string[] folders = Directory.GetDirectories(folderPath);
            for (int i = 0; i < folders.Length; i++)
                if (!emptyAndDeleteFolder(folders[i]))
                    return false;
            return true;
        }
        public static bool emptyAndDeleteFolder(string folderPath)
        {
            // Contents must go first, because Directory.Delete without the recursive flag fails on
            // a non-empty folder.
            if (!deleteAllFilesInFolder(folderPath) || !deleteAllSubfolders(folderPath))
                return false;

            try { Directory.Delete(folderPath); }
            catch (Exception Oops) {
                ReportException("Could not delete folder: " + folderPath, Oops.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the full path a dated folder (appended to the basePath specified), with the date dt
        /// as '_yyyy-MM-dd' appended after the baseFolderName & an ending backslash, possibly emptying
        /// an existing dated folder, or making a new one, with no sub-directories...
        /// </summary>
        /// <param name="basePath">the folder path before the dated folder, with or without accompanying '\'s</param>
        /// <param name="baseFolderName">the text to use for the title of the folder just before the appended dated part</param>
        /// <param name="dt">e.g. System.DateTime.Now</param>
        /// <returns>the full path to the dated folder created with its '\'s, or
        /// null if a new one can't be created...</returns>
        public static string GetEmptyDatedFolder(string basePath, string baseFolderName, DateTime dt)
        {
            // The result has the form basePath + '\\' + baseFolderName + date in fileDateFormat +
            // '\\'. Running again on the same day reuses and empties the same folder.
            endPathWithBackslash( ref basePath );
            basePath = basePath + baseFolderName + dt.ToString(fileDateFormat) +
                       Cns.backslash;

            // An existing dated folder is emptied of files and subfolders, and its path is still
            // returned.
            if (Directory.Exists(basePath))
                emptyFolder(basePath, true);
            else {
                try { Directory.CreateDirectory(basePath); }
                catch (Exception Oops) {
                    ReportException("Could not create dated folder:\r\n   " + basePath, Oops.Message);
                    return null;
                }
            }
            return basePath;
        }


        /// <summary>
        /// gets an attribute's value from an XML node, if it exists...
        /// </summary>
        /// <param name="xn">an XML node</param>
        /// <param name="name">attribute's name within the node</param>
        /// <returns>null if: the attribute doesn't exist, or it exists but has no setting,
        /// otherwise returns the string value</returns>
        public static string getXmlAttribute(XmlNode xn, string name)
        {
            // A missing attribute gives null here.
            XmlAttribute xa = xn.Attributes[name];
            // name is reused to hold the value. Whitespace-only values are trimmed to empty and
            // returned as null, the same as a missing attribute.
            if (xa == null || (name = xa.Value) == null) return null;
            name = name.Trim(); return name.Length > 0 ? name : null;
        }

        /// <summary>
        /// parse environment variable to get a path value, checking process, machine, then user levels in turn
        /// </summary>
        /// <param name="vName">name of var to retrieve</param>
        /// <param name="defVal">value to return if it doesn't exist...</param>
        /// <returns>environment path value or defVal</returns>
        public static string getPathEnvironmentVariable(string vName, string defVal)
        {
            // The lookup order is process, then machine, then user. The first non-null value wins,
            // so a process-level override hides the stored ones.
            string sVal = Environment.GetEnvironmentVariable(vName, EnvironmentVariableTarget.Process );
            if (sVal == null) {
                sVal = Environment.GetEnvironmentVariable(vName, EnvironmentVariableTarget.Machine);
                if (sVal == null) {
                    sVal = Environment.GetEnvironmentVariable(vName, EnvironmentVariableTarget.User );
                    // defVal is returned exactly as given, without the backslash that found values
                    // get.
                    if (sVal == null) return defVal; // none of the env. paths exist (such as TMP)
                }
            }
            // A found value always ends with a backslash, so file names can be appended directly.
            return sVal.EndsWith(backslash)? sVal : sVal + backslash;  // for later reference, ALWAYS end w/ a backslash...
        }

        /// <summary>
        /// parse environment variable to get a path value, checking process, machine, then user levels in turn
        /// </summary>
        /// <param name="vName">name of var to retrieve</param>
        /// <param name="defVal">value to return if it doesn't exist...</param>
        /// <returns>environment string value or defVal</returns>
        public static string getStringEnvironmentVariable(string vName, string defVal)
        {
            // The lookup order is the same as for the path version, but the value is returned
            // unchanged.
            string sVal = Environment.GetEnvironmentVariable(vName, EnvironmentVariableTarget.Process);
            if (sVal == null) {
                sVal = Environment.GetEnvironmentVariable(vName, EnvironmentVariableTarget.Machine);
                if (sVal == null) {
                    sVal = Environment.GetEnvironmentVariable(vName, EnvironmentVariableTarget.User);
                    if (sVal == null) return defVal; // none of the env. paths exist (such as TMP)
                }
            }
            return sVal;
        }

        /// <summary>
        /// Assures that a string path ends with a backslash
        /// </summary>
        /// <param name="path">a file path, modified to end with a backslash if needed</param>
        public static void endPathWithBackslash(ref string path)
        {
            // The path is changed in place. An empty string becomes a single backslash, and a null
            // path throws.
            if (!path.EndsWith(backslash)) path = path + backslash;
        }

        /// <summary>
        /// Formats a timespan object to produce a string showing hours:minutes:seconds with good labeling
        /// </summary>
        /// <param name="ts">the stopwatch Timespan object (i.e. DateTime.Now - startTime)</param>
        /// <returns>A string with the output sample: such as "2 hours, 15 minutes, 45 seconds"</returns>
        public static string formatTimeSpan(TimeSpan ts)
        {
            // Whole days count as hours. For example, 2:15:45 gives "2 hours, 15 minutes, 45
            // seconds", 71 seconds gives "1 minutes, 11 seconds", and 5 seconds gives "5 seconds".
            int h = (int)ts.TotalHours, m = ts.Minutes, s = ts.Seconds;
            if (h > 0)
                return h.ToString() + hourStr + m.ToString("00") + minuteStr + s.ToString("00") + secondStr;
            else if (m > 0)
                return m.ToString() + minuteStr + s.ToString("00") + secondStr;
            else return s.ToString() + secondStr;
        }

        /// <summary>
        /// The separators are always exactly lineLen characters, which LineLength keeps within
        /// 10..510.
        /// </summary>
        public static string singleLine() { return emptyStr.PadRight(lineLen, '-'); }
        public static string doubleLine() { return emptyStr.PadRight(lineLen, '='); }


        /// <summary>
        /// This must run after any change to the level, margin, size or limits, so curIndent
        /// matches them.
        /// </summary>
        private static void setIndent()
        {
            // The level is clamped before the indent is computed, so curIndent always reflects an
            // allowed level.
            if (curLevel < minLevel) curLevel = minLevel;   // set the integer values first...
            else if (curLevel > maxLevel) curLevel = maxLevel;
            // For example, margin 2, level 3 and size 2 give an indent of 8 spaces.
            curIndent = margin + curLevel * levSize;        // set the current indentation level
        }
    }
}
