using System;
using System.IO;
using ConsLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsLib.Tests
{
    /// <summary>
    /// Base of the tests: captures the console, gives each test an empty temporary folder, and puts
    /// the static Cns settings back afterwards.
    /// </summary>
    public abstract class CnsTest : IDisposable
    {
        protected readonly StringWriter console = new StringWriter();
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "conslib-" + Guid.NewGuid().ToString("N"));
        private readonly TextWriter stdout = Console.Out;

        protected CnsTest()
        {
            Directory.CreateDirectory(dir);
            Console.SetOut(console);
            Cns.InitializeCns();
            Cns.piped = true;
        }

        /// <summary>the lines joined as Console.WriteLine writes them</summary>
        protected static string Lines(params string[] lines)
        {
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        protected void OpenLog()
        {
            Assert.True(Cns.OpenLogFile(dir, "test.log"));
        }

        /// <summary>closes the log opened by OpenLog and returns its text</summary>
        protected string CloseLog()
        {
            Cns.CloseLogFile();
            return File.ReadAllText(Path.Combine(dir, "test.log"));
        }

        public void Dispose()
        {
            Cns.CloseCns();
            Cns.SetIndentSettings(2, 2, 0, 0, 32);
            Cns.LineLength = 80;
            Cns.SetColumnMargin(2, ' ');
            Cns.config = null;
            Cns.cmdLn = null;
            Cns.CmdLnHelp = null;
            Console.SetOut(stdout);
            Directory.Delete(dir, true);
        }
    }
}
