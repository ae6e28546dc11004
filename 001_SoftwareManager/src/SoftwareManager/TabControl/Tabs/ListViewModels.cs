/*
 * Provides the bindable items for a license tree view and a width converter for its layout.
 * TreeViewNode raises PropertyChanged when its selection flag changes, and LicenseData and User
 * both inherit from it. Each LicenseData node exposes its users as a flat child list: first the
 * users holding a license, then those holding a reservation. Both data classes define equality on
 * a few identifying fields, so a rebuilt node can be matched with one already shown.
 * WidthConverter turns a bound width into that width plus a fixed offset, never below zero.
 */
using SoftwareManager.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SoftwareManager.TabControl.Tabs {
    public class TreeViewNode : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached, so with no listener the call
        /// does nothing.
        /// </summary>
        public void NotifyPropertyChanged(string propName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        bool isSelected { get; set; }
        public bool IsSelected {
            get { return isSelected; }
            set {
                // Notifies only on a real change, so assigning the current value again raises no
                // event.
                if (value != isSelected) {
                    isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }
    }


    public class WidthConverter : IValueConverter {
        /// <summary>
        /// Adds the converter parameter to the bound double and clamps at zero, e.g. value 120 with
        /// parameter -30 gives 90, and value 20 with -30 gives 0 rather than -10.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            double offset = System.Convert.ToDouble(parameter);
            double newValue = ((double)value) + offset;
            return Math.Max(0, newValue);
        }
        /// <summary>
        /// One-way only, so a binding that tries to write back gets NotSupportedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException("Cannot convert back");
        }
    }

    public class LicenseData : TreeViewNode {
        public string Name { get; set; }
        public int Count { get; set; }
        public int Used { get; set; }
        public List<User> UsedBy { get; set; }
        public List<User> ReservedBy { get; set; }

        /// <summary>
        /// Licenses still free, e.g. Count 10 and Used 3 give 7; nothing stops it going negative if
        /// Used exceeds Count.
        /// </summary>
        public int Available => Count - Used;

        bool isExpanded { get; set; }
        public bool IsExpanded {
            get { return isExpanded; }
            set {
                if (value != isExpanded) {
                    isExpanded = value;
                    NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// A new collection is built on each read, with UsedBy entries first and then ReservedBy
        /// entries, so changes to those lists show only when the property is read again.
        /// </summary>
        public ObservableCollection<object> Items {
            get {
                var objs = new ObservableCollection<object>();
                foreach (var obj in UsedBy) {
                    objs.Add(obj);
                }
                foreach (var obj in ReservedBy) {
                    objs.Add(obj);
                }
                return objs;
            }
        }

        /// <summary>
        /// Two nodes are equal when Name and Count match; Used and the user lists are ignored, so
        /// the same license with changed usage still compares equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || this.GetType() != obj.GetType()) {
                return false;
            }

            LicenseData p = (LicenseData)obj;
            return this.Name == p.Name && this.Count == p.Count;
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, keeping equal nodes in the same hash bucket:
        /// (13 * 7 + hash(Name)) * 7 + Count.
        /// </summary>
        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + Name.GetHashCode();
            hash = (hash * 7) + Count.GetHashCode();
            return hash;
        }

        public override string ToString() {
            // Shows free and total counts, e.g. Name "X" with Count 10 and Used 3 gives "X - 7/10
            // Licenses".
            return $"{Name} - {Count - Used}/{Count} Licenses";
        }
    }

    public class User : TreeViewNode {
        public string UserName { get; set; }
        public string ComputerName { get; set; }
        public string IPAddress { get; set; }
        public bool IsReservation { get; set; }
        public bool IsVirtual { get; set; }
        public bool IsDummy { get; set; }

        public User() {
            IsDummy = false;
        }

        /// <summary>
        /// Cases are checked in order: dummy, then virtual, then reservation, then plain. A virtual
        /// client shows its IP address when it has one and otherwise its user name. A reservation
        /// adds " on" and the computer only when a computer name is present.
        /// </summary>
        public override string ToString() {
            if (IsDummy) {
                // A dummy entry renders as blank spaces, so it takes up a row in the list but
                // shows no text.
                return "   ";
            } else if (IsVirtual && IPAddress.Length > 0) {
                return IPAddress + " (Virtual Client)";
            } else if (IsVirtual && IPAddress.Length == 0) {
                return UserName + " (Virtual Client)";
            } else if (IsReservation && ComputerName.Length > 0) {
                return UserName + " on " + ComputerName + " (Using Reservation)";
            } else if (IsReservation && ComputerName.Length == 0) {
                return UserName + " (Using Reservation)";
            }
            return UserName + " on " + ComputerName;
        }

        /// <summary>
        /// Users match on UserName and ComputerName alone; IP address and the flags are not
        /// compared.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj == null || this.GetType() != obj.GetType()) {
                return false;
            }

            User p = (User)obj;
            return this.UserName == p.UserName && this.ComputerName == p.ComputerName;
        }

        public override int GetHashCode() {
            int hash = 13;
            hash = (hash * 7) + UserName.GetHashCode();
            hash = (hash * 7) + ComputerName.GetHashCode();
            return hash;
        }
    }
}
