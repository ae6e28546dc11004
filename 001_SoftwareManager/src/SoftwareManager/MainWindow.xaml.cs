/*
 * Loads the stored application settings, applies the chosen language to the UI thread's culture
 * and only then builds the window, so localized resources are read in that language. The title
 * combines a resource format string with the service version string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Globalization;
using System.ServiceProcess;
using AlviZo;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Security.Principal;

namespace SoftwareManager
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            string presetSettingsRoot;
            string presetSettingsFile;

            TabControl.Tabs.Settings.SettingsHolder presetSettings = new TabControl.Tabs.Settings.SettingsHolder();
            // Fills presetSettings from the stored settings before any UI exists, because the
            // language must be known before InitializeComponent.
            TabControl.Tabs.SettingsTab.GetSoftwareManagerSettings(ref presetSettings, out presetSettingsRoot, out presetSettingsFile);
            // With no stored Language option, the current thread culture name is used instead.
            App.currentLanguage = presetSettings.GetOption<string>("Language") ?? Thread.CurrentThread.CurrentCulture.Name;
            try
            {
                // Both are set: the UI culture decides which localized resource set the generated
                // resource accessors read.
                Thread.CurrentThread.CurrentCulture = new CultureInfo(App.currentLanguage);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.currentLanguage);
            }
            catch (Exception)
            {
                // Something went wrong with the culture info, fall off to default
                App.currentLanguage = Thread.CurrentThread.CurrentCulture.Name;
            }

            // Must come after the culture change, otherwise resource strings used by the XAML load
            // in the previous culture.
            InitializeComponent();

            // SoftwareManagerTitleVersion is a format string whose {0} receives the version
            // string.
            Title = String.Format(Properties.Resources.SoftwareManagerTitleVersion, VersionNumbers.SoftwareManagerServiceString);
        }
    }
}
