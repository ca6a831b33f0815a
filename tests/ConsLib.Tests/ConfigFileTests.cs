/*
 * Checks that LoadConfigFile reads each section of an XML settings file into Cns.config. It also
 * checks that the ConfigFile getters return values, defaults, and markers for missing ids. Load
 * writes the given sections inside a Config root in the test folder before loading, so each test
 * controls the whole file. Later tests change folder paths after loading, merge a second file, and
 * let a CmdLnArgs section feed the CommandLine stored in Cns.cmdLn.
 */
using System;
using System.IO;
using ConsLib;
using Xunit;

namespace ConsLib.Tests
{
    public class ConfigFileTests : CnsTest
    {
        /// <summary>writes the sections into a settings file in the test folder and loads it</summary>
        private bool Load(string sections, bool addToPreviousFile = false, string name = "cfg.xml")
        {
            // Each call overwrites the same file unless another name is given.
            File.WriteAllText(Path.Combine(dir, name), "<Config>" + sections + "</Config>");
            return Cns.LoadConfigFile(Path.Combine(dir, name), addToPreviousFile);
        }

        [Fact]
        public void LoadsEachSectionOfASettingsFile()
        {
            // Made before loading so that the deep folder and the run.log file report exists as
            // true.
            Directory.CreateDirectory(Path.Combine(dir, "out", "deep"));
            File.WriteAllText(Path.Combine(dir, "out", "run.log"), "");
            // The env folder takes its path from this variable, which is set only for the load;
            // the finally clears it so later tests do not see it.
            Environment.SetEnvironmentVariable("CONSLIB_TEST_ENV", dir + "/env");
            try
            {
                // Folders chain through rootId: deep sits in out, which sits in root, so deep's
                // full path is dir, then out, then deep.
                Assert.True(Load("<Folders><folder id=\"root\">" + dir + "</folder><folder id=\"out\" rootId=\"root\">out</folder>"
                    + "<folder id=\"deep\" rootId=\"out\" type=\"t\" info=\"i\">deep</folder>"
                    + "<folder id=\"env\" envVar=\"CONSLIB_TEST_ENV\">unused</folder><folder id=\"noEnv\" envVar=\"CONSLIB_NO_ENV\">kept</folder></Folders>"
                    + "<Files><file id=\"log\" rootId=\"out\">run.log</file><file id=\"plain\">/p/q.txt</file></Files>"
                    + "<Strings><string id=\"name\"> Backup </string><string id=\"empty\"></string></Strings>"
                    + "<Ints><int id=\"count\">42</int><int id=\"zero\"/></Ints><Floats><float id=\"ratio\">2.5</float></Floats>"));
            }
            finally { Environment.SetEnvironmentVariable("CONSLIB_TEST_ENV", null); }
            ConfigFile cfg = Cns.config;
            Assert.True(cfg.configFileLoaded);
            // Full folder paths are joined with backslashes and end with one.
            Assert.Equal(dir + "\\out\\", cfg.getFullPathByName("out", null));
            ConfigPath deep = cfg.getFolderByName("deep");
            Assert.Equal(dir + "\\out\\deep\\", deep.fullPath);
            Assert.True(deep.exists);
            Assert.Equal("t", deep.type);
            // A set envVar replaces the element text as the folder path, with a backslash added.
            // noEnv names a variable that is not set, so its own text 'kept' is used.
            Assert.Equal(dir + "/env\\", cfg.getFullPathByName("env", null));
            Assert.Equal("kept\\", cfg.getFullPathByName("noEnv", null));
            // An unknown id returns the caller's default from the path getters and null from the
            // object getters.
            Assert.Equal("def", cfg.getFullPathByName("none", "def"));
            Assert.Null(cfg.getFolderByName("none"));

            // A file with a rootId is placed in that folder's full path. A file without one keeps
            // its text as written, and exists reflects what is on disk.
            Assert.Equal(dir + "\\out\\run.log", cfg.getFilePathByName("log", null));
            Assert.True(cfg.getFileByName("log").exists);
            Assert.False(cfg.getFileByName("plain").exists);
            Assert.Equal("/p/q.txt", cfg.getFilePathByName("plain", null));
            Assert.Equal("def", cfg.getFilePathByName("none", "def"));
            Assert.Null(cfg.getFileByName("none"));

            // Strings are trimmed, and an empty string counts as absent, so the default comes
            // back.
            Assert.Equal("Backup", cfg.getStringByName("name", "none"));
            Assert.Equal("none", cfg.getStringByName("empty", "none"));
            Assert.Equal("none", cfg.getStringByName("missing", "none"));
            int count; double ratio;
            Assert.True(cfg.getIntByName("count", out count));
            Assert.Equal(42, count);
            // A self-closed int reads as 0 and still counts as found.
            Assert.True(cfg.getIntByName("zero", out count));
            Assert.Equal(0, count);
            Assert.False(cfg.getIntByName("missing", out count));
            // A missing int sets the output to int.MinValue and a missing float sets it to NaN;
            // each getter returns false.
            Assert.Equal(int.MinValue, count);
            Assert.True(cfg.getFloatByName("ratio", out ratio));
            Assert.Equal(2.5, ratio);
            Assert.False(cfg.getFloatByName("missing", out ratio));
            Assert.True(double.IsNaN(ratio));
            // A successful load writes nothing to the console.
            Assert.Equal("", console.ToString());
        }

        [Fact]
        public void LoadErrorsAreReported()
        {
            // Each failing load adds one message. The missing-file message shows the path ending
            // in a backslash and none.xml, even though the path was given with a slash.
            Assert.False(Cns.LoadConfigFile(dir + "/none.xml", false));
            // An unclosed element is an XML error, reported with the file name only and a Reason
            // line.
            Assert.False(Load("<Folders>"));
            // Items without an id are numbered from 0 in the messages.
            Assert.False(Load("<Folders><folder>x</folder></Folders>"));
            Assert.False(Load("<Folders><folder id=\"a\">x</folder><folder id=\"a\">y</folder></Folders>"));
            // A rootId must name a folder in the Folders section, and this file has none.
            Assert.False(Load("<Files><file id=\"f\" rootId=\"nope\">x</file></Files>"));
            Assert.False(Load("<Files><file id=\"f\">x</file><file id=\"f\">y</file></Files>"));
            Assert.False(Load("<Strings><string>x</string></Strings>"));
            // Int errors name the item by its index, while float errors name it by its id.
            Assert.False(Load("<Ints><int id=\"i\">4x</int></Ints>"));
            Assert.False(Load("<Floats><float id=\"f\">1.5.2</float></Floats>"));

            string text = console.ToString();
            Assert.Contains("  ERROR: Cannot find the specified XML configuration file ('" + dir + "\\none.xml').", text);
            Assert.Contains("  ERROR: Cannot load the specified XML configuration file ('cfg.xml');\r\n    Reason: ", text);
            Assert.Contains("  ERROR: In configuration file, no ID found for folder #0.", text);
            Assert.Contains("  ERROR: In configuration file, duplicate folder ID found: <folder id=\"a\">.", text);
            Assert.Contains("  ERROR: The root folder with id=\"nope\" is not in the folder list.", text);
            Assert.Contains("  ERROR: In configuration file, duplicate file ID found: <file id=\"f\">.", text);
            Assert.Contains("  ERROR: Configuration-file string #0 has no ID associated with it.", text);
            Assert.Contains("  ERROR: Int #0 was not parsable as an integer.", text);
            Assert.Contains("  ERROR: Float with id='f' was not parsable as a floating-point number.", text);
        }

        [Fact]
        public void ChangedFolderPathsAreRebuiltAndFilesCanBeAdded()
        {
            // Root starts at /old, which need not exist; the deep folder and the log file are
            // created afterwards under dir.
            Assert.True(Load("<Folders><folder id=\"root\">/old</folder><folder id=\"out\" rootId=\"root\">out</folder>"
                + "<folder id=\"deep\" rootId=\"out\">deep</folder></Folders>"
                + "<Files><file id=\"log\" rootId=\"deep\">run.log</file></Files><Strings><string id=\"a\">1</string></Strings>"));
            ConfigFile cfg = Cns.config;
            Directory.CreateDirectory(Path.Combine(dir, "out", "deep"));
            File.WriteAllText(Path.Combine(dir, "out", "deep", "run.log"), "");
            // Changing root rebuilds the full paths of every folder and file below it, and exists
            // is checked again against the new path.
            Assert.True(cfg.setFolderPathByName("root", dir));
            Assert.Equal(dir + "\\out\\deep\\", cfg.getFullPathByName("deep", null));
            Assert.Equal(dir + "\\out\\deep\\run.log", cfg.getFilePathByName("log", null));
            Assert.True(cfg.getFileByName("log").exists);
            // A relative new path is joined under the folder's root, so out becomes dir\new\ and
            // the log file moves with it to where nothing exists.
            Assert.True(cfg.setFolderPathByName("out", "new"));
            Assert.Equal(dir + "\\new\\", cfg.getFullPathByName("out", null));
            Assert.Equal(dir + "\\new\\deep\\run.log", cfg.getFilePathByName("log", null));
            Assert.False(cfg.getFileByName("log").exists);
            // An unknown id is refused with false.
            Assert.False(cfg.setFolderPathByName("none", dir));

            // Adding to the previous file keeps the same ConfigFile object and its earlier
            // entries.
            Assert.True(Load("<Strings><string id=\"b\">2</string></Strings>", true, "second.xml"));
            Assert.Same(cfg, Cns.config);
            Assert.Equal("1", cfg.getStringByName("a", null));
            Assert.Equal("2", cfg.getStringByName("b", null));
            // Adding an id that is already loaded fails. Loading the same file without adding
            // drops everything loaded before.
            Assert.False(Load("<Strings><string id=\"b\">3</string></Strings>", true, "second.xml"));
            Assert.True(Load("<Strings><string id=\"b\">3</string></Strings>", false, "second.xml"));
            Assert.Null(cfg.getStringByName("a", null));
            Assert.Equal("3", cfg.getStringByName("b", null));
            // Clear removes every section, folders included.
            cfg.Clear();
            Assert.Null(cfg.getStringByName("b", null));
            Assert.Null(cfg.getFolderByName("root"));
        }

        [Fact]
        public void CommandLineArgumentsComeFromTheSettingsFile()
        {
            // The handlers write these locals, so the test can see which source each value came
            // from.
            string outArg = null, first = null, second = null;
            int verbose = 0;
            CommandLine cmdLine = new CommandLine(2, 2, Cns.CmdLnHelpOption.ErrorMessageOnly);
            cmdLine.DefineFlagArg("out", "output", false, false, true, true, delegate(CommandLineFlagArg a) { outArg = a.argContent; return true; });
            cmdLine.DefineFlagArg("v", "verbose", false, false, false, false, delegate(CommandLineFlagArg a) { verbose++; return true; });
            cmdLine.DefineSimpleArg(false, true, 1, "first", delegate(CommandLineArg a) { first = a.argContent; return true; });
            cmdLine.DefineSimpleArg(false, false, 2, "second", delegate(CommandLineArg a) { second = a.argContent; return true; });
            // The command line supplies /OUT before the settings load.
            string[] args = { "/OUT:cli.txt" };
            Assert.True(cmdLine.ParseArgs(ref args));
            // Stored in Cns.cmdLn before loading so that the CmdLnArgs section can reach these
            // handlers.
            Cns.cmdLn = cmdLine;

            // The out value from the settings does not replace cli.txt from the command line, and
            // flag V reaches the lower-case v handler. The cmdArg with order 1 reaches the second
            // simple argument, and the one without an order reaches the first.
            Assert.True(Load("<CmdLnArgs><cmdArg flag=\"out\">cfg.txt</cmdArg><cmdArg flag=\"V\"/>"
                + "<cmdArg order=\"1\">B</cmdArg><cmdArg>A</cmdArg></CmdLnArgs>"));
            Assert.Equal("cli.txt", outArg);
            Assert.Equal(1, verbose);
            Assert.Equal("A", first);
            Assert.Equal("B", second);

            // An unknown flag, an order that is not a number, and an order with no matching
            // argument each fail the load.
            Assert.False(Load("<CmdLnArgs><cmdArg flag=\"zz\">x</cmdArg></CmdLnArgs>"));
            Assert.False(Load("<CmdLnArgs><cmdArg order=\"x\">x</cmdArg></CmdLnArgs>"));
            Assert.False(Load("<CmdLnArgs><cmdArg order=\"5\">x</cmdArg></CmdLnArgs>"));
            string text = console.ToString();
            Assert.Contains("  ERROR: Unrecognized flag argument in config file: /zz.", text);
            Assert.Contains("  ERROR: An 'order' attribute appeared with invalid content in the config file (order=\"x\").", text);
            Assert.Contains("  ERROR: Could not identify this command-line argument in the config-file: 'x'.", text);
        }
    }
}
