/*
 * Groups settings under a title and an icon, with the section body passed as SectionContent; all
 * three accept any object, such as text, an image or a panel of SettingsField rows.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoftwareManager.UserControls
{
    public partial class SettingsSection : UserControl
    {
        /// <summary>
        /// XAML sets and binds the registered names, not the underscored field names.
        /// </summary>
        public static readonly DependencyProperty _SectionTitle = DependencyProperty.Register("SectionTitle", typeof(object), typeof(SettingsSection));
        public static readonly DependencyProperty _SectionIcon = DependencyProperty.Register("SectionIcon", typeof(object), typeof(SettingsSection));
        public static readonly DependencyProperty _SectionContent = DependencyProperty.Register("SectionContent", typeof(object), typeof(SettingsSection));

        public object SectionContent { get { return GetValue(_SectionContent); } set { SetValue(_SectionContent, value); } }
        public object SectionIcon { get { return GetValue(_SectionIcon); } set { SetValue(_SectionIcon, value); } }
        public object SectionTitle { get { return GetValue(_SectionTitle); } set { SetValue(_SectionTitle, value); } }

        public SettingsSection()
        {
            InitializeComponent();
        }
    }
}
