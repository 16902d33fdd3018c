using System.ComponentModel;

namespace DanceWizard.Controls
{
    // A sort of a CustomListView by the column with the given name.
    public class CustomListViewSortDescription
    {
        public string ColumnName { get; }

        public ListSortDirection Direction { get; }

        public CustomListViewSortDescription(string columnName, ListSortDirection direction)
        {
            ColumnName = columnName;
            Direction = direction;
        }
    }
}
