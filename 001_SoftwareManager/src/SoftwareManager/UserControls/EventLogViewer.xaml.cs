/*
 * Shows the entries of the Windows event log named by LogName in a list view, filtered by entry
 * type and free text, and can clear or export that log. PopulateEventLog opens the log, binds the
 * shared entries collection and attaches the filter. A five-second timer then mirrors the log into
 * that collection whenever EntryWritten has set a flag, or on every tick if change events could
 * not be enabled. If the log does not exist at start, each tick retries opening it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace SoftwareManager.UserControls
{
    /// <summary>
    /// Interaction logic for EventLogViewer.xaml
    /// </summary>
    public partial class EventLogViewer : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Name of the event log to show; it must be set before initialization, since OnInitialized
        /// opens the log straight away.
        /// </summary>
        public string LogName
        {
            get { return (string)GetValue(_LogName); }
            set { SetValue(_LogName, value); }
        }
        public static readonly DependencyProperty _LogName = DependencyProperty.Register("LogName", typeof(string), typeof(EventLogViewer));

        public bool ClearButton
        {
            get { return (bool)GetValue(_ClearButton); }
            set { SetValue(_ClearButton, value); }
        }
        public static readonly DependencyProperty _ClearButton = DependencyProperty.Register("ClearButton", typeof(bool), typeof(EventLogViewer));




        /// <summary>
        /// Bound as ItemsSource and holds the shown entries in log order; it is changed only on the
        /// UI thread, from initialization, timer ticks and the clear button.
        /// </summary>
        ObservableCollection<EventLogEntry> entries = new ObservableCollection<EventLogEntry>();

        EventLog myEventLog;

        private bool GotNewStuff;
        /// <summary>
        /// True when EnableRaisingEvents failed, which makes every tick reload the entries instead
        /// of waiting for EntryWritten.
        /// </summary>
        private bool CannotGetPushes = false;

        protected override void OnInitialized(EventArgs e)
        {
            InitializeComponent();            
            base.OnInitialized(e);

            PopulateEventLog();

            // A DispatcherTimer ticks on the UI thread, so EventLogUpdated can touch the bound
            // collection and the list view directly.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(5);
            timer.Tick += EventLogUpdated;
            timer.Start();

            bnClearLog.Visibility = ClearButton ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Mirrors the log into entries: adds each log entry not yet present, then drops items from
        /// the front until the collection is no longer than the log.
        /// </summary>
        private void UpdateFromEventLog()
        {
            EventLogEntryCollection evtLogEntryCollection = myEventLog.Entries;

            // An empty log, as right after ClearLog, empties the list at once.
            if(evtLogEntryCollection.Count == 0)
            {
                entries.Clear();
                return;
            }

            try
            {
                foreach (EventLogEntry entry in evtLogEntryCollection)
                {                    
                    
                    // Linear search for each log entry; entries already shown are skipped, so a
                    // pass adds only new ones.
                    if(entries.Where(p => p.Equals(entry)).FirstOrDefault() == null)
                    {
                        entries.Add(entry);                        
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
            catch (Exception)
            {
            }

            // Keeps the count equal to the log's: with 3 entries in the log and 5 in the list, the
            // two oldest items at index 0 are removed.
            while (entries.Count > evtLogEntryCollection.Count)
            {
                entries.RemoveAt(0);
            }
        }


        private void EventLogUpdated(object sender, EventArgs e)
        {
            // A log missing at start is retried here on every tick until it exists.
            if(myEventLog == null)
            {
                PopulateEventLog();
                return;
            }

            // Reloads only after a pushed EntryWritten or, without pushes, on every tick; then
            // re-fits the columns and scrolls to the newest entry.
            if (GotNewStuff == true || CannotGetPushes == true)
            {
                GotNewStuff = false;
                UpdateFromEventLog();
                lvEventLogList_Loaded(lvEventLogList, null);
            }
        }

        /// <summary>
        /// May be raised off the UI thread, so it only sets the flag and leaves the work to the
        /// next tick.
        /// </summary>
        private void myEventLog_EntryWritten(object sender, EntryWrittenEventArgs e)
        {
            GotNewStuff = true;
        }
        

        private void lvEventLogList_Loaded(object sender, RoutedEventArgs e)
        {
            lvEventLogList_SizeChanged(sender, null);
            lvEventLogList.Items.MoveCurrentToLast();
            lvEventLogList.ScrollIntoView(lvEventLogList.Items.CurrentItem);
        }

        /// <summary>
        /// Spreads the width left over by auto-sized columns (Width NaN) across the fixed-width
        /// columns in proportion to their current widths; e is ignored, so callers may pass null.
        /// </summary>
        private void lvEventLogList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView listView = sender as ListView;
            GridView gridView = listView.View as GridView;
            // Example: a 600 wide list with a 17 wide scroll bar and no right margin gives 583; an
            // auto column 100 wide leaves 483.
            double availableWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth - listView.Margin.Right;
            double allocatedSpace = 0;

            foreach (GridViewColumn col in gridView.Columns)
            {
                if (!double.IsNaN(col.Width))
                {
                    allocatedSpace += col.ActualWidth;
                }
                else
                {
                    availableWidth -= col.ActualWidth;
                }
            }

            foreach (GridViewColumn col in gridView.Columns)
            {
                if (!double.IsNaN(col.Width))
                {
                    // Continuing the example, fixed columns of 200 and 100 get ratios 2/3 and 1/3,
                    // so 483*2/3-15 = 307 and 483/3-15 = 146; results below 0 become 0.
                    double ratio = col.ActualWidth / allocatedSpace;
                    col.Width = Math.Max(ratio * availableWidth - 15, 0);
                }
            }
        }

        private void tbxFilter_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // ItemsSource and the filter are set only once the log has been found, so the view is
            // refreshed only when the log exists; the other filter handlers use the same check.
            if (EventLog.Exists(LogName))
            {
                System.Windows.Data.CollectionViewSource.GetDefaultView(lvEventLogList.ItemsSource).Refresh();
            }
        }
        

        /// <summary>
        /// An entry shows only if its type's toggle is active and, when filter text is present,
        /// that text occurs in its Source or Message, ignoring case.
        /// </summary>
        private bool FilterFunction(object item)
        {
            EventLogEntry log = item as EventLogEntry;

            if (log.EntryType == EventLogEntryType.Error && !bnFilterError.IsActive)
            {
                return false;
            }

            if (log.EntryType == EventLogEntryType.Warning && !bnFilterWarning.IsActive)
            {
                return false;
            }

            // Every type other than Error and Warning, such as Information or the audit types,
            // falls under the Info toggle.
            if (log.EntryType != EventLogEntryType.Error && log.EntryType != EventLogEntryType.Warning && !bnFilterInfo.IsActive)
            {
                return false;
            }


            if (string.IsNullOrEmpty(tbxFilter.Text))
            {
                return true;
            }

            if (log.Source.IndexOf(tbxFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            if (log.Message.IndexOf(tbxFilter.Text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        
        private void PopulateEventLog()
        {           
            if (!EventLog.Exists(LogName))
            {
                return;
            }
            myEventLog = new EventLog(LogName);
            

            lvEventLogList.ItemsSource = entries;
            UpdateFromEventLog();            

            System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(lvEventLogList.ItemsSource);
            view.Filter = new Predicate<object>(FilterFunction);
            
            // If enabling change events fails, the viewer falls back to reloading on every tick.
            try
            {
                myEventLog.EnableRaisingEvents = true;
            }
            catch
            {
                CannotGetPushes = true;
            }

            myEventLog.EntryWritten += new EntryWrittenEventHandler(myEventLog_EntryWritten);
        }

        /// <summary>
        /// Asks for confirmation, clears the Windows event log itself rather than just the view,
        /// then reloads, which empties the list through the empty-log path.
        /// </summary>
        public void ClearLog()
        {
            var cleanResult = MessageBox.Show(Properties.Resources.EventViewerClearLogConfirm, Properties.Resources.EventViewerClearLogConfirmTitle, MessageBoxButton.YesNo) == MessageBoxResult.Yes;

            if (cleanResult && myEventLog != null)
            {
                myEventLog.Clear();
                UpdateFromEventLog();
            }
        }

        private void bnFilterButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (sender as UserControls.ToggleButton).IsActive = !(sender as UserControls.ToggleButton).IsActive;

            if (EventLog.Exists(LogName))
            {
                System.Windows.Data.CollectionViewSource.GetDefaultView(lvEventLogList.ItemsSource).Refresh();
            }

        }

        private void bnClearLog_Click(object sender, RoutedEventArgs e)
        {
            ClearLog();
        }
        
        private void bnClearFilter_Click(object sender, RoutedEventArgs e)
        {
            tbxFilter.Text = "";

            bnFilterError.IsActive = true;
            bnFilterWarning.IsActive = true;
            bnFilterInfo.IsActive = true;

            if (EventLog.Exists(LogName))
            {
                System.Windows.Data.CollectionViewSource.GetDefaultView(lvEventLogList.ItemsSource).Refresh();
            }
        }

        public struct HumanFriendlyLogEntry
        {
            public string entryType;
            public string timeStamp;
            public string source;
            public string message;
        }

        /// <summary>
        /// Exports the whole entries collection, not the filtered view, as an indented JSON array
        /// of HumanFriendlyLogEntry values.
        /// </summary>
        private void bnExportLog_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog()
            {
                DefaultExt = ".log",
                Filter = Properties.Resources.EventLogExportFileFilter,                
            };

            if (dialog.ShowDialog() == true)
            {
                List<HumanFriendlyLogEntry> listToFile = new List<HumanFriendlyLogEntry>();

                foreach (EventLogEntry entry in entries)
                {
                    HumanFriendlyLogEntry logEntry = new HumanFriendlyLogEntry();

                    logEntry.entryType = string.Format("{0}", entry.EntryType);
                    AlviZo.Converters.DateTimeFormatter Converter = new AlviZo.Converters.DateTimeFormatter();
                    logEntry.timeStamp = (string)Converter.Convert(entry.TimeWritten, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture);
                    logEntry.source = entry.Source;
                    logEntry.message = entry.Message;

                    listToFile.Add(logEntry);
                }

                // The serializer widens the JSON itself, so the messages are written as they are.
                string jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(listToFile, Newtonsoft.Json.Formatting.Indented);
                // Overwrites any existing file at the chosen path.
                System.IO.File.WriteAllText(dialog.FileName, jsonString);
            }
        }
    }
}
