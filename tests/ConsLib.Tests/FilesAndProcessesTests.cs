/*
 * Exercises the file, folder, environment and process helpers of Cns against real folders under
 * the per-test directory and against /bin/sh. The process tests check the console text for
 * success, a non-zero exit, a missing program, a time-out and large output. They run first in the
 * plain form and then in the form that shows a waiting message and writes to the log. The file and
 * folder tests check return codes and what is left on disk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using ConsLib;
using Xunit;

namespace ConsLib.Tests
{
    public class FilesAndProcessesTests : CnsTest
    {
        [Fact]
        public async Task RunProcessReportsExitCodeOutputTimeOutAndBadProgram()
        {
            // With its last argument false, a run that exits with 0 prints nothing.
            Assert.True(Cns.runProcess("/bin/sh", "-c \"echo fine\"", dir, "sh", null, 10, false));
            Assert.Equal("", console.ToString());

            // A non-zero exit is a failure. It prints the arguments, then the program's standard
            // output and standard error, each indented, between two single lines.
            Assert.False(Cns.runProcess("/bin/sh", "-c \"echo out; echo err >&2; exit 3\"", dir, "sh", null, 10, false));
            string single = new string('-', 80);
            Assert.Equal(Lines(single, "sh run failed!\r\n   (args: -c \"echo out; echo err >&2; exit 3\")\r\n   out" + Environment.NewLine
                               + "\r\n   err" + Environment.NewLine, single), console.ToString());

            console.GetStringBuilder().Clear();
            // A program that cannot be started is reported as an exception with a Reason line.
            Assert.False(Cns.runProcess(dir + "/missing", "", dir, "missing", null, 10, false));
            Assert.StartsWith("  ERROR: missing run threw an exception...\r\n      (arguments: )\r\n    Reason: ", console.ToString());

            console.GetStringBuilder().Clear();
            // A one-second limit stops the three-second sleep, and the run is reported as timed
            // out.
            Assert.False(Cns.runProcess("/bin/sh", "-c \"sleep 3\"", dir, "sh", null, 1, false));
            Assert.StartsWith("  ERROR: sh run timed out...\r\n   (args: ", console.ToString());

            // Writes 100000 bytes, more than a pipe usually buffers, so the run can finish only if
            // the output is read while the process runs. Racing it against 20 seconds turns a hang
            // into a test failure instead of a stuck test run.
            Task<bool> bigOutput = Task.Run(() => Cns.runProcess("/bin/sh", "-c \"head -c 100000 /dev/zero\"", dir, "sh", null, 10, false));
            Assert.Same(bigOutput, await Task.WhenAny(bigOutput, Task.Delay(20000)));
            Assert.True(await bigOutput);
        }

        [Fact]
        public void WaitForProcessReportsTheRunTime()
        {
            Cns.SetIndentSettings(2, 2, 0, 0, 4);
            OpenLog();
            // With its last argument true, each run writes its message and then either the time
            // taken or an ERROR line. A null message, as in the next call, falls back to
            // '...starting <name>...'.
            Assert.True(Cns.runProcess("/bin/sh", "-c \"exit 0\"", dir, "shell", "Running shell...", 10, true));
            Assert.False(Cns.runProcess("/bin/sh", "-c \"exit 2\"", dir, "shell", null, 10, true));
            // waiting must be off after every run, whether it succeeded, failed, timed out or
            // threw.
            Assert.False(Cns.waiting);
            // Turning piped off lets spinner characters appear, and only the console gets them.
            Cns.piped = false;
            Assert.True(Cns.runProcess("/bin/sh", "-c \"sleep 1\"", dir, "sleeper", "Sleeping...", 10, true));
            Assert.False(Cns.runProcess("/bin/sh", "-c \"sleep 3\"", dir, "sleeper", null, 1, true));
            Assert.False(Cns.waiting);
            // The large output must also finish within a two-second limit in the waiting form.
            Assert.True(Cns.runProcess("/bin/sh", "-c \"head -c 100000 /dev/zero\"", dir, "writer", null, 2, true));
            Assert.False(Cns.runProcess(dir + "/missing", "", dir, "missing", null, 10, true));
            Assert.False(Cns.waiting);

            string text = console.ToString();
            // On the console, each message line ends with one more space than the same line in the
            // log, as the log check below shows.
            Assert.StartsWith("        Running shell...  " + Lines(" ", "           (shell operation took: 0 seconds)")
                              + "        ...starting shell...  " + Lines(" ", "  ERROR: shell run failed!"), text);
            Assert.Contains("        Sleeping...  |/", text);
            Assert.Contains(Lines(" ") + "           (sleeper operation took: ", text);
            Assert.Contains("  ERROR: sleeper run failed!", text);
            Assert.Contains("  ERROR: missing run threw an exception...", text);
            Assert.StartsWith(Lines("        Running shell...  ", "           (shell operation took: 0 seconds)",
                                    "        ...starting shell...  ", "  ERROR: shell run failed!"), CloseLog());
        }

        /// <summary>
        /// The copy calls return createValue, noActValue, updateValue or errorValue, and print one
        /// line per file outcome.
        /// </summary>
        [Fact]
        public void CopyNewerFileAddsUpdatesAndSkips()
        {
            string src = Path.Combine(dir, "a.txt"), destDir = Path.Combine(dir, "dest"), dest = Path.Combine(destDir, "a.txt");
            Directory.CreateDirectory(destDir);
            File.WriteAllText(src, "one");
            // The first copy creates the file, and the second finds it current and does nothing.
            Assert.Equal(Cns.createValue, Cns.copyNewerFile(src, destDir));
            Assert.Equal(Cns.noActValue, Cns.copyNewerFile(src, destDir));
            File.WriteAllText(src, "two");
            // A source only 3 seconds newer still counts as up to date, while one 5 seconds newer
            // is copied over.
            File.SetLastWriteTime(src, File.GetLastWriteTime(dest).AddSeconds(3));
            Assert.Equal(Cns.noActValue, Cns.IsSrcFileNewer(src, dest, "a.txt"));
            File.SetLastWriteTime(src, File.GetLastWriteTime(dest).AddSeconds(5));
            // A trailing backslash on the destination folder is accepted.
            Assert.Equal(Cns.updateValue, Cns.copyNewerFile(src, destDir + "\\"));
            Assert.Equal("two", File.ReadAllText(dest));
            // A destination file that does not exist is reported as needing creation.
            Assert.Equal(Cns.createValue, Cns.IsSrcFileNewer(src, dest + ".none", "a.txt"));
            // A destination folder that does not exist yields errorValue and an error line.
            Assert.Equal(Cns.errorValue, Cns.copyNewerFile(src, Path.Combine(dir, "nowhere")));

            string text = console.ToString();
            // Each outcome follows the file name, indented eight spaces, and is right-aligned on a
            // dotted leader.
            Assert.StartsWith(Lines("        a.txt" + "was added.".PadLeft(65, '.'),
                                    "        a.txt" + "(already up to date).".PadLeft(76, '.'),
                                    "        a.txt" + "was updated.".PadLeft(67, '.')), text);
            Assert.Contains("  ERROR: Could not copy file 'a.txt' to '" + dir + "/nowhere\\';", text);
        }

        [Fact]
        public void FolderCallsMakeEmptyAndDeleteNestedFolders()
        {
            string top = dir + "\\top";
            // With both booleans false, the nested path a\b is created in one call.
            Assert.True(Cns.EstablishFolder(top + "\\a\\b", "nested", false, false));
            File.WriteAllText(top + "\\f.txt", "");
            File.WriteAllText(top + "\\a\\g.txt", "");
            File.WriteAllText(top + "\\a\\b\\h.txt", "");

            // emptyFolder with false removes only the top-level files, and files in subfolders
            // stay.
            Assert.True(Cns.emptyFolder(top, false));
            Assert.Empty(Directory.GetFiles(top));
            Assert.True(File.Exists(top + "\\a\\b\\h.txt"));
            File.WriteAllText(top + "\\f.txt", "");
            // With the last boolean true, subfolders are removed and files are kept. With the
            // first boolean true, files are removed and subfolders are kept.
            Assert.True(Cns.EstablishFolder(top, "top", false, true));
            Assert.True(File.Exists(top + "\\f.txt"));
            Assert.Empty(Directory.GetDirectories(top));
            Directory.CreateDirectory(top + "\\c\\d");
            Assert.True(Cns.EstablishFolder(top, "top", true, false));
            Assert.Empty(Directory.GetFiles(top));
            Assert.True(Directory.Exists(top + "\\c\\d"));
            File.WriteAllText(top + "\\c\\d\\i.txt", "");
            // Subfolders are removed even when they hold files.
            Assert.True(Cns.deleteAllSubfolders(top));
            Assert.Empty(Directory.GetDirectories(top));
            Directory.CreateDirectory(top + "\\e");
            Assert.True(Cns.deleteAllFilesInFolder(top));
            // Removes the folder itself after emptying it.
            Assert.True(Cns.emptyAndDeleteFolder(top));
            Assert.False(Directory.Exists(top));

            // A file named blocker makes any folder path through it impossible to create.
            File.WriteAllText(dir + "\\blocker", "");
            Assert.False(Cns.EstablishFolder(dir + "\\blocker\\x", "blocked", false, false));
            Assert.StartsWith("  ERROR: Could not create the blocked folder:\r\n" + dir + "\\blocker\\x", console.ToString());
        }

        [Fact]
        public void DatedFolderIsNamedForTheGivenDateAndEmptied()
        {
            // The folder name is the base name, an underscore and the date as year-month-day,
            // placed under the given folder and ending in a backslash.
            string dated = Cns.GetEmptyDatedFolder(dir, "bak", new DateTime(2001, 2, 3));
            Assert.Equal(dir + "\\bak_2001-02-03\\", dated);
            File.WriteAllText(dated + "f.txt", "");
            Directory.CreateDirectory(dated + "sub");
            // Asking again for the same date, even with a trailing backslash on the parent,
            // returns the same path after its files and subfolders are removed.
            Assert.Equal(dated, Cns.GetEmptyDatedFolder(dir + "\\", "bak", new DateTime(2001, 2, 3)));
            Assert.Empty(Directory.GetFileSystemEntries(dated));

            File.WriteAllText(dir + "\\blocker", "");
            // When the folder cannot be made, null is returned.
            Assert.Null(Cns.GetEmptyDatedFolder(dir + "\\blocker", "bak", DateTime.Now));
        }

        [Fact]
        public void EnvironmentAndPathHelpers()
        {
            Environment.SetEnvironmentVariable("CONSLIB_TEST_PATH", "/x/y");
            try
            {
                // The path reader adds a trailing backslash, and the string reader returns the
                // value as set.
                Assert.Equal("/x/y\\", Cns.getPathEnvironmentVariable("CONSLIB_TEST_PATH", "def"));
                Assert.Equal("/x/y", Cns.getStringEnvironmentVariable("CONSLIB_TEST_PATH", "def"));
            }
            finally { Environment.SetEnvironmentVariable("CONSLIB_TEST_PATH", null); }
            // Once the variable is cleared, both readers return the default.
            Assert.Equal("def", Cns.getPathEnvironmentVariable("CONSLIB_TEST_PATH", "def"));
            Assert.Equal("def", Cns.getStringEnvironmentVariable("CONSLIB_TEST_PATH", "def"));

            string path = "a";
            // Called twice to show that a path already ending in a backslash is left as it is.
            Cns.endPathWithBackslash(ref path);
            Cns.endPathWithBackslash(ref path);
            Assert.Equal("a\\", path);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<e full=\" v \" blank=\"  \"/>");
            // Attribute values are trimmed, and an all-blank or absent attribute gives null.
            Assert.Equal("v", Cns.getXmlAttribute(doc.DocumentElement, "full"));
            Assert.Null(Cns.getXmlAttribute(doc.DocumentElement, "blank"));
            Assert.Null(Cns.getXmlAttribute(doc.DocumentElement, "missing"));
        }
    }
}
