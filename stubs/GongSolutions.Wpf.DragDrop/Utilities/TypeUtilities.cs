// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop), which is not served.
using System.Collections;
using System.ComponentModel;

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        // The list behind an items source: the list itself, or the source list of a collection view.
        public static IList TryGetList(IEnumerable enumerable)
        {
            if (enumerable is ICollectionView view)
            {
                return view.SourceCollection as IList;
            }
            return enumerable as IList;
        }
    }
}
