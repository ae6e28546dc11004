/*
 * Backs the license server settings page, with a debug-log checkbox and a TCP port box, both
 * stored in the shared "LicenseServer" settings holder. When the page is built, the license server
 * settings file is loaded into that holder and the page registers itself so the settings tab can
 * call WriteSettings on apply. When each control first loads, it records the stored value (or a
 * default) as the holder's baseline. Edits then change only the working options and refresh the
 * Apply button. On apply, the options are written to disk. If the port changed and the license
 * service is running, the user is offered a restart of the service.
 */
using AlviZo.DictionaryExtensions;
using AlviZo.GeneralExtensions;
using AlviZo.StringExtensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoftwareManager.Interfaces;
using SoftwareManager.Properties;
using SoftwareManager.UserControls;
using System;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using VendorDefines;

namespace SoftwareManager.TabControl.Tabs.Settings {
    /// <summary>
    /// Interaction logic for LicenseServerSettings.xaml
    /// </summary>
    public partial class LicenseServerSettings : System.Windows.Controls.UserControl, SettingsSectionInterface {

        /// <summary>
        /// Field initializers run before the constructor, so the shared section entry exists before
        /// the constructor fills its holder.
        /// </summary>
        SettingsTab.SectionContent settings = SettingsTab.settingsDictionary.GetOrCreate("LicenseServer");

        public LicenseServerSettings() {
            // Loads the license server file into the shared holder; the returned root and file
            // paths are not used here.
            SettingsTab.GetLicenseServerSettings(ref settings.settings, out string ServerSettingsRoot, out string ServerSettingsOptionsFile);
            // Registers this page so the settings tab's Apply handler can reach its WriteSettings.
            settings.interfaceInstance = this;
            InitializeComponent();
        }

        private void cbDebugLog_CheckChanged(object sender, RoutedEventArgs e) {
            bool setToCheck = (sender as ProperCheckBox).IsChecked;

            settings.settings.SetOption("DebugLog", setToCheck);
            SettingsTab.UpdateApplyButton();
        }

        private void ProperCheckBox_Loaded(object sender, RoutedEventArgs e) {
            var cb = sender as ProperCheckBox;

            // A missing DebugLog entry gives null and falls back to false. That value is then
            // stored both as option and baseline, so loading alone never enables Apply.
            bool value = settings.settings.GetOption<bool?>("DebugLog") ?? false;
            settings.settings.SetOriginal("DebugLog", value);

            cb.IsChecked = value;
        }

        private void PortTextBox_TextChanged(object sender, TextChangedEventArgs e) {
            var tb = sender as TextBox;

            try {
                // Parsing fails on text that yields no number, or a number too large for int; the
                // catch then empties the box and leaves the stored port unchanged.
                int value = int.Parse(tb.Text.GetNumericals(true));
                value = value.Clamp(0, 65535);
                settings.settings.SetOption("ConnectionPort", value);

                // A clamped value is written back to the box, e.g. typing 70000 stores 65535 and
                // shows "65535". The equality check stops the TextChanged event raised by that
                // rewrite from rewriting again.
                string correctedText = $"{value}";
                if (!tb.Text.Equals(correctedText)) {
                    tb.Text = correctedText;
                }
            } catch {
                tb.Text = "";
            }

            SettingsTab.UpdateApplyButton();
        }

        private void PortTextBox_Initialized(object sender, EventArgs e) {
            var tb = sender as TextBox;

            // Falls back to the vendor default port when none is stored. It is flagged as needing
            // a restart, so a changed port later triggers the service restart prompt.
            int value = settings.settings.GetOption<int?>("ConnectionPort") ?? VendorDefinesDefaults.LicenseServerTCPPort;
            settings.settings.SetOriginal("ConnectionPort", value, SettingsHolder.ReqRestart.YesRestart);

            tb.Text = $"{value}";
        }

        public void WriteSettings() {
            // Checked before DumpOptions, because saving makes the written options the new
            // baseline and the check would then find no change.
            bool restart = settings.settings.ShouldRestart();
            settings.settings.DumpOptions();

            // The restart is offered only when the service entry exists, is valid and is running,
            // and the user answers Yes; otherwise the new port is saved but not applied.
            if (restart) {
                App.ServiceControllerNTimer service = App.ServiceControllers["DALRIVOLicenseService"];
                if (service == null) {
                    return;
                }

                if (!service.IsValid()) {
                    return;
                }

                if (service.controller.Status != ServiceControllerStatus.Running) {
                    return;
                }

                var yesNoBox = MessageBox.Show(Properties.Resources.LicenseServerSettingsRestartPort, Properties.Resources.LicenseServerSettingsRestartTit, MessageBoxButton.YesNo);
                if (yesNoBox == MessageBoxResult.No) {
                    return;
                }

                service.controller.Stop();
                // The UI blocks until each state is reached, or for at most 30 seconds each; a
                // service that does not get there is reported.
                try {
                    service.controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    service.controller.Start();
                    service.controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                } catch (System.ServiceProcess.TimeoutException ex) {
                    MessageBox.Show(ex.Message, Properties.Resources.LicenseServerSettingsRestartTit);
                }
            }
        }
    }
}
