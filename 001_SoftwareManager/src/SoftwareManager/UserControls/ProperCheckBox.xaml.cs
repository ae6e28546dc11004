/*
 * Wraps a CheckBox with a clickable text label and re-raises its change as a bubbling CheckChanged
 * routed event, so parent elements can handle it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SoftwareManager.UserControls
{
    public partial class ProperCheckBox : UserControl
    {

        /// <summary>
        /// Label text; defaults to an empty string.
        /// </summary>
        public static readonly DependencyProperty TextContentProperty = DependencyProperty.Register(
           "TextContent", typeof(string), typeof(ProperCheckBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Binds two ways by default, so a binding on IsChecked writes changes back to its source
        /// without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
           "IsChecked", typeof(bool), typeof(ProperCheckBox), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent CheckChangedEvent = EventManager.RegisterRoutedEvent(
            "CheckChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ProperCheckBox));
            
        public string TextContent
        {
            get { return (string) GetValue(TextContentProperty); }
            set { SetValue(TextContentProperty, value); }
        }

        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler CheckChanged
        {
            add { AddHandler(CheckChangedEvent, value); }
            remove { RemoveHandler(CheckChangedEvent, value); }

        }

        public ProperCheckBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicking the label flips the inner CheckBox; its IsChecked is bool?, so an indeterminate
        /// null stays null.
        /// </summary>
        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            ChildCheckBox.IsChecked = !ChildCheckBox.IsChecked;            
        }

        private void ChildCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Raised from this control rather than from the inner CheckBox; handlers attached
            // through CheckChanged receive it as it bubbles up.
            this.RaiseEvent(new RoutedEventArgs(CheckChangedEvent));
        }
    }
}
