using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using DanceWizard.Controls;

namespace DanceWizard
{
    // DanceSelectionFilter class, the criteria that select the dances shown in a dance list: a search text
    // (matched against name, choreographer, artist and song title), a rhythm, a phase and a category.
    // Lists filter their view with FilterObject and refresh it on PropertyChanged (CustomListView.SelectionFilter).

    public class DanceSelectionFilter : DependencyObject, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        // Raised whenever a criterion changes: the owner of the filtered view refreshes it
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        public AppContext AppContext
        {
            get { return App.AppContext; }
        }

        // SelectedPhase value that matches dances of any phase
        public static int AnyPhase
        {
            get { return -1; }
        }

        #region Constructors
        public DanceSelectionFilter()
        {
        }
        #endregion

        #region Virtual methods

        // Back to selecting every dance
        public virtual void Reset()
        {
            // Each assignment that changes a value raises its own PropertyChanged, so the owner
            // may refresh up to four times.
            SearchText = "";
            SelectedRhythm = AppContext.AllRhythms;
            SelectedPhase = AnyPhase;
            SelectedCategory = AppContext.EmptyCategory;
        }

        // True when some criterion leaves dances out
        public virtual bool IsSet()
        {
            if (!String.IsNullOrWhiteSpace(SearchText))
                return true;

            if (SelectedRhythm != null && SelectedRhythm != AppContext.AllRhythms)
                return true;

            if (SelectedPhase != AnyPhase)
                return true;

            if (SelectedCategory != null && SelectedCategory != AppContext.EmptyCategory)
                return true;

            return false;
        }

        public virtual FilterResult FilterObject(object item)
        {
            // Items that are not a Dance are never shown.
            Dance dance = item as Dance;
            if (dance == null)
                return FilterResult.NoMatch;

            // All criteria combine with AND, and the first one that fails returns NoMatch. Within
            // the search text, a match in any one of the four fields is enough. IsSet must treat
            // each criterion as unset under the same conditions used here, or lists will report a
            // filter that selects nothing extra.
            if (!String.IsNullOrWhiteSpace(SearchText))
            {
                // Whitespace-only text was already skipped above. Trimming lets " waltz " still
                // find "Waltz".
                string searchText = SearchText.Trim();
                if (!TextContains(dance.Name, searchText) &&
                    !TextContains(dance.Choreographer, searchText) &&
                    !TextContains(dance.Artist, searchText) &&
                    !TextContains(dance.SongTitle, searchText))
                    return FilterResult.NoMatch;
            }

            // The property is read once so the check and the call below use the same value.
            Rhythm rhythm = SelectedRhythm;
            if (rhythm != null && rhythm != AppContext.AllRhythms)
            {
                if (!dance.ContainsRhythm(rhythm))
                    return FilterResult.NoMatch;
            }

            if (SelectedPhase != AnyPhase)
            {
                // This is an exact comparison with no ranges: phase 3 does not match 2 or 4.
                if (dance.PhaseNumeric != SelectedPhase)
                    return FilterResult.NoMatch;
            }

            Category category = SelectedCategory;
            if (category != null && category != AppContext.EmptyCategory)
            {
                if (!dance.ContainsCategory(category))
                    return FilterResult.NoMatch;
            }

            return FilterResult.Match;
        }
        #endregion

        #region Selection methods

        // Select the rhythm of RhythmSelectorItems with this id; AllRhythms when there is none
        public void SelectRhythm(int rhythmId)
        {
            Rhythm selected = AppContext.AllRhythms;
            // While no selector items are set, every id falls back to AllRhythms.
            if (RhythmSelectorItems != null)
            {
                foreach (Rhythm rhythm in RhythmSelectorItems)
                {
                    if (rhythm.Id == rhythmId)
                    {
                        selected = rhythm;
                        break;
                    }
                }
            }
            SelectedRhythm = selected;
        }

        // Select the category with this id; EmptyCategory (any category) when there is none
        public void SelectCategory(int categoryId)
        {
            Category selected = AppContext.EmptyCategory;
            // AppContext.CategoryList must not be null, because foreach over null throws. An id
            // that is not found leaves EmptyCategory selected.
            foreach (Category category in AppContext.CategoryList)
            {
                if (category.Id == categoryId)
                {
                    selected = category;
                    break;
                }
            }
            SelectedCategory = selected;
        }

        private static bool TextContains(string text, string searchText)
        {
            // A null field never matches. Case is ignored under the current culture, so "rumba" is
            // found in "RUMBA II".
            return text != null && text.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }
        #endregion

        #region Properties

        // The rhythms offered by the rhythm selector (AppContext.RhythmFilterList: AllRhythms and the rhythms)
        ObservableCollection<Rhythm> __RhythmSelectorItems = null;
        public ObservableCollection<Rhythm> RhythmSelectorItems
        {
            get { return __RhythmSelectorItems; }
            set
            {
                __RhythmSelectorItems = value;
                Notify("RhythmSelectorItems");
            }
        }

        /// <summary>
        /// The defaults (empty text, null rhythm, AnyPhase, null category) all count as unset, so a
        /// new filter matches every dance and IsSet is false.
        /// </summary>
        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(DanceSelectionFilter), new PropertyMetadata("", OnSelectionPropertyChanged));
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        // AllRhythms (or null) selects dances of any rhythm
        public static readonly DependencyProperty SelectedRhythmProperty = DependencyProperty.Register("SelectedRhythm", typeof(Rhythm), typeof(DanceSelectionFilter), new PropertyMetadata(null, OnSelectionPropertyChanged));
        public Rhythm SelectedRhythm
        {
            get { return (Rhythm)GetValue(SelectedRhythmProperty); }
            set { SetValue(SelectedRhythmProperty, value); }
        }

        // A Dance.PhaseNumeric value; AnyPhase selects dances of any phase
        public static readonly DependencyProperty SelectedPhaseProperty = DependencyProperty.Register("SelectedPhase", typeof(int), typeof(DanceSelectionFilter), new PropertyMetadata(AnyPhase, OnSelectionPropertyChanged));
        public int SelectedPhase
        {
            get { return (int)GetValue(SelectedPhaseProperty); }
            set { SetValue(SelectedPhaseProperty, value); }
        }

        // EmptyCategory (or null) selects dances of any category
        public static readonly DependencyProperty SelectedCategoryProperty = DependencyProperty.Register("SelectedCategory", typeof(Category), typeof(DanceSelectionFilter), new PropertyMetadata(null, OnSelectionPropertyChanged));
        public Category SelectedCategory
        {
            get { return (Category)GetValue(SelectedCategoryProperty); }
            set { SetValue(SelectedCategoryProperty, value); }
        }

        /// <summary>
        /// Every criterion change reaches this callback, whether it comes from a binding or from
        /// code, so the owner's view refreshes either way. WPF calls it only when the value
        /// actually changes, so setting a criterion to its current value raises nothing.
        /// </summary>
        private static void OnSelectionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DanceSelectionFilter filter = (DanceSelectionFilter)(d);
            filter.Notify(e.Property.Name);
        }
        #endregion
    }
}
