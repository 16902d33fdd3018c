/*
 * Backs a WPF user control with four dependency properties for binding: the checkbox text, a
 * tooltip string for the disabled state, the checked state and the enabled state. Each CLR
 * property only forwards to GetValue/SetValue on its registered field, and the constructor loads
 * the markup.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DanceWizard.Controls
{
    /// <summary>
    /// User control for a checkbox that shows when a disabled checkbox is moused over
    /// </summary>
    public partial class CustomCheckBox : UserControl
    {
        [Description("Content for checkbox."), Category("CustomCheckBox"), DefaultValue(null)]
        public string Content {
            // WPF bindings and XAML write through SetValue directly and skip this setter, so logic
            // added here would not run for them.
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static readonly DependencyProperty ContentProperty =
        DependencyProperty.Register("Content", typeof(string), typeof(CustomCheckBox), new UIPropertyMetadata(null));

        [Description("ToolTip to display when checkbox is disabled."), Category("CustomCheckBox"), DefaultValue(null)]
        public string DisabledToolTip {
            get { return (string)GetValue(DisabledToolTipProperty); }
            set { SetValue(DisabledToolTipProperty, value); }
        }

        /// <summary>
        /// Defaults to null, so there is no disabled tooltip text until one is assigned.
        /// </summary>
        public static readonly DependencyProperty DisabledToolTipProperty =
        DependencyProperty.Register("DisabledToolTip", typeof(string), typeof(CustomCheckBox), new UIPropertyMetadata(null));

        [Description("Is box checked."), Category("CustomCheckBox"), DefaultValue(false)]
        public bool IsChecked {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register("IsChecked", typeof(bool), typeof(CustomCheckBox), new UIPropertyMetadata(false));

        [Description("Is box checked."), Category("CustomCheckBox"), DefaultValue(false)]
        public bool IsEnabled {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so a new instance reports false until set; through a CustomCheckBox
        /// reference this hides the inherited UIElement.IsEnabled.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.Register("IsEnabled", typeof(bool), typeof(CustomCheckBox), new UIPropertyMetadata(false));

        public CustomCheckBox()
        {
            // Loads the control's markup; it must run before any named child element is used.
            InitializeComponent();
        }
    }
}
