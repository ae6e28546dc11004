/*
 * Lays out one settings row from two arbitrary pieces of content, a label and an input, which XAML
 * sets through LabelContent and InputContent.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoftwareManager.UserControls
{
    /// <summary>
    /// Interaction logic for SettingsField.xaml
    /// </summary>
    public partial class SettingsField : UserControl
    {
        /// <summary>
        /// XAML and bindings use the registered names LabelContent and InputContent, not the field
        /// names.
        /// </summary>
        public static readonly DependencyProperty _LabelContent = DependencyProperty.Register("LabelContent", typeof(object), typeof(SettingsField));
        public static readonly DependencyProperty _InputContent = DependencyProperty.Register("InputContent", typeof(object), typeof(SettingsField));

        public object LabelContent { get { return GetValue(_LabelContent); } set { SetValue(_LabelContent, value); } }
        public object InputContent { get { return GetValue(_InputContent); } set { SetValue(_InputContent, value); } }

        public SettingsField()
        {
            InitializeComponent();
        }
    }
}
