using System;
using System.IO;
using ConsLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConsLib.Tests
{
    public class ConfigFileTests
    {
        [Fact]
        public void LoadsEachSectionOfASettingsFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "cfg.xml"),
                "<Config><Folders><folder id=\"root\">" + dir + "</folder><folder id=\"out\" rootId=\"root\">out</folder></Folders>"
                + "<Files><file id=\"log\" rootId=\"out\">run.log</file></Files>"
                + "<Strings><string id=\"name\"> Backup </string></Strings>"
                + "<Ints><int id=\"count\">42</int></Ints><Floats><float id=\"ratio\">2.5</float></Floats></Config>");
            try
            {
                Cns.config = null;
                Assert.True(Cns.LoadConfigFile(Path.Combine(dir, "cfg.xml"), false));
                ConfigFile cfg = Cns.config;
                Assert.Equal(dir + "\\out\\", cfg.getFullPathByName("out", null));
                Assert.Equal(dir + "\\out\\run.log", cfg.getFilePathByName("log", null));
                Assert.Equal("Backup", cfg.getStringByName("name", "none"));
                int count; double ratio;
                Assert.True(cfg.getIntByName("count", out count));
                Assert.Equal(42, count);
                Assert.True(cfg.getFloatByName("ratio", out ratio));
                Assert.Equal(2.5, ratio);
            }
            finally { Directory.Delete(dir, true); }
        }
    }
}
