/*
 * Holds application-wide state: the current language and a static table of service helpers, each
 * pairing a Windows service lookup with a one-second timer that runs every registered callback on
 * each tick. The table's single entry is built by a static initializer, so its timer starts once
 * App's static fields are first initialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Threading;

namespace SoftwareManager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public class ServiceControllerNTimer
        {
            /// <summary>
            /// Null when no installed service has this name; IsValid repeats the lookup and
            /// replaces it.
            /// </summary>
            public ServiceController controller;
            public DispatcherTimer timer;
            Dictionary<string, Action> elapsedActions;
            string name;

            public ServiceControllerNTimer(String ServiceName)
            {
                name = ServiceName;
                // The match is exact and case-sensitive, and FirstOrDefault gives null when
                // nothing matches.
                controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
                elapsedActions = new Dictionary<string, Action>();
                // DispatcherTimer raises Tick on the thread that created it, so callbacks run
                // there.
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(1000); // 1 seconds
                timer.Tick += timer_Elapsed;
                timer.Start();
            }

            protected void timer_Elapsed(object sender, EventArgs e)
            {
                // Callbacks must not add or remove actions while they run, because changing the
                // dictionary during this loop throws InvalidOperationException.
                foreach (KeyValuePair<string, Action> entry in elapsedActions)
                {
                    entry.Value.DynamicInvoke();
                }
            }

            public bool IsValid()
            {
                controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == name);
                return controller != null;
            }

            public void AddAction(String actionName, Action action)
            {
                // Assigning through the indexer replaces an action already registered under the
                // same name instead of throwing.
                elapsedActions[actionName] = action;
            }

            public void RemoveAction(String actionName)
            {
                if (elapsedActions.ContainsKey(actionName)) elapsedActions.Remove(actionName);
            }
        }

        public static String currentLanguage;
        public static Dictionary<string, ServiceControllerNTimer> ServiceControllers = new Dictionary<string, ServiceControllerNTimer>
        {
            {"DALRIVOLicenseService", new ServiceControllerNTimer("DALRIVOLicenseService") }
        };

        private void bnShowHelp_Click(object sender, RoutedEventArgs e)
        {
            // Resolved against the application folder, whatever the working directory is.
            string helpFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Help\\softwaremanager_us.chm");
            if (System.IO.File.Exists(helpFile))
            {
                System.Diagnostics.ProcessStartInfo ps = new System.Diagnostics.ProcessStartInfo();
                ps.CreateNoWindow = false;
                // Shell execution opens the .chm with the program the system associates with it; a
                // missing file is skipped above.
                ps.UseShellExecute = true;
                ps.FileName = helpFile;
                System.Diagnostics.Process.Start(ps);
            }
        }
    }
}
