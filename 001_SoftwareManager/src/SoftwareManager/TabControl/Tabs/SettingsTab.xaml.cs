/*
 * Hosts the settings sections and the single Apply button they share. Each section registers its
 * page and JSON settings holder in a static dictionary under its name. The static helpers here
 * locate each section's file under the machine-wide application data folder and load it into the
 * holder. Apply calls WriteSettings on every section, Software Manager last. Any section can call
 * UpdateApplyButton after an edit, and the button is enabled while any section differs from its
 * baseline.
 */
using AlviZo.DictionaryExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoftwareManager.Interfaces;
using SoftwareManager.TabControl.Tabs.Settings;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SoftwareManager.TabControl.Tabs {
    /// <summary>
    /// Interaction logic for SettingsTab.xaml
    /// </summary>
    public partial class SettingsTab : System.Windows.Controls.UserControl {

        /// <summary>
        /// Pairs a section's page, which saves on apply, with the holder storing its values.
        /// </summary>
        public class SectionContent {
            public SettingsSectionInterface interfaceInstance;
            public SettingsHolder settings = new SettingsHolder();
        };

        /// <summary>
        /// Static, so section pages reach it from their field initializers without a reference to
        /// this tab.
        /// </summary>
        public static Dictionary<string, SectionContent> settingsDictionary = new Dictionary<string, SectionContent>();
        /// <summary>
        /// Set when the button loads; until then UpdateApplyButton only computes the state.
        /// </summary>
        static Button applyButton = null;

        public SettingsTab() {
            InitializeComponent();
            UpdateApplyButton();
        }

        public static void GetSoftwareManagerSettings(ref SettingsHolder OptionJToken, out string SoftwareManagerRoot, out string SoftwareManagerOptionsFile) {
            GeneratePath(out SoftwareManagerRoot, out SoftwareManagerOptionsFile, "SoftwareManager.json");
            GetSettingsFile(ref OptionJToken, SoftwareManagerOptionsFile);
        }

        private static void GeneratePath(out string SoftwareManagerRoot, out string SettingsFilePath, string SettingsFileName) {
            string CommonFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            // Every settings file lives in one folder under the machine-wide application data
            // folder.
            SoftwareManagerRoot = $"{CommonFolder}\\DALRIVO AS\\Software Manager";
            SettingsFilePath = $"{SoftwareManagerRoot}\\{SettingsFileName}";
        }

        private static void GetSettingsFile(ref SettingsHolder OptionJToken, string SettingsFilePath) {
            JToken JTokenFile = new JObject();

            // A missing file leaves an empty object, so the holder still gets a save path.
            if (System.IO.File.Exists(SettingsFilePath)) {
                byte[] byteArray = System.IO.File.ReadAllBytes(SettingsFilePath);
                string jsonString = Encoding.Default.GetString(byteArray);
                JTokenFile = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(jsonString);
            }

            OptionJToken.Init(SettingsFilePath, JTokenFile);
        }

        public static void GetLicenseServerSettings(ref SettingsHolder OptionJToken, out string LicenseServerRoot, out string LicenseServerOptionsFile) {
            GeneratePath(out LicenseServerRoot, out LicenseServerOptionsFile, "LicenseServer.json");

            string oldPath = LicenseServerOptionsFile;
            // Falls back to Options.json when LicenseServer.json is absent. In that case the save
            // path is switched back to LicenseServer.json with cleanup, so the next save writes
            // the new file and deletes Options.json.
            if (!System.IO.File.Exists(LicenseServerOptionsFile)) {
                GeneratePath(out LicenseServerRoot, out LicenseServerOptionsFile, "Options.json");
            }

            GetSettingsFile(ref OptionJToken, LicenseServerOptionsFile);
            if (!oldPath.Equals(LicenseServerOptionsFile)) {
                OptionJToken.SetSavePath(oldPath, true);
            }
        }

        private void bnApplySettings_Click(object sender, RoutedEventArgs e) {

            // Every section except Software Manager is written first, because that section's
            // WriteSettings may restart and shut down the program.
            foreach (var kvPair in settingsDictionary) {
                if (kvPair.Key == "SoftwareManager") {
                    continue;
                }
                kvPair.Value.interfaceInstance.WriteSettings();
            }

            settingsDictionary["SoftwareManager"].interfaceInstance.WriteSettings(); // Software Manager program restart
            UpdateApplyButton();
        }

        private void Button_Loaded(object sender, RoutedEventArgs e) {
            applyButton = sender as Button;

            UpdateApplyButton();
        }

        public static void UpdateApplyButton() {

            bool isChanged = false;
            foreach (var kvPair in settingsDictionary) {
                // OR over all sections: one changed section is enough to enable Apply.
                isChanged |= kvPair.Value.settings.changed;
            }

            if (applyButton != null) {
                applyButton.IsEnabled = isChanged;
            }
        }
    }
}
