/*
 * Each test runs on its own temporary folder. xUnit makes a new instance for every test and calls
 * Dispose afterwards, which deletes the folder with its contents. The tests follow the holder's
 * order of use: Init reads the file, SetOriginal records the starting values with their restart
 * flags, SetOption edits them, changed and ShouldRestart compare the edits with the originals, and
 * DumpOptions writes the result to the save path.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using SoftwareManager.TabControl.Tabs.Settings;
using Xunit;

namespace SoftwareManager.Tests
{
    /// <summary>
    /// SettingsHolder is what the Settings tab's Apply and Install License File save through and
    /// what every read of LicenseServer.json and SoftwareManager.json goes through.
    /// </summary>
    public class SettingsHolderTests : IDisposable
    {
        /// <summary>
        /// A new Guid per instance keeps tests that run in parallel from sharing files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "SettingsHolderTests-" + Guid.NewGuid());

        public SettingsHolderTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Reads a file the way SettingsTab.GetSettingsFile does: Init with a non-null token.
        /// </summary>
        private static SettingsHolder Read(string path)
        {
            SettingsHolder holder = new SettingsHolder();
            // The file does not exist in most tests, and Init still gives a holder that can be
            // edited and saved.
            holder.Init(path, new JObject());
            return holder;
        }

        [Fact]
        public void ApplySavesTheChangedOptionsAndTheNextReadGetsThem()
        {
            string path = Path.Combine(folder, "LicenseServer.json");
            SettingsHolder holder = Read(path);
            // Recording a starting value does not mark the holder changed. DebugLog gets no
            // restart flag, and the next test shows that such a field asks for no restart.
            holder.SetOriginal("ConnectionPort", 4460, SettingsHolder.ReqRestart.YesRestart);
            holder.SetOriginal("DebugLog", false);
            Assert.False(holder.changed);

            holder.SetOption("DebugLog", true);
            holder.SetOption("ConnectionPort", 4470);
            Assert.True(holder.changed);
            // No other save path was set, so DumpOptions writes to the path given to Init. That is
            // why rereading the same path gets 4470 and true.
            holder.DumpOptions();

            SettingsHolder reread = Read(path);
            Assert.Equal(4470, reread.GetOption<int?>("ConnectionPort"));
            Assert.True(reread.GetOption<bool?>("DebugLog"));
            // A freshly read holder has no edits.
            Assert.False(reread.changed);
        }

        [Fact]
        public void ChangedAndShouldRestartCompareWithTheOriginalValues()
        {
            SettingsHolder holder = Read(Path.Combine(folder, "SoftwareManager.json"));
            holder.SetOriginal("Language", "en", SettingsHolder.ReqRestart.YesRestart);
            holder.SetOriginal("DebugLog", false);

            // A field flagged NoRestart enables Apply but asks for no restart.
            holder.SetOption("DebugLog", true);
            Assert.True(holder.changed);
            Assert.False(holder.ShouldRestart());

            holder.SetOption("Language", "da");
            // One changed field flagged YesRestart is enough for ShouldRestart to return true.
            Assert.True(holder.ShouldRestart());

            // Setting both back to where they started disables Apply again.
            holder.SetOption("Language", "en");
            holder.SetOption("DebugLog", false);
            // changed is worked out again from the originals on each edit. A flag that only ever
            // turned on would fail here.
            Assert.False(holder.changed);
            Assert.False(holder.ShouldRestart());
        }

        [Fact]
        public void DumpOptionsLeavesNothingOfALongerOldFile()
        {
            string path = Path.Combine(folder, "SoftwareManager.json");
            // The old value is 500 characters, far longer than what is written back. Any old bytes
            // left past the new end would make the file unparsable or keep the old value.
            File.WriteAllText(path, new JObject { ["Language"] = new string('x', 500) }.ToString());
            SettingsHolder holder = Read(path);

            holder.SetOption("Language", "en");
            holder.DumpOptions();

            Assert.Equal("en", JObject.Parse(File.ReadAllText(path)).Value<string>("Language"));
        }

        [Fact]
        public void SavingToTheNewNameDeletesTheOldFileOnlyWhenAskedTo()
        {
            // GetLicenseServerSettings reads Options.json when LicenseServer.json is missing and
            // then saves under the new name with cleanup.
            string oldPath = Path.Combine(folder, "Options.json");
            string newPath = Path.Combine(folder, "LicenseServer.json");
            File.WriteAllText(oldPath, "{\"ConnectionPort\": 4470}");

            SettingsHolder holder = Read(oldPath);
            // true makes DumpOptions delete the file that Init read after saving under the new
            // name.
            holder.SetSavePath(newPath, true);
            holder.DumpOptions();

            Assert.False(File.Exists(oldPath));
            Assert.Equal(4470, Read(newPath).GetOption<int?>("ConnectionPort"));

            string keptPath = Path.Combine(folder, "Kept.json");
            File.WriteAllText(keptPath, "{}");
            SettingsHolder keeper = Read(keptPath);
            // With false the source file is still there after saving to Copy.json.
            keeper.SetSavePath(Path.Combine(folder, "Copy.json"), false);
            keeper.DumpOptions();

            Assert.True(File.Exists(keptPath));
        }
    }
}
