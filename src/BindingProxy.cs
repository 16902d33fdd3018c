using System.Windows;

namespace DanceWizard
{
    // Found here:  https://stackoverflow.com/questions/8707207/datagrid-in-wpf-with-collection-of-object-is-empty-after-binding
    public class BindingProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        // Using a DependencyProperty as the backing store for Data.  This enables binding in XAML.
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new PropertyMetadata(null));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }
    }
}
