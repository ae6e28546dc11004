/*
 * Shows the tab strip and a license-service indicator whose colour follows that service's state.
 * On newer Windows versions each tab gets a derived style. UpdateTabText is handed to the service
 * controller entry so the indicator can be refreshed from outside this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace SoftwareManager.TabControl
{
    /// <summary>
    /// Interaction logic for TheTabControl.xaml
    /// </summary>
    public partial class TheTabControl : UserControl
    {
        public TheTabControl()
        {
            InitializeComponent();

            // Registers the indicator refresh under the name TabStatusUpdate with the controller
            // entry for this service; the lookup expects that key to be present in
            // App.ServiceControllers already.
            App.ServiceControllers["DALRIVOLicenseService"].AddAction("TabStatusUpdate", new Action(UpdateTabText));

            // Major versions above 9 select the tab look stored under tabWin10.
            if (Environment.OSVersion.Version.Major > 9)
            {
                try
                {
                    foreach (TabItem it in tabControl.Items)
                    {
                        // Each tab gets its own Style based on TheTabStyle, so localWinVerStyle
                        // can be set per style without changing the shared base style; any failure
                        // leaves the tabs with their existing style.
                        Style s = new Style(typeof(TabItem), System.Windows.Application.Current.Resources["TheTabStyle"] as Style);
                        s.Resources["localWinVerStyle"] = System.Windows.Application.Current.Resources["tabWin10"];
                        it.Style = s;
                    }
                }
                catch
                {
                }
            }
        }        

        private void UpdateTabText()
        {
            App.ServiceControllerNTimer controller = App.ServiceControllers["DALRIVOLicenseService"];
            // Red when there is no controller, it fails IsValid, or the status is anything other
            // than Running (StartPending or Paused included); green only for a valid, running
            // service.
            if(controller == null || !controller.IsValid() || controller.controller.Status != System.ServiceProcess.ServiceControllerStatus.Running)
            {
                elLicenseServerIndicator.Fill = new SolidColorBrush(System.Windows.Media.Colors.Red);
                elLicenseServerIndicator.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkRed);
            }
            else
            {
                elLicenseServerIndicator.Fill = new SolidColorBrush(System.Windows.Media.Colors.Green);
                elLicenseServerIndicator.Stroke = new SolidColorBrush(System.Windows.Media.Colors.DarkGreen);
            }
        }
    }
}
