/*
 * Backs the Software Manager settings page, which offers a language choice stored in the shared
 * "SoftwareManager" settings holder. When the page is built, the settings file is loaded and the
 * page registers itself for apply. The first time the language combo loads, it is filled with
 * every culture that has its own resources, and the one matching the current language is selected
 * and recorded as the restart-flagged baseline. Selecting another language changes the working
 * option and refreshes the Apply button. On apply, the settings are saved, and after a language
 * change the user may restart the program.
 */
using SoftwareManager.Interfaces;
using System;
using System.Globalization;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using AlviZo.DictionaryExtensions;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using AlviZo.GeneralExtensions;
using AlviZo.StringExtensions;
using Newtonsoft.Json.Converters;

namespace SoftwareManager.TabControl.Tabs.Settings {
    /// <summary>
    /// Interaction logic for SoftwareManagerSettings.xaml
    /// </summary>
    public partial class SoftwareManagerSettings : System.Windows.Controls.UserControl, SettingsSectionInterface {

        /// <summary>
        /// Lets the combo box show each culture by display name while keeping its culture code for
        /// saving.
        /// </summary>
        class CultureWrapper {
            CultureInfo culture;

            public CultureWrapper(CultureInfo culture) {
                this.culture = culture;
            }

            public override string ToString() {
                return culture.DisplayName;
            }

            /// <summary>
            /// The setter ignores assigned values; the culture stays the one given at construction.
            /// </summary>
            public string ShortName { get => culture.Name; set { } }
        }


        bool AlreadyLoaded = false;
        SettingsTab.SectionContent settings = SettingsTab.settingsDictionary.GetOrCreate("SoftwareManager");

        public SoftwareManagerSettings() {
            SettingsTab.GetSoftwareManagerSettings(ref settings.settings, out string SoftwareManagerRoot, out string SoftwareManagerOptionsFile);
            settings.interfaceInstance = this;
            InitializeComponent();
        }

        private void LanguageComboLoaded(object sender, RoutedEventArgs e) {
            // Loaded can be raised again when the page is shown again; without this guard the
            // combo would get every culture a second time.
            if (AlreadyLoaded) {
                return;
            }

            AlreadyLoaded = true;

            var cb = sender as ComboBox;

            var resources = new ResourceManager(typeof(Properties.Resources));

            int cultureIndex = -1;

            bool matchFound = false;
            bool roughMatch = false;
            string chosenCulture = "";

            var culturesList = CultureInfo.GetCultures(CultureTypes.AllCultures);
            foreach (CultureInfo culture in culturesList) {
                try {
                    // Without parent lookup, a set is returned only for cultures with their own
                    // resources; any exception just skips that culture.
                    var set = resources.GetResourceSet(culture, true, false);
                    if (set != null && culture.TwoLetterISOLanguageName != "iv") { // iv = invariant, the source
                        int cultureIdx = cb.Items.Add(new CultureWrapper(culture));

                        // An exact name match always wins. Otherwise only the first culture whose
                        // name starts the current language is kept, e.g. current "nb-NO" matches
                        // "nb" roughly unless "nb-NO" itself appears.
                        if (culture.Name == App.currentLanguage) {
                            cultureIndex = cultureIdx;
                            chosenCulture = culture.Name;
                            matchFound = true;
                        } else if (!matchFound && !roughMatch && App.currentLanguage.StartsWith(culture.Name)) {
                            cultureIndex = cultureIdx;
                            chosenCulture = culture.Name;
                            roughMatch = true;
                        }
                    }
                } catch { }
            }

            // With no match nothing is recorded and the selection index stays -1.
            if (chosenCulture != "") {
                // Recorded before the selection is set, so the SelectionChanged that follows
                // writes the same value and no change appears.
                settings.settings.SetOriginal("Language", chosenCulture, SettingsHolder.ReqRestart.YesRestart);
            }

            cb.SelectedIndex = cultureIndex;
        }

        private void cbLanguage_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            var cb = sender as ComboBox;

            // Selection changes while the page is hidden are not stored.
            if (!cb.IsVisible) {
                return;
            }

            var chosenCulture = (cb.SelectedItem as CultureWrapper).ShortName;

            settings.settings.SetOption("Language", chosenCulture);
            SettingsTab.UpdateApplyButton();
        }

        public void WriteSettings() {
            bool restart = settings.settings.ShouldRestart();
            // The restart check comes first because saving resets the baseline it compares
            // against.
            settings.settings.DumpOptions();

            if (restart) {
                var yesNoBox = MessageBox.Show(Properties.Resources.ProgramRestartRequired, Properties.Resources.ProgramRestartRequiredTitle, MessageBoxButton.YesNo);
                if (yesNoBox == MessageBoxResult.Yes) {
                    // Starts a new copy of the program from its own assembly path and closes this
                    // one, so the new language takes effect on startup.
                    System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                    Application.Current.Shutdown();
                }
            }
        }
    }
}
