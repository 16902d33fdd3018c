using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DanceWizard.Controls
{
    /// <summary>
    /// The History window's criteria pane: venue or venue types, since and before dates, rhythm and
    /// category of the HistorySelectionFilter given as Filter.
    /// </summary>
    public partial class HistorySelectionFilterView : UserControl
    {
        [Description("The filter whose criteria are shown and edited."), Category("HistorySelectionFilterView"), DefaultValue(null)]
        public HistorySelectionFilter Filter
        {
            get { return (HistorySelectionFilter)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof(HistorySelectionFilter), typeof(HistorySelectionFilterView), new UIPropertyMetadata(null));

        // The category selector's items: EmptyCategory (any category), then the categories of the database
        public CompositeCollection CategorySelectorItems { get; } = new CompositeCollection
        {
            App.AppContext.EmptyCategory,
            new CollectionContainer { Collection = App.AppContext.CategoryList }
        };

        public HistorySelectionFilterView()
        {
            InitializeComponent();
        }
    }
}
