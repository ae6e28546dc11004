/*
 * Keeps one settings section's values as JSON, with a working copy and a baseline taken at load or
 * last save. Their difference drives the Apply button and the restart prompt. Fields registered
 * through SetOriginal can be flagged as needing a restart when their value changes. Saving writes
 * the working copy to the save path, optionally deleting a previous file first, and then makes it
 * the new baseline.
 */
using AlviZo.DictionaryExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Text;

namespace SoftwareManager.TabControl.Tabs.Settings {
    public class SettingsHolder {
        private string filePath;
        private string cleanupPath;

        /// <summary>
        /// Working values that edits change; original is the baseline they are compared against.
        /// </summary>
        JObject options = new JObject();
        JObject original = new JObject();

        public enum ReqRestart {
            NoRestart,
            YesRestart,
        }

        Dictionary<string, ReqRestart> restarters = new Dictionary<string, ReqRestart>();

        /// <summary>
        /// True when any field, added or changed, differs from the baseline.
        /// </summary>
        public bool changed { get { return !JToken.DeepEquals(options, original); } }

        public SettingsHolder() {
        }

        public SettingsHolder(string filePath) {
            Init(filePath);
        }

        public void Init(string filePath, JToken optionsFromOutside = null) {
            this.filePath = filePath;

            if (System.IO.File.Exists(filePath) && optionsFromOutside != null) {
                using (var reader = new System.IO.StreamReader(filePath, Encoding.Default, true)) {
                    var json = reader.ReadToEnd();

                    options = JsonConvert.DeserializeObject<JObject>(json);
                    original = new JObject(options);
                }
            }
        }

        /// <summary>
        /// With Cleanup the current path is remembered and its file deleted on the next
        /// DumpOptions, so the data moves to the new path instead of being duplicated.
        /// </summary>
        public void SetSavePath(string newFilePath, bool Cleanup) {
            if (Cleanup) {
                cleanupPath = filePath;
            } else {
                cleanupPath = "";
            }

            filePath = newFilePath;
        }

        /// <summary>
        /// Writes the value into both objects, so registering a field never counts as a change by
        /// itself.
        /// </summary>
        public void SetOriginal(string field, JToken value, ReqRestart doRestart = ReqRestart.NoRestart) {
            options[field] = value;
            original[field] = value;
            restarters[field] = doRestart;
        }

        /// <summary>
        /// Only fields registered through SetOriginal with YesRestart are compared, e.g.
        /// ConnectionPort baseline 5000 and working value 6000 give true.
        /// </summary>
        public bool ShouldRestart() {
            bool restart = false;
            foreach (var kvPair in restarters) {
                if (kvPair.Value == ReqRestart.YesRestart) {
                    restart |= !JToken.DeepEquals(options.Value<JToken>(kvPair.Key), original.Value<JToken>(kvPair.Key));
                }
            }

            return restart;
        }

        public T GetOption<T>(string field) {
            // A missing field gives default(T), so callers pass nullable types and apply their own
            // fallback with ??.
            return options.Value<T>(field);
        }

        public void SetOption(string field, JToken value) {
            options[field] = value;
        }

        public void DumpOptions() {
            if (cleanupPath != "" && System.IO.File.Exists(cleanupPath)) {
                System.IO.File.Delete(cleanupPath);
            }

            var jsonToWrite = JsonConvert.SerializeObject(options, Formatting.Indented);
            new System.IO.FileInfo(filePath).Directory.Create();
            // OpenWrite does not shorten an existing file, so SetLength(0) clears it first;
            // without that, a shorter text would leave old bytes after the new JSON.
            using (System.IO.FileStream file = System.IO.File.OpenWrite(filePath)) {
                file.SetLength(0);

                byte[] bytes = Encoding.Default.GetBytes(jsonToWrite);
                file.Write(bytes, 0, bytes.Length);

                file.Close();
            }

            // What is saved is the new starting point, so Apply and the restart prompt see no change.
            original = new JObject(options);
        }
    }
}
