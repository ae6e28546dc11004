/*
 * Drives a WPF tab that installs, starts, stops and uninstalls a Windows license service and shows
 * the licenses it is serving. The constructor loads the native license library and registers
 * SetStatusText as a callback on the shared service controller entry for the license service.
 * SetStatusText refreshes the button states and, on every sixth call, asks the running service for
 * its license data through UpdateLicenseInformationList and GetLicenseServerInfo. Service changes
 * go through a service executable started with elevation. License files are checked, activated if
 * needed, copied into the settings folder and recorded in the license server settings. Tree
 * expansion and selection state is kept in dictionaries so that each rebuild of the license tree
 * can restore it.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetFwTypeLib;
using SoftwareManager.Properties;
using SoftwareManager.TabControl.Tabs.Settings;
using SoftwareManager.UserControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VendorDefines;


namespace SoftwareManager.TabControl.Tabs
{
    public partial class LicenseServer : UserControl
    {

        /// <summary>
        /// Wrapper over the native license library; the constructor asks the app to shut down when
        /// it reports itself invalid. Callers here take a handle from NewHandle for each check or
        /// query and hand it back to DestroyInstance afterwards.
        /// </summary>
        private LicenseDLLWrapper DLLWrapper;

        /// <summary>
        /// Counts SetStatusText calls between license list refreshes. Starting at 5 means the first
        /// call, made from the constructor, raises it to 6, passes the &gt; 5 test, resets it to 0
        /// and refreshes at once. After that the list refreshes on every sixth call.
        /// </summary>
        private int updateDelayer = 5;

        /// <summary>
        /// Track whether the log column and the license info column are shown. The two show/hide
        /// handlers read both flags to pick column widths and to decide whether the splitter
        /// between the columns is usable.
        /// </summary>
        private bool LogIsVisible = true;
        private bool LicenseInfoIsVisible = true;

        /// <summary>
        /// Remember expanded and selected state per license entry and per user, written by the tree
        /// item event handlers. GetLicenseServerInfo builds new objects on each refresh, so a
        /// stored state is only found again when the key type's equality treats the new object as
        /// equal to the old one.
        /// </summary>
        private Dictionary<LicenseData, bool> LicenseDataExpanded = new Dictionary<LicenseData, bool>();
        private Dictionary<LicenseData, bool> LicenseDataSelected = new Dictionary<LicenseData, bool>();
        private Dictionary<User, bool> UserSelected = new Dictionary<User, bool>();

        /// <summary>
        /// Set once focus has been moved off the start/stop button after it turned red, so that
        /// move happens only once per running period. It is cleared whenever the service is seen as
        /// not running.
        /// </summary>
        private bool HaveRemovedFocus = false;
        /// <summary>
        /// Limits the corrupted options file message in GetInstalledOptions to a single showing per
        /// tab instance.
        /// </summary>
        private bool WarningHasBeenShown = false;

        /// <summary>
        /// Loads the native license library, checks that the wrapper is valid, sets the first
        /// button state and hooks the status refresh to the service controller entry.
        /// </summary>
        public LicenseServer()
        {
            InitializeComponent();
            // First tries License.dll in the folder of the executing assembly.
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            dllPath = Path.Combine(dllPath, "License.dll");
            // A false result from TryLoad selects the fallback below, which loads from the Dll
            // subfolder and puts that folder at the front of PATH.
            if (!Core.Library.TryLoad(dllPath))
            {
                //Load fails if the program is from a network drive because .net does not load dll's with a network path. HKCU\Software\Microsoft.NETFramework\LoadFromRemoteSources can be set to 1 to fix the problem
                string dllFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Dll\");
                // Modify the environment variable to include the 'Dll' folder from the license dll
                Environment.SetEnvironmentVariable("PATH", dllFolder + ";" + Environment.GetEnvironmentVariable("PATH"));
                dllPath = Path.Combine(dllFolder, "License.dll");
                Core.Library.Load(dllPath);
            }

            DLLWrapper = new LicenseDLLWrapper(true);

            string returnString = "";
            // IsValid fills returnString with detail, which is appended to the error message; on
            // failure the whole application is asked to shut down.
            if (!DLLWrapper.IsValid(out returnString))
            {
                MessageBox.Show(Properties.Resources.LicenseServerLicenseDLLInvalid + returnString, Properties.Resources.LicenseServerLicenseDLLInvalidTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                App.Current.Shutdown();
            }


            // Sets the initial state, then registers this same method under the controller entry's
            // update action so it runs again on later updates.
            SetStatusText();
            App.ServiceControllers["DALRIVOLicenseService"].AddAction("TabContentTextUpdate", SetStatusText);
        }
        
        /// <summary>
        /// Syncs the start/stop, interface and keyfile buttons with the service state and the
        /// configured license file, and refreshes the license list every sixth call. Not installed
        /// and installed-but-not-running get the same look: a Start label, default colours and the
        /// keyfile button enabled. Only a running service enables the interface button, shows a red
        /// Stop button and locks the keyfile button.
        /// </summary>
        private void SetStatusText()
        {
            App.ServiceControllerNTimer ServiceController = App.ServiceControllers["DALRIVOLicenseService"];
            if (!ServiceController.IsValid())
            {
                bnServerInterface.IsEnabled = false;
                lbbnServerStartStop.Content = Properties.Resources.LicenseServerButtonStart;
                bnServerStartStop.ClearValue(BackgroundProperty);
                bnServerStartStop.ClearValue(BorderBrushProperty);
                lbbnServerStartStop.ClearValue(ForegroundProperty);

                HaveRemovedFocus = false;
                bnLicenseServerInstallKeyfile.IsEnabled = true;
            }
            else
            {
                // Any status other than Running, pending states included, shows the Start label.
                if (ServiceController.controller.Status != ServiceControllerStatus.Running)
                {
                    bnServerInterface.IsEnabled = false;
                    lbbnServerStartStop.Content = Properties.Resources.LicenseServerButtonStart;
                    bnServerStartStop.ClearValue(BackgroundProperty);
                    bnServerStartStop.ClearValue(BorderBrushProperty);
                    lbbnServerStartStop.ClearValue(ForegroundProperty);

                    HaveRemovedFocus = false;
                    bnLicenseServerInstallKeyfile.IsEnabled = true;
                }
                else
                {
                    bnServerInterface.IsEnabled = true;
                    lbbnServerStartStop.Content = Properties.Resources.LicenseServerButtonStop;
                    // A red (217, 0, 0) fill and border with white text mark the button as Stop.
                    bnServerStartStop.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(217, 0, 0));
                    bnServerStartStop.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(217, 0, 0));
                    lbbnServerStartStop.Foreground = System.Windows.Media.Brushes.White;

                    //Remove focus from the button so the new colors can take effect
                    if (!HaveRemovedFocus)
                    {
                        // Moves keyboard focus to the previous element. The flag keeps this from
                        // moving focus again on each later refresh while the service keeps
                        // running.
                        bnServerStartStop.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                        HaveRemovedFocus = true;
                    }

                    bnLicenseServerInstallKeyfile.IsEnabled = false;
                }
            }
            // Reads the license server settings to find the configured license file. A missing
            // option becomes an empty string, which File.Exists treats as absent.
            SettingsHolder settings = new SettingsHolder();
            string SoftwareManagerRoot = "";
            string SoftwareManagerOptionsFile = "";
            SettingsTab.GetLicenseServerSettings(ref settings, out SoftwareManagerRoot, out SoftwareManagerOptionsFile);
            string LicenseFilePath = settings.GetOption<string>("License File Path") ?? "";

            if (System.IO.File.Exists(LicenseFilePath))
            {
                // Checks the configured file with a fresh handle. Only LICENSE_OK enables
                // start/stop, so an unactivated or otherwise rejected file keeps a stopped service
                // from being started.
                int NHandle = DLLWrapper.NewHandle();
                LicenseDLLWrapper.DllResponse response = DLLWrapper.CheckFile(NHandle, LicenseFilePath);
                bool CorrectFilePath = false;
                if (response == LicenseDLLWrapper.DllResponse.LICENSE_OK)
                {
                    CorrectFilePath = true;
                }
                bnServerStartStop.IsEnabled = CorrectFilePath;

                //Stop Always enabled for invalid license file.
                if (!CorrectFilePath && ServiceController.IsValid() && ServiceController.controller.Status == ServiceControllerStatus.Running)
                {
                    bnServerStartStop.IsEnabled = true;
                }
                // The handle is released in this branch, which is the only one in this method that
                // creates one.
                DLLWrapper.DestroyInstance(NHandle);
            }
            else
            {
                // With no license file on disk, start/stop is disabled whether or not the service
                // is running.
                bnServerStartStop.IsEnabled = false;
            }
            // Example: after a refresh updateDelayer is 0. The next five calls raise it to 1
            // through 5 without refreshing, and the sixth reaches 6, refreshes the list and resets
            // the counter.
            updateDelayer++;
            if (updateDelayer > 5)
            {
                updateDelayer = 0;
                UpdateLicenseInformationList();
            }
        }

        /// <summary>
        /// Chooses between install, start and uninstall from the service state. When the service is
        /// not installed, it optionally adds a firewall rule, installs the service, then starts it.
        /// When the service is installed and Stopped, it starts it. When the service is installed
        /// in any other state, it calls ToggleInstalled, which stops the service if needed and then
        /// uninstalls it. The buttons are refreshed at the end.
        /// </summary>
        private void bnServerStartStop_Click(object sender, RoutedEventArgs e)
        {
            App.ServiceControllerNTimer ServiceController = App.ServiceControllers["DALRIVOLicenseService"];
            if (!ServiceController.IsValid())
            {
                //Add firewall exclusion if not already in license service entry
                #region FirewallBlock
                try
                {
                    // The rule targets the service executable in the Dll folder, the same path
                    // that ToggleInstalled and ToggleStartStop launch.
                    string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Dll\LicenseService.exe");
                    // Uses the Windows Firewall policy COM object, created through its ProgID.
                    var firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(System.Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
                    var Rules = firewallPolicy.Rules;
                    bool HasFirewallRule = false;
                    // A rule counts as present when any existing rule's application path equals
                    // the executable path, ignoring case. Rules with no application name yield
                    // null here and compare as not matching.
                    foreach (INetFwRule rule in Rules)
                    {
                        HasFirewallRule |= rule.ApplicationName?.ToUpper().Equals(exePath.ToUpper()) == true;
                    }
                    if (!HasFirewallRule)
                    {

                        // Yes adds the rule, No goes on to install without one, and Cancel leaves
                        // the click without installing anything.
                        MessageBoxResult result = MessageBox.Show(Properties.Resources.LicenseServerFirewallPrompt, Properties.Resources.LicenseServerFirewallPromptTitle, MessageBoxButton.YesNoCancel);
                        if (result == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        if (result == MessageBoxResult.Yes)
                        {
                            // The new rule allows inbound traffic on every interface type for the
                            // service executable only; it does not restrict ports.
                            INetFwRule firewallRule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
                            firewallRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                            firewallRule.Enabled = true;
                            firewallRule.InterfaceTypes = "All";
                            firewallRule.ApplicationName = exePath;
                            firewallRule.Name = "DALRIVO License Server V24 Autogenerated Rule";
                            firewallRule.Direction = NetFwTypeLib.NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_IN;
                            firewallPolicy.Rules.Add(firewallRule);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The service is still installed, but the user is told that the rule is missing.
                    MessageBox.Show(ex.Message, Properties.Resources.LicenseServerFirewallPromptTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                #endregion
                // With the service missing, ToggleInstalled runs the install, and ToggleStartStop
                // then starts the new service.
                ToggleInstalled();
                ToggleStartStop();
            }
            else
            {
                // Only Stopped is treated as startable; Running and pending states lead to the
                // uninstall path.
                if (ServiceController.controller.Status == ServiceControllerStatus.Stopped)
                {
                    ToggleStartStop();
                }
                else
                {
                    ToggleInstalled();
                }
            }
            // Refreshes the buttons right after the change.
            SetStatusText();
        }

        /// <summary>
        /// Runs the service executable with the start/stop argument under the runas verb, which
        /// asks Windows for elevation, and waits for that process to end. Which way the service
        /// toggles is left to the executable; this method does not check the current state. Any
        /// failure, such as a declined elevation prompt, is swallowed.
        /// </summary>
        private void ToggleStartStop()
        {
            ProcessStartInfo processInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Dll\LicenseService.exe"));
            processInfo.UseShellExecute = true;
            processInfo.Verb = "runas";
            processInfo.Arguments = "-startstop";

            try
            {
                Process process = Process.Start(processInfo);
                process.WaitForExit();
            }
            catch { }
        }

        /// <summary>
        /// Opens the license server UI from the native library, pointed at the local service on the
        /// configured port.
        /// </summary>
        private void bnServerInterface_Click(object sender, RoutedEventArgs e)
        {
            SettingsHolder settingsHolder = new SettingsHolder();
            string SoftwareManagerRoot = "";
            string SoftwareManagerOptionFile = "";
            SettingsTab.GetLicenseServerSettings(ref settingsHolder, out SoftwareManagerRoot, out SoftwareManagerOptionFile);
            // A missing ConnectionPort falls back to the vendor default. A port of 0, whether
            // stored or from the default, is treated as unreadable config.
            int Port = settingsHolder.GetOption<int?>("ConnectionPort") ?? VendorDefinesDefaults.LicenseServerTCPPort;
            if (Port == 0)
            {
                MessageBox.Show(Properties.Resources.LicenseServerShowInterfaceCouldNotReadConfig);
                return;
            }


            JObject JsonToDLL = new JObject();
            JsonToDLL["ServerIP"] = "127.0.0.1";
            JsonToDLL["LocalIp"] = "127.0.0.1";
            JsonToDLL["ServerPort"] = Port;

            string data = JsonConvert.SerializeObject(JsonToDLL, Newtonsoft.Json.Formatting.None);
                        
            DLLWrapper.ShowLicenseServerUI(data);
        }

        /// <summary>
        /// Installs the service when the controller entry is not valid. Otherwise it stops the
        /// service if it is not already stopped and then uninstalls it. The executable runs
        /// elevated and this call waits for it.
        /// </summary>
        private void ToggleInstalled()
        {
            App.ServiceControllerNTimer ServiceController = App.ServiceControllers["DALRIVOLicenseService"];

            string arg = "";
            if (ServiceController.IsValid())
            {
                if (ServiceController.controller.Status != ServiceControllerStatus.Stopped)
                {
                    // A service that is not stopped is first stopped through the same start/stop
                    // toggle, before the uninstall runs.
                    ToggleStartStop();
                }
                arg = @"-uninstall";
            }
            else
            {
                arg = @"-install";
            }

            //Perform uninstall/install
            var processInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Dll\LicenseService.exe"));
            processInfo.UseShellExecute = true;
            processInfo.Verb = "runas";
            processInfo.Arguments = arg;
            // If the process cannot be started, for example when elevation is declined, the method
            // returns early. Otherwise the controller entry is replaced with the service found by
            // name, which is null after an uninstall because FirstOrDefault finds no match.
            try
            {
                Process process = Process.Start(processInfo);
                process.WaitForExit();
            }
            catch
            {

                return;
            }


            //Refresh status info
            ServiceController.controller = System.ServiceProcess.ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == "DALRIVOLicenseService");
        }

        /// <summary>
        /// Lets the user pick a license file, validates it with the native library, activates it if
        /// needed and installs it as the server license. The handle taken below is destroyed on
        /// each return path.
        /// </summary>
        private void bnLicenseServerInstallKeyfile_Click(object sender, RoutedEventArgs e)
        {
            var OpenFileDialog = new OpenFileDialog();
            OpenFileDialog.DefaultExt = ".license";
            OpenFileDialog.Filter = Properties.Resources.LicenseServerLicenseFileFilter;
            bool? result = OpenFileDialog.ShowDialog();
            if (result == true)
            {
                string FilePath = OpenFileDialog.FileName;
                int NHandle = DLLWrapper.NewHandle();
                // This result decides later whether activation is tried and which error text is
                // shown.
                LicenseDLLWrapper.DllResponse CheckFileResult = DLLWrapper.CheckFile(NHandle, FilePath);


                JObject KeyJson = null;
                string KeyJsonString = "";
                // Reads the license content twice, once with an empty option and once with the
                // server option, regardless of the CheckFile result. The first must parse as JSON
                // and the second is tested below.
                DLLWrapper.GetLicenseInfo(NHandle, out KeyJsonString, "");
                string ServerLicenseString = "";
                DLLWrapper.GetLicenseInfo(NHandle, out ServerLicenseString, "USELICENSESRV");
                // Text that is not a JSON object leaves KeyJson null, since a failed parse or cast
                // is swallowed. That case is handled like an unreadable file.
                try
                {
                    KeyJson = (JObject)JsonConvert.DeserializeObject(KeyJsonString);
                }
                catch { }
                if (KeyJson == null)
                {
                    string errorString = "";
                    // The error code is translated only when CheckFile failed; otherwise the
                    // message is formatted with an empty string.
                    if (CheckFileResult != LicenseDLLWrapper.DllResponse.LICENSE_OK)
                    {
                        DLLWrapper.TranslateErrorCode(out errorString, (int)CheckFileResult);
                    }
                    MessageBox.Show(String.Format(Properties.Resources.LicenseServerCouldNotInstallKeyfileError, errorString));
                    DLLWrapper.DestroyInstance(NHandle);
                    return;
                }

                // A missing ExpiryDateDealer counts as 0. The file is rejected as unusable for a
                // server only when the server info text starts with null and that value is 0;
                // either condition alone lets it through.
                int ExpiryDateDealer = KeyJson.Value<int?>("ExpiryDateDealer") ?? 0;
                if (ServerLicenseString.StartsWith("null") && ExpiryDateDealer == 0)
                {
                    MessageBox.Show(Properties.Resources.LicenseServerInvalidFileNoServer, Properties.Resources.LicenseServerInvalidFileNoServerTitle);
                    DLLWrapper.DestroyInstance(NHandle);
                    return;
                }


                // Starts as not activated, so when no activation is tried this value never counts
                // as success by itself.
                var activatedResult = LicenseDLLWrapper.DllResponse.LICENSE_ERROR_NOT_ACTIVATED;
                if (CheckFileResult == LicenseDLLWrapper.DllResponse.LICENSE_ERROR_NOT_ACTIVATED)
                {
                    // The activation UI is parented to this process's main window and runs only
                    // when the check result is not activated.
                    activatedResult = DLLWrapper.ActivationUI(Process.GetCurrentProcess().MainWindowHandle, NHandle, true);
                }

                // Succeeds if the file passed the check directly or passed after activation.
                if (CheckFileResult == LicenseDLLWrapper.DllResponse.LICENSE_OK || activatedResult == LicenseDLLWrapper.DllResponse.LICENSE_OK)
                {

                    SettingsHolder settingsHolder = new SettingsHolder();
                    string SoftwareManagerRoot = "";
                    string SoftwareManagerOptionFile = "";
                    SettingsTab.GetLicenseServerSettings(ref settingsHolder, out SoftwareManagerRoot, out SoftwareManagerOptionFile);


                    // The file keeps its name but is placed in the settings root folder. Picking a
                    // file that is already there skips the copy, while a different file of the
                    // same name in that folder is overwritten.
                    string LicenseFilePath = Path.Combine(SoftwareManagerRoot, Path.GetFileName(FilePath));
                    new FileInfo(LicenseFilePath).Directory.Create();
                    if (!LicenseFilePath.Equals(FilePath))
                    {
                        File.Copy(FilePath, LicenseFilePath, true);
                    }

                    // The install time is stored as UTC ticks; all three options are set before
                    // DumpOptions is called.
                    settingsHolder.SetOption("License File Install Time", DateTime.UtcNow.Ticks);
                    settingsHolder.SetOption("License File Path", LicenseFilePath);
                    settingsHolder.SetOption("ADEnabled", true);
                    settingsHolder.DumpOptions();

                    // Every root file matching either license pattern, except the newly installed
                    // one, is moved into a Previous Licenses subfolder. A same-named file already
                    // in that subfolder is deleted first. Files with other extensions are left
                    // alone.
                    string PrevDirectory = Path.Combine(SoftwareManagerRoot, "Previous Licenses");
                    Directory.CreateDirectory(PrevDirectory);
                    string[] FilesInRoot = Directory.GetFiles(SoftwareManagerRoot, @"*.DalrivoLicense");
                    string[] PPFilesInRoot = Directory.GetFiles(SoftwareManagerRoot, @"*.DalrivoPPLicense");
                    string[] FilesToMove = FilesInRoot.Concat(PPFilesInRoot).ToArray();
                    foreach (string file in FilesToMove)
                    {
                        if (!LicenseFilePath.Equals(file))
                        {
                            string destPath = Path.Combine(PrevDirectory, Path.GetFileName(file));
                            if (File.Exists(destPath)) File.Delete(destPath);
                            File.Move(file, destPath);
                        }



                    }
                    MessageBox.Show(Properties.Resources.LicenseServerFileInstallSuccesful);
                }
                else
                {
                    string ErrorString = "";
                    if (CheckFileResult != LicenseDLLWrapper.DllResponse.LICENSE_OK)
                    {
                        DLLWrapper.TranslateErrorCode(out ErrorString, (int)CheckFileResult);
                    }
                    else if (activatedResult != LicenseDLLWrapper.DllResponse.LICENSE_OK)
                    {
                        DLLWrapper.TranslateErrorCode(out ErrorString, (int)CheckFileResult);
                    }
                    // Uses the same resource format as the unreadable-file message above.
                    MessageBox.Show(String.Format(Properties.Resources.LicenseServerCouldNotInstallKeyfileError, ErrorString));
                }

                // Released after both the success and the failure outcomes of the install.
                DLLWrapper.DestroyInstance(NHandle);
            }

        }

        /// <summary>
        /// Toggles the log column. Hiding it shrinks it to a 2-pixel strip, and the license info
        /// column gets the star width if it is visible. Showing it splits the space equally when
        /// license info is visible; otherwise the log takes the star width and license info shrinks
        /// to 2 pixels. The splitter is usable only while both columns are visible.
        /// </summary>
        private void bnShowHideLog_Click(object sender, RoutedEventArgs e)
        {
            // The button is taken from OriginalSource, so the click is expected to come from the
            // button itself. Its opacity marks the hidden state (0.5) or the shown state (1.0).
            Button ButtonClicked = e.OriginalSource as Button;
            if (LogIsVisible)//If log shown, then hide and shrink
            {
                if (LicenseInfoIsVisible)
                {
                    LicenseInfoColumn.Width = new GridLength(1.0, GridUnitType.Star);
                }
                LogColumn.Width = new GridLength(2);
                LogIsVisible = false;
                ButtonClicked.Opacity = 0.5;
                SplitOverviewAndServerInfo.IsEnabled = false;
                SplitOverviewAndServerInfo.Visibility = Visibility.Hidden;
            }
            else//if log not shown, then show and widen log
            {
                if (LicenseInfoIsVisible)
                {
                    GridLength SetWidth = new GridLength(1.0, GridUnitType.Star);
                    LicenseInfoColumn.Width = SetWidth;
                    LogColumn.Width = SetWidth;
                    SplitOverviewAndServerInfo.IsEnabled = true;
                    SplitOverviewAndServerInfo.Visibility = Visibility.Visible;
                    LogIsVisible = true;
                }
                else
                {
                    LicenseInfoColumn.Width = new GridLength(2);
                    LogColumn.Width = new GridLength(1.0, GridUnitType.Star);
                    SplitOverviewAndServerInfo.IsEnabled = false;
                    SplitOverviewAndServerInfo.Visibility = Visibility.Hidden;
                    LogIsVisible = true;
                }

                ButtonClicked.Opacity = 1.0;
                // Showing also sets the foreground to black; hiding only changes opacity.
                ButtonClicked.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }
        /// <summary>
        /// Mirror of bnShowHideLog_Click with the two columns swapped. Hiding license info shrinks
        /// it to 2 pixels, and showing it either shares the width with the log or takes all of it
        /// when the log is hidden.
        /// </summary>
        private void bnShowHideLicenseInfo_Click(object sender, RoutedEventArgs e)
        {
            Button ButtonClicked = e.OriginalSource as Button;
            if (LicenseInfoIsVisible)//If license info shown, then hide and shrink
            {
                if (LogIsVisible)
                {
                    LogColumn.Width = new GridLength(1.0, GridUnitType.Star);
                }
                LicenseInfoColumn.Width = new GridLength(2);
                LicenseInfoIsVisible = false;
                ButtonClicked.Opacity = 0.5;
                SplitOverviewAndServerInfo.IsEnabled = false;
                SplitOverviewAndServerInfo.Visibility = Visibility.Hidden;
            }
            else//if license info not shown, then show and widen license info
            {
                if (LogIsVisible)
                {
                    GridLength SetWidth = new GridLength(1.0, GridUnitType.Star);
                    LogColumn.Width = SetWidth;
                    LicenseInfoColumn.Width = SetWidth;
                    SplitOverviewAndServerInfo.IsEnabled = true;
                    SplitOverviewAndServerInfo.Visibility = Visibility.Visible;
                    LicenseInfoIsVisible = true;
                }
                else
                {
                    LogColumn.Width = new GridLength(2);
                    LicenseInfoColumn.Width = new GridLength(1.0, GridUnitType.Star);
                    SplitOverviewAndServerInfo.IsEnabled = false;
                    SplitOverviewAndServerInfo.Visibility = Visibility.Hidden;
                    LicenseInfoIsVisible = true;
                }

                ButtonClicked.Opacity = 1.0;
                ButtonClicked.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
            }
        }

        /// <summary>
        /// Reads the options JSON from the common application data folder, creating the folder if
        /// needed. OptionJToken starts as an empty JObject and stays empty when the file is
        /// missing, has zero length or throws a JsonSerializationException. In that last case a
        /// warning is shown once. The root and options file paths are set in every case.
        /// </summary>
        private void GetInstalledOptions(out JToken OptionJToken, out string SoftwareManagerRoot, out string SoftwareManagerOptionsFile)
        {
            //Get options
            string ProgramDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            SoftwareManagerRoot = ProgramDataPath + @"\DALRIVO AS\Software Manager";



            OptionJToken = new JObject();

            if (!Directory.Exists(SoftwareManagerRoot))//Ensure Dir exist
            {
                Directory.CreateDirectory(SoftwareManagerRoot);
            }

            SoftwareManagerOptionsFile = SoftwareManagerRoot + @"\Options.Json";
            if (Directory.Exists(SoftwareManagerRoot) && File.Exists(SoftwareManagerOptionsFile)) // ensure file exist
            {
                // A zero-length file returns the empty options without being read.
                if (new FileInfo(SoftwareManagerOptionsFile).Length == 0)
                {
                    return;
                }
                byte[] encodedFileBytes = System.IO.File.ReadAllBytes(SoftwareManagerOptionsFile);
                // Encoding.Default decodes the bytes with the platform's default encoding.
                string encodedJsonString = Encoding.Default.GetString(encodedFileBytes);
                try
                {
                    OptionJToken = (JObject)JsonConvert.DeserializeObject(encodedJsonString);
                }
                catch (Newtonsoft.Json.JsonSerializationException) //If options file is corrupted a warning is shown
                {
                    if (!WarningHasBeenShown)
                    {
                        MessageBox.Show("Options file is corrupted."); //Internal error warning, no need to translate to a normal user to the language. 
                        WarningHasBeenShown = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns ConnectionPort from the license server settings, or the vendor default when the
        /// option is missing.
        /// </summary>
        private int GetTCPPort()
        {
            SettingsHolder settingsHolder = new SettingsHolder();
            string SoftwareManagerRoot = "";
            string SoftwareManagerOptionFile = "";
            SettingsTab.GetLicenseServerSettings(ref settingsHolder, out SoftwareManagerRoot, out SoftwareManagerOptionFile);

            int defaultPort = VendorDefinesDefaults.LicenseServerTCPPort; //If nothing else is accesible assume a good value
            int port = settingsHolder.GetOption<int?>("ConnectionPort") ?? defaultPort;
            if (settingsHolder == null)//If file could not be found/read/parsed
            {
                return defaultPort;
            }
            return port;
        }

        /// <summary>
        /// Connects to the local service, asks for its state as JSON and rebuilds the license tree
        /// from it. If the connect or the response read fails, it releases the handle and returns,
        /// leaving the current tree unchanged.
        /// </summary>
        private void GetLicenseServerInfo()
        {
            string ServerIp = "127.0.0.1";
            string LocalIp = "0.0.0.0";
            int DefaultPort = VendorDefinesDefaults.LicenseServerTCPPort;
            int ServerPort = GetTCPPort();
            // A configured port of 0 falls back to the vendor default.
            if (ServerPort == 0)
            {
                ServerPort = DefaultPort;
            }


            int NHandle = DLLWrapper.NewHandle();
            int connectionType = 0;
            int connectTimeout = 1000; //Connection timeout 1000ms
            bool connected = false;
            LicenseDLLWrapper.DllResponse response = DLLWrapper.ConnectToServer(NHandle, ServerIp, ServerPort, LocalIp, connectionType, connectTimeout);
            if (response == LicenseDLLWrapper.DllResponse.LICENSE_OK)
            {
                connected = true;
            }

            if (!connected)
            {
                //Skip the rest
                DLLWrapper.DestroyInstance(NHandle);
                return;
            }


            int ResponseSize;


            // GetServerInfo gives the size of the answer, and GetResponse reads that many bytes of
            // JSON text.
            DLLWrapper.GetServerInfo(NHandle, out ResponseSize);

            string serverInfo;

            bool serverInfoOk = false;
            // The response is read as text of the size reported above, and its result code is the
            // only check made before parsing.
            LicenseDLLWrapper.DllResponse serverInfoRes = DLLWrapper.GetResponse(out serverInfo, (uint)ResponseSize);
            if (serverInfoRes == LicenseDLLWrapper.DllResponse.LICENSE_OK)
            {
                serverInfoOk = true;
            }
            if (!serverInfoOk)
            {
                //Skip the rest
                DLLWrapper.DestroyInstance(NHandle);
                return;
            }


            // Expected shape: KeyJson holds Customer Name and a LicenseInfo object of per-license
            // properties, each with Name, Count, Custom and a Used By object that maps entry ids
            // to counts. ReservationJson and ClientJson are objects keyed by those same ids.
            JObject serverInfoObject = (JObject)JsonConvert.DeserializeObject(serverInfo);




            List<LicenseData> licenseDataList = new List<LicenseData>();
            // The customer name goes to the bottom-left text only when present; otherwise the
            // previous text stays.
            if (serverInfoObject["KeyJson"]["Customer Name"] != null) BottomLeftCornerInfo.Text = serverInfoObject["KeyJson"]["Customer Name"].ToString();
            foreach (JToken LicenseToken in serverInfoObject["KeyJson"]["LicenseInfo"])
            {
                JProperty LicenseProperty = (JProperty)LicenseToken;
                LicenseData licenseData = new LicenseData();
                licenseData.ReservedBy = new List<User>();
                licenseData.UsedBy = new List<User>();
                JToken LicenseInfoToken = LicenseProperty.Value;
                // Licenses whose Custom value is LicenseServerDisabled are left out of the tree
                // entirely.
                if (LicenseInfoToken.Value<string>("Custom") != "LicenseServerDisabled")
                {
                    licenseData.Name = LicenseInfoToken.Value<string>("Name");
                    licenseData.Count = LicenseInfoToken.Value<int>("Count");
                    JToken UsedInfo = LicenseInfoToken.Value<JToken>("Used By");

                    // No Used By entries means 0 used and empty user lists.
                    if (UsedInfo == null || UsedInfo.HasValues == false)
                    {
                        licenseData.Used = 0;
                        licenseData.ReservedBy = new List<User>();
                        licenseData.UsedBy = new List<User>();//Need to be clean or it will duplicate the results
                    }
                    else
                    {

                        // Used is the sum of the counts in Used By. Example: Used By {"a":1,"b":2}
                        // gives Used = 3. An entry found in neither ReservationJson nor ClientJson
                        // skips the addition through continue.
                        int NewUsed = 0;
                        foreach (JToken UsedToken in UsedInfo)
                        {
                            JProperty UsedProperty = (JProperty)UsedToken;
                            string UsedPropertyName = UsedProperty.Name;
                            // An id not present in ReservationJson is looked up as a plain client.
                            if (serverInfoObject["ReservationJson"][UsedPropertyName] == null)
                            {
                                licenseData.ReservedBy = new List<User>();
                                if (serverInfoObject["ClientJson"][UsedPropertyName] == null)
                                {
                                    MessageBox.Show("Entry is neither reservation nor client.");
                                    continue;
                                }

                                // A client entry must have Handle, UserName and ComputerName.
                                // Virtual Client IP is optional and defaults to an empty string.
                                string cHandle = serverInfoObject["ClientJson"][UsedPropertyName]["Handle"].ToObject<string>();
                                string cUser = serverInfoObject["ClientJson"][UsedPropertyName]["UserName"].ToObject<string>();
                                string cComp = serverInfoObject["ClientJson"][UsedPropertyName]["ComputerName"].ToObject<string>();
                                string cVirtIP = "";
                                if(serverInfoObject["ClientJson"][UsedPropertyName]["Virtual Client IP"] != null)
                                    cVirtIP = serverInfoObject["ClientJson"][UsedPropertyName]["Virtual Client IP"].ToObject<string>();
                                bool cVirtual = false;
                                // A handle ending in -Virt followed by digits, such as
                                // "PC1-Virt3", marks a virtual client; "PC1-Virt" with no digits
                                // does not.
                                if(Regex.IsMatch(cHandle, @"-Virt[0-9]+$"))
                                {
                                    cVirtual = true;
                                }

                                licenseData.UsedBy.Add(new User() { UserName = cUser, ComputerName = cComp, IsReservation = false, IsVirtual = cVirtual , IPAddress = cVirtIP});
                            }
                            else
                            {

                                // For a reserved id, the reservation list is scanned for the
                                // property with the same name.
                                foreach (JToken ReservationToken in serverInfoObject["ReservationJson"])

                                {
                                    JProperty ReservationProperty = (JProperty)ReservationToken;

                                    string reservationPropertyName = ReservationProperty.Name;

                                    if (reservationPropertyName == UsedPropertyName)
                                    {

                                        // A reservation with no Used By is shown under its AD
                                        // criteria name, taking the last criterion's Name when
                                        // there are several, or the word Reservation when there is
                                        // none. The scan stops once it is added.
                                        if (serverInfoObject["ReservationJson"][reservationPropertyName]["Used By"] == null)
                                        {
                                            string rName = "Reservation";
                                            if (serverInfoObject["ReservationJson"][reservationPropertyName]["AD Criteria"] != null)
                                            {
                                                JArray ad = serverInfoObject["ReservationJson"][reservationPropertyName]["AD Criteria"].Value<JArray>();
                                                foreach (JToken d in ad)
                                                {
                                                    rName = (string)d["Name"];
                                                }
                                            }                                           
                                            string rCompName = serverInfoObject["ReservationJson"][reservationPropertyName]["ComputerName"].ToObject<string>();
                                            licenseData.ReservedBy.Add(new User() { UserName = rName, ComputerName = rCompName, IsReservation = true, IsVirtual = false, IPAddress = "" });
                                            break;
                                        }
                                        else
                                        {
                                            // A reservation in use is shown with the user and
                                            // computer of the client whose id is in its Used By.
                                            // If that client is missing, a message is shown and
                                            // the scan stops without adding a user.
                                            string rClientName = ReservationProperty.Value.Value<string>("Used By");
                                            if (serverInfoObject["ClientJson"][rClientName] == null)
                                            {
                                                MessageBox.Show("Entry is reserved but not in list of clients.");
                                                break;
                                            }
                                            
                                            string rUserName = serverInfoObject["ClientJson"][rClientName]["UserName"].ToObject<string>();
                                            string rCompName = serverInfoObject["ClientJson"][rClientName]["ComputerName"].ToObject<string>();
                                            licenseData.ReservedBy.Add(new User() { UserName = rUserName, ComputerName = rCompName, IsReservation = true, IsVirtual = false, IPAddress = "" });
                                        }
                                        
                                    }

                                }
                            }

                            // Each Used By value must convert to int, and its count is added
                            // whether the entry was a client or a reservation.
                            NewUsed = NewUsed + UsedProperty.Value.ToObject<int>();
                        }

                        licenseData.Used = NewUsed;

                    }

                    licenseDataList.Add(licenseData);
                }
            }



            #region Dummys
            // Appends one empty dummy user after the reservations of each license that has at
            // least one. The loop reaches its last index once and breaks, so a license with no
            // reservations gets no dummy. Example: 2 reservations become 3 entries, the last one a
            // dummy.
            foreach (LicenseData i in licenseDataList)//Add dummyes to reserved to make the tree nicer
            {
                for (int j = 0; j < i.ReservedBy.Count; j++)
                {
                    if (j == i.ReservedBy.Count - 1)//Add one dummy
                    {
                        i.ReservedBy.Add(new User { UserName = "", ComputerName = "", IsReservation = false, IsDummy = true });
                        break;//i is reference type, so already updated.
                    }
                }
            }
            #endregion

            // Restores expanded and selected flags from the dictionaries onto the freshly built
            // objects. Only stored true values are applied; a stored false leaves the new object's
            // own value as it is.
            foreach (LicenseData i in licenseDataList)//Fix expanded and isselected. There might be new copies of license
            {
                foreach (User u in i.Items)
                {
                    bool userWasSelected;
                    if (UserSelected.TryGetValue(u, out userWasSelected))
                    {
                        if (userWasSelected)
                        {
                            u.IsSelected = true;
                        }
                    }
                }
                bool wasExpanded;
                if(LicenseDataExpanded.TryGetValue(i, out wasExpanded))
                {
                    if(wasExpanded)
                    {
                        i.IsExpanded = true;
                    }
                }
                bool wasSelected;
                if (LicenseDataSelected.TryGetValue(i, out wasSelected))
                {
                    if (wasSelected)
                    {
                        i.IsSelected = true;
                    }
                }
            }


            // Gives the tree the new list after the saved state has been restored.
            ProductView.ItemsSource = licenseDataList;



            DLLWrapper.DestroyInstance(NHandle);
        }

        /// <summary>
        /// True only when the controller entry is valid and the service reports Running; pending
        /// states count as not running.
        /// </summary>
        public bool ServiceIsRunning()
        {
            App.ServiceControllerNTimer ServiceController = App.ServiceControllers["DALRIVOLicenseService"];
            if(!ServiceController.IsValid())
            {
                return false;
            }
            if (ServiceController.controller.Status != ServiceControllerStatus.Running)
            {                
                return false;
            }
            return true;
        }

        /// <summary>
        /// When the service is running, refreshes the license tree from it and returns true.
        /// Otherwise it disables and empties the tree, clears the customer name and returns false.
        /// </summary>
        public bool UpdateLicenseInformationList()
        {
            if(ServiceIsRunning())
            {
                ProductView.IsEnabled = true;                
                GetLicenseServerInfo();

                return true;
            }
            else
            {
                ProductView.IsEnabled = false;
                ProductView.ItemsSource = Enumerable.Empty<LicenseData>();
                BottomLeftCornerInfo.Text = "";
                return false;
            }
        }

        /// <summary>
        /// Records a license entry as expanded; headers that are not LicenseData, such as user
        /// rows, are ignored. OriginalSource is used, so the expanded item itself is recorded even
        /// as the event bubbles up.
        /// </summary>
        public void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem TreeViewItemClicked = e.OriginalSource as TreeViewItem;
            LicenseData licenseDataExpanded = null;
            if(TreeViewItemClicked.Header is LicenseData)
            {
                licenseDataExpanded = (LicenseData)TreeViewItemClicked.Header;
            }           
            if(licenseDataExpanded != null)
            {
                LicenseDataExpanded[licenseDataExpanded] = true; 
            }
        }
        /// <summary>
        /// Counterpart of TreeViewItem_Expanded that stores false for the collapsed license entry.
        /// </summary>
        public void TreeViewItem_Collapsed(object sender, RoutedEventArgs e)
        {
            TreeViewItem TreeViewItemClicked = e.OriginalSource as TreeViewItem;
            LicenseData licenseDataExpanded = null;
            if (TreeViewItemClicked.Header is LicenseData)
            {
                licenseDataExpanded = (LicenseData)TreeViewItemClicked.Header;
            }  
            if (licenseDataExpanded != null)
            {
                LicenseDataExpanded[licenseDataExpanded] = false;
            }
        }

        /// <summary>
        /// Stores true for the selected license entry or user, whichever the header is. After a
        /// license entry is recorded, the early return skips the user check.
        /// </summary>
        public void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            TreeViewItem TreeViewItemClicked = e.OriginalSource as TreeViewItem;
            LicenseData licenseDataSelected = null;
            User userSelected = null;
            if (TreeViewItemClicked.Header is LicenseData)
            {
                licenseDataSelected = (LicenseData)TreeViewItemClicked.Header;
                if (licenseDataSelected != null)
                {
                    LicenseDataSelected[licenseDataSelected] = true;
                    return;
                }
            }
            if (TreeViewItemClicked.Header is User)
            {
                userSelected = (User)TreeViewItemClicked.Header;
                if (userSelected != null)
                {
                    UserSelected[userSelected] = true;
                }
            }
        }
        /// <summary>
        /// Counterpart of TreeViewItem_Selected that stores false, so a later refresh does not
        /// select the item again.
        /// </summary>
        public void TreeViewItem_Unselected(object sender, RoutedEventArgs e)
        {
            TreeViewItem TreeViewItemClicked = e.OriginalSource as TreeViewItem;
            LicenseData licenseDataSelected = null;
            User userSelected = null;
            if (TreeViewItemClicked.Header is LicenseData)
            {
                licenseDataSelected = (LicenseData)TreeViewItemClicked.Header;
                if (licenseDataSelected != null)
                {
                    LicenseDataSelected[licenseDataSelected] = false;
                    return;
                }
            }
            if (TreeViewItemClicked.Header is User)
            {
                userSelected = (User)TreeViewItemClicked.Header;
                if (userSelected != null)
                {
                    UserSelected[userSelected] = false;
                }
            }
        }

    }
}
