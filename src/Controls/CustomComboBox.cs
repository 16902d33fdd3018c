/*
 * Makes a WPF ComboBox that can be locked without touching IsEnabled: while IsUnchangeable is
 * true, the base editable, focusable and hit-test flags are forced off, the vertical scroll bar
 * width resource inside the control is zeroed, and Padding is widened by that width. Releasing the
 * lock copies the values held by the shadowing properties back to the base flags. The lock is
 * applied by the IsUnchangeable setter, by the property-change callback through Notify once the
 * control is initialized, and by OnInitialized. MaxLength is copied into the template's editable
 * text box at initialization and on every focus, because that box exists only after the template
 * is applied.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace DanceWizard.Controls
{
    public class CustomComboBox : ComboBox, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the handler to a local first, so a listener removed between the null check and
        /// the call cannot leave a null delegate to invoke.
        /// </summary>
        protected void Notify(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        static public readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(CustomComboBox), new UIPropertyMetadata(0));

        [Description("Max length of text."), Category("CustomComboBox"), DefaultValue(0)]
        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            // The CLR setter runs only for code assignments, not for bindings or styles, and
            // reaches the text box only if the template is already applied; OnInitialized and
            // OnGotFocus repeat the copy for the other cases.
            set { SetValue(MaxLengthProperty, value); SetMaxLength(); }
        }

        static public readonly DependencyProperty FocusableProperty =
            DependencyProperty.Register("Focusable", typeof(bool), typeof(CustomComboBox), new UIPropertyMetadata(true));

        [Description("Is combobox focusable."), Category("CustomComboBox"), DefaultValue(true)]
        public bool Focusable
        {
            get { return (bool)GetValue(FocusableProperty); }
            set
            {
                SetValue(FocusableProperty, value);
                // While locked, only the requested value is stored; SetIsUnchangeable copies it
                // into base.Focusable when the lock is released.
                if (!this.IsUnchangeable) { base.Focusable = value; }
            }
        }

        static public readonly DependencyProperty PreferredMatchProperty =
            DependencyProperty.Register("PreferredMatch", typeof(string), typeof(CustomComboBox), new UIPropertyMetadata());

        [Description("Preferred initial match."), Category("CustomComboBox"), DefaultValue(null)]
        public string PreferredMatch
        {
            get { return (string)GetValue(PreferredMatchProperty); }
            set { SetValue(PreferredMatchProperty, value); }
        }

        /// <summary>
        /// Shadows ComboBox.IsEditable: this registered property holds the wanted value, while the
        /// inherited one is what the control uses and is forced false while IsUnchangeable is true.
        /// </summary>
        static public readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(CustomComboBox), new UIPropertyMetadata(false));

        [Description("Is combobox editable."), Category("CustomComboBox"), DefaultValue(false)]
        public new bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set
            {
                SetValue(IsEditableProperty, value);
                if (!this.IsUnchangeable) { base.IsEditable = value; }
            }
        }

        static public readonly DependencyProperty IsHitTestVisibleProperty =
            DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(CustomComboBox), new UIPropertyMetadata(true));

        [Description("Is combobox focusable."), Category("CustomComboBox"), DefaultValue(true)]
        public new bool IsHitTestVisible
        {
            get { return (bool)GetValue(IsHitTestVisibleProperty); }
            set
            {
                SetValue(IsHitTestVisibleProperty, value);
                if (!this.IsUnchangeable) { base.IsHitTestVisible = value; }
            }
        }

        static public readonly DependencyProperty IsUnchangeableProperty =
            DependencyProperty.Register("IsUnchangeable", typeof(bool), typeof(CustomComboBox), new UIPropertyMetadata(false, IsUnchangeableChanged));

        [Description("Is value unchangeable (disabled)."), Category("CustomComboBox"), DefaultValue(false)]
        public bool IsUnchangeable
        {
            get { return (bool)GetValue(IsUnchangeableProperty); }
            set
            {
                SetValue(IsUnchangeableProperty, value);
                SetIsUnchangeable();
            }
        }

        /// <summary>
        /// Runs for every change of the value, including those from bindings, styles or markup that
        /// bypass the CLR setter, and routes them through Notify so CustomComboBox_PropertyChanged
        /// can reapply the lock.
        /// </summary>
        private static void IsUnchangeableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomComboBox CustomComboBox = d as CustomComboBox;
            if (CustomComboBox != null)
            {
                CustomComboBox.Notify("IsUnchangeable");
            }
        }

        /// <summary>
        /// System scroll bar width read at construction, before this control sets its own resource
        /// under that key; it is both the amount added to Padding and the value written back when
        /// unlocked.
        /// </summary>
        double OriginalVerticalScrollBarWidth;
        /// <summary>
        /// Padding before any lock adjustment; every case in SetIsUnchangeable is computed from it,
        /// so repeated calls do not accumulate.
        /// </summary>
        Thickness OriginalPadding;
        public CustomComboBox()
        {
            this.Style = this.TryFindResource("CustomComboBoxStyle") as Style;

            this.OriginalVerticalScrollBarWidth = (double)this.TryFindResource(SystemParameters.VerticalScrollBarWidthKey);
            this.OriginalPadding = this.Padding;

            this.PropertyChanged += new PropertyChangedEventHandler(CustomComboBox_PropertyChanged);

            SetIsUnchangeable();
        }

        void CustomComboBox_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsUnchangeable":
                    {
                        if (this.IsInitialized)     // else OnInitialized applies it, after the markup's Padding
                            SetIsUnchangeable();
                        break;
                    }
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            // Read again here because markup Padding is assigned after the constructor ran;
            // relying only on the constructor's copy would base the adjustments on the default
            // padding.
            this.OriginalPadding = this.Padding;
            SetIsUnchangeable();
            SetMaxLength();

            base.OnInitialized(e);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // The template's text box may not have existed when MaxLength was set, so focus is
            // another point where the limit is copied into it.
            SetMaxLength();

            base.OnGotFocus(e);
        }

        void SetMaxLength()
        {
            if (this.Template != null)
            {
                // FindName returns null when the applied template has no element of that name, and
                // then nothing is changed.
                TextBox textbox = this.Template.FindName("PART_EditableTextBox", this) as TextBox;
                if (textbox != null)
                {
                    textbox.MaxLength = this.MaxLength;
                }
            }
        }

        void SetIsUnchangeable()
        {
            // Locked without changing IsEnabled: only the base editing, focus and hit-test
            // properties are switched off.
            if (this.IsUnchangeable)
            {
                base.IsEditable = false;
                base.Focusable = false;
                base.IsHitTestVisible = false;

                // A local resource under this key overrides the system value for elements inside
                // this control, so template parts sized from it get zero width.
                this.Resources[SystemParameters.VerticalScrollBarWidthKey] = 0.0;

                // Padding grows by the removed width on the aligned side; for example, with Left
                // alignment, Padding.Left 2 and a width of 17, the left padding becomes 19.
                // Stretch leaves Padding unchanged.
                switch (this.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Left:
                        {
                            this.Padding = new Thickness(OriginalPadding.Left + this.OriginalVerticalScrollBarWidth, OriginalPadding.Top, OriginalPadding.Right, OriginalPadding.Bottom);
                            break;
                        }
                    case HorizontalAlignment.Center:
                        {
                            this.Padding = new Thickness(OriginalPadding.Left, OriginalPadding.Top, OriginalPadding.Right, OriginalPadding.Bottom);
                            break;
                        }
                    case HorizontalAlignment.Right:
                        {
                            this.Padding = new Thickness(OriginalPadding.Left, OriginalPadding.Top, OriginalPadding.Right + this.OriginalVerticalScrollBarWidth, OriginalPadding.Bottom);
                            break;
                        }
                }
            }
            else
            {
                // Unlocked: the base properties receive the values last requested through the
                // shadowing properties.
                base.IsEditable = this.IsEditable;
                base.Focusable = this.Focusable;
                base.IsHitTestVisible = this.IsHitTestVisible;

                // Writes the captured width back as a local resource instead of removing the key,
                // so the entry stays present with the original value.
                this.Resources[SystemParameters.VerticalScrollBarWidthKey] = this.OriginalVerticalScrollBarWidth;

                switch (this.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Left:
                        {
                            this.Padding = new Thickness(OriginalPadding.Left, OriginalPadding.Top, OriginalPadding.Right, OriginalPadding.Bottom);
                            break;
                        }
                    case HorizontalAlignment.Center:
                        {
                            this.Padding = new Thickness(OriginalPadding.Left, OriginalPadding.Top, OriginalPadding.Right - this.OriginalVerticalScrollBarWidth, OriginalPadding.Bottom);
                            break;
                        }
                    case HorizontalAlignment.Right:
                        {
                            this.Padding = new Thickness(OriginalPadding.Left, OriginalPadding.Top, OriginalPadding.Right, OriginalPadding.Bottom);
                            break;
                        }
                }
            }
        }
    }
}
