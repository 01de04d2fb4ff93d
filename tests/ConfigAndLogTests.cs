/*
 * xunit tests for ConfigHandler and LogWriter that use real registry keys and real log files. Each
 * test instance points LogWriter at a fresh temp folder and ConfigHandler at a fresh policy key.
 * Dispose removes both afterwards. Tests that change static settings save them first and restore
 * them in finally.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using OneDriveCleanUp;
using Xunit;

// One class, so xunit runs these tests one after another: they share the static state of
// LogWriter, ConfigHandler and the config classes.
public class ConfigAndLogTests : IDisposable
{
    /// <summary>
    /// The GUID gives every test its own log folder and key, so a test starts with no log file and
    /// no policy values.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly string key = @"SOFTWARE\Policies\RalreZa\Test" + Guid.NewGuid().ToString("N");

    // A tool's own config class, as each tool of the set hands in its own.
    private static class ToolConfig
    {
        public static string Name { get; set; } = "default";
        public static bool Flag { get; set; }
        public static int Count { get; set; }
    }

    public ConfigAndLogTests()
    {
        LogWriter.FilePath = folder;
        ConfigHandler.RegKeyPolicyBase = key;
    }

    public void Dispose()
    {
        // The false argument lets Dispose succeed for tests that never created the key.
        Registry.LocalMachine.DeleteSubKeyTree(key, false);
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    private string[] Log()
    {
        return File.ReadAllLines(Path.Combine(folder, LogWriter.FileName));
    }

    private void SetPolicy(string name, object value, RegistryValueKind kind)
    {
        using (RegistryKey policy = Registry.LocalMachine.CreateSubKey(key))
            policy.SetValue(name, value, kind);
    }

    [Fact]
    public void PolicyDwordsSetStarterConfig()
    {
        // Starter.Config is static, so the values are saved here and put back in finally for the
        // other tests.
        bool enabled = Starter.Config.Enabled;
        int minutes = Starter.Config.RunEachMinutes;
        try
        {
            // The asserts show that a DWORD of 2 reads as false and 1 reads as true.
            SetPolicy("Enabled", 2, RegistryValueKind.DWord);
            SetPolicy("RunEachMinutes", 7, RegistryValueKind.DWord);
            ConfigHandler.GetConfiguration(typeof(Starter.Config), false);
            Assert.False(Starter.Config.Enabled);
            Assert.Equal(7, Starter.Config.RunEachMinutes);

            SetPolicy("Enabled", 1, RegistryValueKind.DWord);
            ConfigHandler.GetConfiguration(typeof(Starter.Config), false);
            Assert.True(Starter.Config.Enabled);
        }
        finally
        {
            Starter.Config.Enabled = enabled;
            Starter.Config.RunEachMinutes = minutes;
        }
    }

    [Fact]
    public void MissingKeyKeepsDefaultsAndWrongKindIsLogged()
    {
        // With no key present and true as the second argument, the log gets three lines: one
        // warning, then one line per property with its default value.
        ConfigHandler.GetConfiguration(typeof(Starter.Config), true);
        Assert.True(Starter.Config.Enabled);
        Assert.Equal(5, Starter.Config.RunEachMinutes);
        string[] log = Log();
        Assert.Equal(3, log.Length);
        Assert.EndsWith("Cannot read configuration from registry, using default values.", log[0]);
        Assert.Contains(log, line => line.EndsWith("Configuration: Enabled = True"));
        Assert.Contains(log, line => line.EndsWith("Configuration: RunEachMinutes = 5"));

        // A string stored for an int property keeps the default, and it logs a fourth line that
        // carries the error text after ": ".
        SetPolicy("RunEachMinutes", "ten", RegistryValueKind.String);
        ConfigHandler.GetConfiguration(typeof(Starter.Config), true);
        Assert.Equal(5, Starter.Config.RunEachMinutes);
        Assert.Contains("Cannot read configuration from registry, using default values: ", Log()[3]);
    }

    [Fact]
    public void StringValueFillsStringProperty()
    {
        SetPolicy("Name", "from policy", RegistryValueKind.String);
        ConfigHandler.GetConfiguration(typeof(ToolConfig), true);
        Assert.Equal("from policy", ToolConfig.Name);
    }

    [Fact]
    public void StoredConfigurationReadsBack()
    {
        ToolConfig.Name = "stored";
        ToolConfig.Flag = true;
        ToolConfig.Count = 42;
        // This is a round trip: values written by StoreConfiguration must overwrite the changed
        // values when read back by the one-argument GetConfiguration.
        ConfigHandler.StoreConfiguration(typeof(ToolConfig));
        ToolConfig.Name = "changed";
        ToolConfig.Flag = false;
        ToolConfig.Count = 0;
        ConfigHandler.GetConfiguration(typeof(ToolConfig));
        Assert.Equal("stored", ToolConfig.Name);
        Assert.True(ToolConfig.Flag);
        Assert.Equal(42, ToolConfig.Count);
    }

    [Fact]
    public void EntriesCarryTimeCategoryAndIndentedLines()
    {
        LogWriter.Info("one");
        LogWriter.Warning("two");
        LogWriter.Error("three");
        LogWriter.Debug("first\nsecond");
        string[] log = Log();
        string[] categories = { "Information", "Warning", "Error", "Debug" };
        string[] messages = { "one", "two", "three", "first" };
        for (int i = 0; i < categories.Length; i++)
        {
            // The first 24 characters are the timestamp pattern with a trailing space:
            // 4+1+2+1+2+1+2+1+2+1+2+1+3 is 23, plus the space is 24. The category is then padded
            // to 13, so every message starts at column 37.
            Assert.Matches(@"^\d{4}\.\d\d\.\d\d-\d\d:\d\d:\d\d:\d{3} $", log[i].Substring(0, 24));
            Assert.Equal(categories[i].PadRight(13) + messages[i], log[i].Substring(24));
        }
        // Continuation lines of a multi-line message are indented by 24+13 = 37 spaces, so they
        // line up under the message.
        Assert.Equal(new string(' ', 37) + "second", log[4]);
        Assert.Equal(5, log.Length);
    }

    [Fact]
    public void LargeFileMovesToOldAndLogStartsAfresh()
    {
        int maxFileSize = LogWriter.MaxFileSize;
        string file = Path.Combine(folder, LogWriter.FileName);
        try
        {
            // A limit of 10 bytes is exceeded by the first entry alone, so the next write moves
            // the file to ".old".
            LogWriter.MaxFileSize = 10;
            LogWriter.Info("first entry");
            // A pre-existing ".old" file checks that the move replaces it rather than keeping
            // "older".
            File.WriteAllText(file + ".old", "older");
            LogWriter.Info("second entry");
            Assert.EndsWith("first entry", File.ReadAllLines(file + ".old").Single());
            Assert.EndsWith("second entry", Log().Single());
        }
        finally
        {
            LogWriter.MaxFileSize = maxFileSize;
        }
    }

    [Fact]
    public void VerboseEchoesEntryToConsole()
    {
        TextWriter console = Console.Out;
        StringWriter echo = new StringWriter();
        Console.SetOut(echo);
        LogWriter.Verbose = true;
        try
        {
            LogWriter.Warning("shown\nhere");
        }
        finally
        {
            LogWriter.Verbose = false;
            Console.SetOut(console);
        }
        string[] lines = echo.ToString().Split('\n');
        // The console echo adds the 9-character "Verbose: " prefix, so its continuation indent is
        // 9+37 = 46.
        Assert.StartsWith("Verbose: ", lines[0]);
        Assert.EndsWith("Warning      shown", lines[0]);
        // The text is split on '\n' only, so any '\r' left from the console's line ending is
        // trimmed.
        Assert.Equal(new string(' ', 46) + "here", lines[1].TrimEnd('\r'));
    }
}
