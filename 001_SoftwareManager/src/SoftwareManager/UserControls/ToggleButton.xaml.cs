/*
 * A clickable area with extra content that shows its on/off state by dimming its border; the owner
 * flips IsActive, as the event log filter buttons do.
 */
using System.Windows;
using System.Windows.Controls;

namespace SoftwareManager.UserControls
{
    public partial class ToggleButton : UserControl
    {
        private bool _IsActive;        
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register(
           "AdditionalContent", typeof(object), typeof(ToggleButton), new PropertyMetadata(null));


        /// <summary>
        /// A plain property rather than a dependency property, so it cannot be a binding target;
        /// its setter uses border, so InitializeComponent must have run. Active gives opacity 1,
        /// inactive 0.4.
        /// </summary>
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                _IsActive = value;

                if(value)
                {
                    border.Opacity = 1;
                }
                else
                {
                    border.Opacity = 0.4;
                }
            }
        }

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value);  }
        }

        public ToggleButton()
        {
            InitializeComponent();
        }
    }
}
