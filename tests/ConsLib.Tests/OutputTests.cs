/*
 * Checks what the Cns output calls write to the console and to the log. The calls cover indented
 * reports, separator lines, columns, error and file messages, the banner, timing lines and the
 * waiting spinner. Most tests open the log and write through calls whose two trailing booleans
 * choose console and log. They then compare the captured console text with the log text read back
 * by CloseLog. piped stays on unless a test turns it off to see the spinner.
 */
using System;
using System.IO;
using System.Threading;
using ConsLib;
using Xunit;

namespace ConsLib.Tests
{
    public class OutputTests : CnsTest
    {
        [Fact]
        public void IndentedOutputGoesToConsoleAndLog()
        {
            OpenLog();
            // Traced by the output, a line starts with 4 + 3 × level spaces, the level starts at
            // 1, and it cannot go past 2. So 'one' gets 7 spaces, and 'two', after two increments,
            // gets 10.
            Cns.SetIndentSettings(4, 3, 1, 0, 2);
            Cns.Report("one");
            Cns.IncrementIndent();
            Cns.IncrementIndent();
            Cns.Report("two");
            // Back to level 1, so the selective reports below get 7 spaces.
            Cns.DecrementIndent();
            Cns.ReportSelectively("log only", false, true);
            Cns.ReportSelectively("console only", true, false);
            // A 12-character line length sets the width of the separator lines.
            Cns.LineLength = 12;
            Cns.WriteSingleLine();
            // The double line goes to the log only, and the final single line to the console only.
            Cns.WriteDoubleLine(false, true);
            Cns.WriteNewLine();
            Cns.WriteLine("plain");
            Cns.WriteSingleLine(true, false);

            Assert.Equal(Lines("       one", "          two", "       console only",
                               "------------", "", "plain", "------------"), console.ToString());
            Assert.Equal(Lines("       one", "          two", "       log only",
                               "------------", "============", "", "plain"), CloseLog());
        }

        [Fact]
        public void IndentPropertiesClampTheLevel()
        {
            // Here the minimum level is 1 and the maximum is 5, so setting level 9 stores 5.
            Cns.SetIndentSettings(2, 2, 3, 1, 5);
            Cns.IndentLevel = 9;
            Assert.Equal(5, Cns.IndentLevel);
            // The maximum is held between the minimum and 32. Lowering it below the current level
            // drags the level down with it.
            Cns.MaxIndentLevel = 40;
            Assert.Equal(32, Cns.MaxIndentLevel);
            Cns.MaxIndentLevel = 0;
            Assert.Equal(1, Cns.MaxIndentLevel);
            Assert.Equal(1, Cns.IndentLevel);
            Cns.MaxIndentLevel = 5;
            // Decrementing at the minimum leaves the level at 1.
            Cns.DecrementIndent();
            Assert.Equal(1, Cns.IndentLevel);

            // level 0 can be the minimum again
            Cns.MinIndentLevel = 0;
            Cns.IndentLevel = 0;
            // With a left margin of 3 and a step of 4, level 0 gives 3 spaces and level 1 gives 7.
            Cns.LeftMargin = 3;
            Cns.IndentLevelSize = 4;
            Cns.Report("x");
            Cns.IndentLevel = 1;
            Cns.Report("y");
            Assert.Equal(Lines("   x", "       y"), console.ToString());

            // Line lengths are held between 10 and 510.
            Cns.LineLength = 5;
            Assert.Equal(10, Cns.LineLength);
            Cns.LineLength = 600;
            Assert.Equal(510, Cns.LineLength);
        }

        [Fact]
        public void LogFileOpensOnceFlushesAndCloses()
        {
            string logDir = dir + "\\logs";
            // The first call creates the missing logs folder. The second returns true but leaves
            // run.log open and creates no other.log.
            Assert.True(Cns.OpenLogFile(logDir, "run.log"));
            Assert.True(Cns.OpenLogFile(dir, "other.log"));
            Cns.SetIndentSettings(2, 2, 1, 0, 4);
            // With margin 2, step 2 and level 1, the entry is indented 4 spaces, and a null entry
            // writes nothing.
            Cns.LogOperationStart("started");
            Cns.LogOperationStart(null);
            Cns.Log.WriteLine("direct");
            // Flushing makes the text readable while the log is still open. The reader shares
            // write access because Cns still holds the file.
            Cns.FlushLog();
            using (StreamReader r = new StreamReader(new FileStream(Path.Combine(dir, "logs", "run.log"),
                                                   FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Equal(Lines("    started", "direct"), r.ReadToEnd());
            // CloseCns closes the log, sets Log to null, and writes nothing to the console.
            Cns.CloseCns();

            Assert.False(Cns.logFileIsOpen);
            Assert.Null(Cns.Log);
            Assert.False(File.Exists(Path.Combine(dir, "other.log")));
            Assert.Equal("", console.ToString());

            File.WriteAllText(Path.Combine(dir, "blocker"), "");
            // The error names the folder with a trailing backslash added.
            Assert.False(Cns.OpenLogFile(dir + "\\blocker\\sub", "run.log"));
            Assert.Contains("  ERROR: Could not create the log-file folder: '" + dir + "\\blocker\\sub\\';", console.ToString());
        }

        [Fact]
        public void ColumnsArePaddedToTheirWidths()
        {
            OpenLog();
            // Three '>' characters start each row, and columns 0 to 3 get widths 6, 4, 3 and 2
            // with their fill characters.
            Cns.SetColumnMargin(3, '>');
            Cns.SetColumn(0, 6, '.');
            Cns.SetColumn(1, 4, '_');
            Cns.SetColumn(2, 3, ' ');
            Cns.SetColumn(3, 2, '-');
            // In these rows the last text is not padded, so 'cd' ends the first row. Only this row
            // goes to the log.
            Cns.TwoColumnWrite("ab", "cd", true, true);
            Cns.ThreeColumnWrite("ab", "cd", "ef", true, false);
            Cns.FourColumnWrite("ab", "cd", "ef", "gh", true, false);
            // 'abcdefgh' is wider than its 6 columns and is written whole, which pushes the rest
            // to the right; column 3 pads 'g' to 'g-'.
            Cns.FiveColumnWrite("abcdefgh", "cd", "ef", "g", "h", true, false);
            // The overloads with explicit widths start with that many spaces instead of the '>'
            // margin and pad each column but the last. Here that is 1 space, then 'a' filled to 3
            // with dots, then 'b'.
            Cns.TwoColumnWrite(1, "a", 3, '.', "b", true, false);
            Cns.ThreeColumnWrite(1, "a", 3, '.', "b", 2, '-', "c", true, false);
            Cns.FourColumnWrite(1, "a", 3, '.', "b", 2, '-', "c", 2, '+', "d", true, false);
            Cns.FiveColumnWrite(0, "a", 2, '.', "b", 2, '-', "c", 2, '+', "d", 2, '=', "e", true, false);
            // WriteMargin, the two WriteOneColumn calls and the empty WriteLine build one row: '
            // x**' on both outputs, plus 'long' on the console only. 'long' is wider than 2 and is
            // not cut.
            Cns.WriteMargin(2, true, true);
            Cns.WriteOneColumn("x", 3, '*', true, true);
            Cns.WriteOneColumn("long", 2, '*', true, false);
            Cns.WriteLine("", true, true);
            // Index 12 is refused with an error line and a double line of the default 80
            // characters.
            Cns.SetColumn(12, 5, ' ');

            Assert.Equal(Lines(">>>ab....cd", ">>>ab....cd__ef", ">>>ab....cd__ef gh", ">>>abcdefghcd__ef g-h",
                               " a..b", " a..b-c", " a..b-c+d", "a.b-c+d=e", "  x**long",
                               "  ERROR: Cannot set a column with an index of 12.", new string('=', 80)),
                         console.ToString());
            Assert.Equal(Lines(">>>ab....cd", "  x**", "  ERROR: Cannot set a column with an index of 12.",
                               new string('=', 80)), CloseLog());
        }

        [Fact]
        public void ErrorReportsFollowTheirLineFlags()
        {
            Cns.LineLength = 10;
            string single = new string('-', 10), dbl = new string('=', 10);
            OpenLog();
            // As traced below, a single-line flag draws a single line and a double-line flag a
            // double line on its side of the message. When a mask sets both, only the single line
            // is drawn.
            Cns.WriteError("none", 0);
            Cns.WriteError("s-before", Cns.SINGLE_LINE_BEFORE_FLAG);
            Cns.WriteError("d-before", Cns.DOUBLE_LINE_BEFORE_FLAG);
            Cns.WriteError("both-before", Cns.LINE_BEFORE_MASK);
            Cns.WriteError("s-after", Cns.SINGLE_LINE_AFTER_FLAG);
            Cns.WriteError("d-after", Cns.DOUBLE_LINE_AFTER_FLAG);
            Cns.WriteError("both-after", Cns.LINE_AFTER_MASK);
            Cns.WriteError("around", Cns.SINGLE_LINE_BEFORE_FLAG + Cns.DOUBLE_LINE_AFTER_FLAG);
            // ReportError and ReportException add a double line after the message, while
            // ReportProblem and ReportProblemException do not. The two exception forms add an
            // indented Reason line.
            Cns.ReportError("err");
            Cns.ReportProblem("prob");
            Cns.ReportException("exc", "why");
            Cns.ReportProblemException("pexc", "why");

            string expected = Lines("none", single, "s-before", dbl, "d-before", single, "both-before",
                                    "s-after", single, "d-after", dbl, "both-after", single, single, "around", dbl,
                                    "  ERROR: err", dbl, "  ERROR: prob",
                                    "  ERROR: exc\r\n    Reason: why", dbl, "  ERROR: pexc\r\n    Reason: why");
            Assert.Equal(expected, console.ToString());
            // The console and the log get the same text.
            Assert.Equal(expected, CloseLog());
        }

        [Fact]
        public void FileMessagesNameTheLineAndFile()
        {
            Cns.LineLength = 10;
            OpenLog();
            Cns.CurFile = "data.txt";
            Cns.CurLine = 0;
            Cns.nextLine();
            Cns.nextLine();
            // The plain message puts the location after the text on the same line. The warning and
            // the error put it on a line of their own.
            Cns.ReportFileMsg("Bad value", true, false);
            Cns.ReportFileWarning("Odd", false, true);
            Cns.ReportFileError("Broken");

            Assert.Equal(Lines("Bad value on line 2 of 'data.txt'.", "  File ERROR: Broken",
                               "  (on line 2 of 'data.txt').", "=========="), console.ToString());
            Assert.Equal(Lines("  File Warning: Odd", "   (on line 2 of 'data.txt').", "  File ERROR: Broken",
                               "  (on line 2 of 'data.txt').", "=========="), CloseLog());
        }

        [Fact]
        public void BannerAndTimingReports()
        {
            Cns.SetIndentSettings(2, 2, 0, 0, 4);
            OpenLog();
            // The banner has four lines: a double line, a row of 80 characters with the two
            // strings at its ends, a 'Run by' line centred by leading spaces, and a single line.
            string banner = Cns.BannerString("Left", "Right");
            string[] lines = banner.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(new string('=', 80), lines[0]);
            Assert.Equal("Left" + "Right".PadLeft(76), lines[1]);
            string user = lines[2].TrimStart();
            Assert.StartsWith("Run by " + Environment.UserName + " on ", user);
            // The leading spaces equal half of what the text leaves of 80, rounded down.
            Assert.Equal((80 - user.Length) / 2, lines[2].Length - user.Length);
            Assert.Equal(new string('-', 80), lines[3]);
            Cns.ShowBanner("Left", "Right", true, true);

            Cns.ReportProgramStartTime(-3, true, true);
            Cns.ReportOperationStart("Sort", true, true);
            // An operation end prints the message and the seconds since the start; with a null
            // message it prints only the seconds.
            Cns.ReportOperationEnd("Sorted.", true, true);
            Cns.ReportOperationEnd(null, true, false);
            Cns.ReportTotalElapsedTime(true, true);
            // A progress line is padded with dots so the result ends at column 80. A name too long
            // for that gets the result right after it.
            Cns.ReportProcessProgress("item", "ok");
            Cns.ReportProcessProgress(new string('x', 90), "ok");

            string text = console.ToString();
            // The console gets a blank line before the banner, then the program start time.
            Assert.StartsWith("\r\n" + banner + "Program started at: ", text);
            Assert.EndsWith(Lines("        ...starting Sort  operation...", "  Sorted.", "          (0 seconds)",
                                  "          (0 seconds)", "  Total elapsed time: 0 seconds",
                                  "  --  item" + "ok".PadLeft(70, '.'), "  --  " + new string('x', 90) + "ok"), text);
            // The log starts with the banner, without the blank line before it.
            Assert.Equal(banner, CloseLog().Substring(0, banner.Length));

            // Units below the largest are written with two digits, and larger units that are zero
            // are left out.
            Assert.Equal("2 hours, 05 minutes, 09 seconds", Cns.formatTimeSpan(new TimeSpan(2, 5, 9)));
            Assert.Equal("1 minutes, 01 seconds", Cns.formatTimeSpan(new TimeSpan(0, 1, 1)));
            Assert.Equal("5 seconds", Cns.formatTimeSpan(new TimeSpan(0, 0, 5)));
        }

        [Fact]
        public void SpinnerHidesConsoleOutputWhileWaiting()
        {
            // The spinner is drawn only when piped is off.
            Cns.piped = false;
            Cns.SetIndentSettings(2, 2, 0, 0, 4);
            OpenLog();
            Cns.StartWaitingForOperation("Sorting");
            Assert.True(Cns.waiting);
            // While waiting, reports are kept off the console but still go to the log.
            Cns.Report("hidden");
            // Gives the spinner time to draw after 'Sorting'.
            Thread.Sleep(300);
            Cns.StopWaitingOperationSucceeded("Sorted.");
            Assert.False(Cns.waiting);
            Cns.StartWaitingForOperation("Merging");
            // An error while waiting ends the wait with an 'Operation ... failed!' line before the
            // error itself.
            Cns.ReportError("oops");
            Cns.StartWaitingForOperation("Joining");
            // Failing a wait with a null message still names the operation.
            Cns.StopWaitingOperationFailed(null);
            Cns.StartWaitingForOperation("Closing");
            // CloseCns ends the open 'Closing' wait, so the console ends with its elapsed time.
            Cns.CloseCns();
            Assert.False(Cns.waiting);

            string text = console.ToString();
            Assert.StartsWith("        Sorting   |", text);
            Assert.DoesNotContain("hidden", text);
            Assert.Contains(Lines("  Sorted.", "          (0 seconds)"), text);
            Assert.Contains(Lines("  ERROR: Operation 'Merging' failed!", "  ERROR: oops"), text);
            Assert.Contains(Lines("  ERROR: Operation 'Joining' failed!"), text);
            Assert.EndsWith(Lines("          (0 seconds)"), text);
            string log = File.ReadAllText(Path.Combine(dir, "test.log"));
            // The log gets the waiting text, the hidden report and the success message, without
            // any spinner characters.
            Assert.StartsWith(Lines("        Sorting   ", "  hidden", "  Sorted."), log);

            console.GetStringBuilder().Clear();
            Cns.piped = true;
            // When piped, no wait starts and the report is shown. Because no newline was written,
            // the report follows the waiting text on the same line, and a null success message
            // still prints the seconds.
            Cns.StartWaitingForOperation("Piped");
            Assert.False(Cns.waiting);
            Cns.Report("shown");
            Cns.StopWaitingOperationSucceeded(null);
            Assert.Equal("        Piped   " + Lines("  shown", "          (0 seconds)"), console.ToString());
        }
    }
}
