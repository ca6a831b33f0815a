/*
 * Checks how CommandLine parses arguments and reports mistakes. Each test builds a set of
 * definitions, calls ParseArgs, then compares the handler calls collected in calls and the text
 * captured from the console. Parse rebuilds the same set on every call, so within one test its
 * handlers append to one shared list.
 */
using System;
using System.Collections.Generic;
using ConsLib;
using Xunit;

namespace ConsLib.Tests
{
    public class CommandLineTests : CnsTest
    {
        /// <summary>
        /// Holds the handler calls of all Parse calls in one test, in the order the handlers ran; a
        /// test clears it when it needs a fresh sequence.
        /// </summary>
        private readonly List<string> calls = new List<string>();

        /// <summary>
        /// a command line with a required /out flag taking content, an optional repeatable /v flag,
        /// and two ordered simple arguments; the handlers record their calls and refuse "bad"
        /// </summary>
        private bool Parse(params string[] args)
        {
            CommandLine cmdLine = new CommandLine(2, 2, Cns.CmdLnHelpOption.ErrorMessageOnly);
            cmdLine.DefineFlagArg("out", "output", true, false, true, true,
                delegate(CommandLineFlagArg a) { calls.Add("out=" + a.argContent); return a.argContent != "bad"; });
            cmdLine.DefineFlagArg("V", "verbose", false, true, false, false,
                delegate(CommandLineFlagArg a) { calls.Add("V"); return true; });
            cmdLine.DefineSimpleArg(true, true, 1, "source", delegate(CommandLineArg a) { calls.Add("source=" + a.argContent); return true; });
            cmdLine.DefineSimpleArg(false, true, 2, "target", delegate(CommandLineArg a) { calls.Add("target=" + a.argContent); return a.argContent != "bad"; });
            return cmdLine.ParseArgs(ref args);
        }

        [Fact]
        public void FlagContentAndSimpleArgumentsReachTheirHandlers()
        {
            // Redirection tokens (>, >>file, <, |) and the file names after them are passed over.
            // The handlers run in argument order, so the V handler lands between source and
            // target.
            Assert.True(Parse("/out:a.txt", "src", "-V", "dst", ">", "log.txt", ">>err.txt", "<", "in.txt", "|"));
            Assert.Equal(new[] { "out=a.txt", "source=src", "V", "target=dst" }, calls);
            // ParseArgs echoes each argument as 'Argument #n: ...' before any handler output.
            Assert.StartsWith(Lines("Argument #1: /out:a.txt", "Argument #2: src"), console.ToString());
            calls.Clear();
            // Content can follow '=' after a dash flag, and the upper-case -OUT still matches the
            // out flag.
            Assert.True(Parse("-OUT=b", "src"));
            // One argument holding the flag and its content, separated by a space, is split into
            // the two.
            Assert.True(Parse("/out c", "src"));
            // A flag without content takes the next argument as its content, even when that
            // argument starts with a dash.
            Assert.True(Parse("/out", "-d", "src"));
            // Empty content after the colon also makes the next argument the content, colon and
            // all.
            Assert.True(Parse("/out:", "e:f", "src"));
            Assert.Equal(new[] { "out=b", "source=src", "out=c", "source=src", "out=-d", "source=src", "out=e:f", "source=src" }, calls);
        }

        [Fact]
        public void ParseErrorsAreReported()
        {
            // Missing required arguments are named in one message: here only /out, while -V alone
            // leaves both /out and source missing.
            Assert.False(Parse("src"));
            Assert.False(Parse("-V"));
            // Each failing call adds its own error line, and the asserts below only check that
            // each message appears somewhere in the captured text.
            Assert.False(Parse("/out:a", "/out:b", "src"));
            // A third simple argument has no definition left to match, so 'u' cannot be
            // identified.
            Assert.False(Parse("/out:a", "s", "t", "u"));
            Assert.False(Parse("/zz"));
            // A handler that returns false fails the parse with a message naming the flag and its
            // content.
            Assert.False(Parse("/out:bad"));
            Assert.False(Parse("/out:a", "s", "bad"));
            // /out as the last argument has no following argument to use as its content.
            Assert.False(Parse("/out"));
            Assert.False(Parse("/"));
            Assert.False(Parse(""));
            // Lower-case /v is not taken for the V flag defined here, even though -V is.
            Assert.False(Parse("/v", "/out:a", "src"));

            string text = console.ToString();
            Assert.Contains(Lines("  Command-Line ERROR: The following required argument was missing:\r\n    Flag argument /out"), text);
            Assert.Contains(Lines("  Command-Line ERROR: The following 2 required arguments were missing:\r\n    Flag argument /out, source simple argument"), text);
            Assert.Contains("  Command-Line ERROR: More than one '/out' flag argument presentInCmdLn (only one allowed).", text);
            Assert.Contains("  Command-Line ERROR: Could not identify this argument: 'u'.", text);
            Assert.Contains("  Command-Line ERROR: Unrecognized flag argument: '/zz'.", text);
            Assert.Contains("  Command-Line ERROR: Handler failed for the /out content: 'bad'.", text);
            Assert.Contains("  Command-Line ERROR: Handler failed for the command-line argument: 'bad'.", text);
            Assert.Contains("  Command-Line ERROR: Could not find the content associated with the '/out' argument.", text);
            Assert.Contains("  Command-Line ERROR: Illegal command-line argument: '/'.", text);
            Assert.Contains("  Command-Line ERROR: Illegal command-line argument: ''.", text);
            Assert.Contains("  Command-Line ERROR: Unrecognized flag argument: '/v'.", text);

            // Its one simple argument has a null handler and may appear only once, so a second
            // value is an error.
            CommandLine once = new CommandLine(0, 1, Cns.CmdLnHelpOption.ErrorMessageOnly);
            once.DefineSimpleArg(false, true, 0, "value", null);
            string[] args = { "7", "8" };
            Assert.False(once.ParseArgs(ref args));
            Assert.Contains("  Command-Line ERROR: More than one 'value' argument present (only one allowed).", console.ToString());
        }

        [Fact]
        public void DashArgumentsAreSimpleWhenNoFlagsAreDefined()
        {
            CommandLine cmdLine = new CommandLine(0, 1, Cns.CmdLnHelpOption.ErrorMessageOnly);
            // With no flag defined, '-5' is read as a value and not as a flag. With its second
            // boolean false, this simple argument accepts repeats, unlike 'value' above.
            cmdLine.DefineSimpleArg(false, false, 0, "number", delegate(CommandLineArg a) { calls.Add(a.argContent); return true; });
            string[] args = { "7", "-5", "8" };
            Assert.True(cmdLine.ParseArgs(ref args));
            Assert.Equal(new[] { "7", "-5", "8" }, calls);
        }

        [Fact]
        public void HelpIsShownOnRequestAndWithErrors()
        {
            // A 10-character line length keeps the expected separator lines short.
            Cns.LineLength = 10;
            string single = new string('-', 10), dbl = new string('=', 10);
            Cns.CmdLnHelp = new string[] { "help one", "help two" };
            // Both /? and -HELP print the help lines followed by a double line and a blank line,
            // and make ParseArgs return false.
            Assert.False(Parse("/?"));
            Assert.False(Parse("-HELP"));
            Assert.Equal(Lines("Argument #1: /?", "help one", "help two", dbl + "\r\n",
                               "Argument #1: -HELP", "help one", "help two", dbl + "\r\n"), console.ToString());

            console.GetStringBuilder().Clear();
            OpenLog();
            // As the expected text traces, e0 gives the message alone, e1 adds a double line, e2
            // adds the hint on how to get help, and e3 adds the full help text.
            Cns.ReportCmdLnError("e0", Cns.CmdLnHelpOption.ErrorMessageOnly);
            Cns.ReportCmdLnError("e1", Cns.CmdLnHelpOption.ErrMsgPlusBottomLine);
            Cns.ReportCmdLnError("e2", Cns.CmdLnHelpOption.ShowHowToGetHelp);
            Cns.ReportCmdLnError("e3", Cns.CmdLnHelpOption.ShowCmdLnHelpText);
            // On the console, e2 gets a single line before the hint, and e3 gets a double line and
            // a 'HELP:' heading. The log instead gets no line for e2 and a single line for e3.
            Assert.Equal(Lines("  Command-Line ERROR: e0", "  Command-Line ERROR: e1", dbl,
                               "  Command-Line ERROR: e2", single, Cns.getHelpStr, dbl,
                               "  Command-Line ERROR: e3", dbl, "HELP:", "help one", "help two", dbl + "\r\n"),
                         console.ToString());
            Assert.Equal(Lines("  Command-Line ERROR: e0", "  Command-Line ERROR: e1", dbl,
                               "  Command-Line ERROR: e2", Cns.getHelpStr, dbl,
                               "  Command-Line ERROR: e3", single, "help one", "help two", dbl + "\r\n"), CloseLog());
        }
    }
}
