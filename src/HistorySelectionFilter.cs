/*
 * Filters History entries by venue, venue type and a date window, then passes each surviving
 * entry's Dance to the base dance filter for the remaining criteria. Reset writes the default
 * selection and IsSet compares against those same defaults, so the two must be changed together.
 * SelectedVenue and the two dates are dependency properties, and their changes reach Notify
 * through OnFilterPropertyChanged. The seven venue-type flags are plain fields kept in step with
 * AllVenuesSelected: setting it copies its value to every flag, and changing any single flag
 * recomputes it through CheckVenuesSelected.
 */
using System;
using System.Windows;
// Must be included, since base class PropertyChanged and PropertyChangedEventArgs are defined here:
using System.ComponentModel;
using DanceWizard.Controls;

namespace DanceWizard
{
    // HistorySelectionFilter class, defines the items that are displayed in the History Window below
    // the search box

    public class HistorySelectionFilter : DanceSelectionFilter
    {
        #region Constructors
        public HistorySelectionFilter()
        {
            // Starts every new filter from the same defaults that IsSet treats as "not set".
            Reset();
        }
        #endregion

        #region Override methods
        public override void Reset()
        {
            // Base defaults are restored first, then the history-specific ones are laid on top.
            base.Reset();

            SelectedVenue = AppContext.AllVenues;
            // The fields start false, so the first Reset turns on all seven venue-type flags
            // through this setter. On a later Reset, AllVenuesSelected can only already be true if
            // every flag is true, because the single-flag setters always recompute it.
            AllVenuesSelected = true;

            // Default dates are shown in 'what is selected' so default to showing the configured range of data
            DateTime today = DateTime.Today;

            // With a range of 30 days, the window starts 30 days before today. The before date is
            // tomorrow, so today's entries still pass the strict "earlier than" test in
            // FilterObject.
            SelectedSinceDate = today.AddDays(-AppContext.HistoryDateRangeInDays);
            // Need to add one to the date since all comparisons are 'earlier than the given date'
            SelectedBeforeDate = today.AddDays(1);
        }

        /// <summary>
        /// Reports whether anything differs from the Reset defaults, checking this class's fields
        /// before deferring to the base filter.
        /// </summary>
        public override bool IsSet()
        {
            // This is a reference comparison against the AllVenues sentinel, so any other Venue
            // instance, or null, counts as a change.
            if (SelectedVenue != AppContext.AllVenues)
                return true;

            if (!AllVenuesSelected)
                return true;

            // Today is read again here, so a filter reset on an earlier day no longer matches the
            // defaults after midnight, and IsSet then returns true.
            DateTime today = DateTime.Today;

            if (SelectedSinceDate != today.AddDays(-AppContext.HistoryDateRangeInDays))
                return true;

            if (SelectedBeforeDate != today.AddDays(1))
                return true;

            return base.IsSet();
        }

        /// <summary>
        /// Runs three stages in order: venue, then date, then the base filter on the entry's Dance.
        /// The first mismatch returns NoMatch.
        /// </summary>
        public override FilterResult FilterObject(object item)
        {
            History history = item as History;

            Venue searchForVenue = SelectedVenue;

            // A specific venue must match the entry's Venue by reference. The else branch handles
            // only the AllVenues sentinel, so a null SelectedVenue skips venue filtering entirely.
            if (searchForVenue != null && searchForVenue != AppContext.AllVenues)
            {
                if (history.Venue != searchForVenue)
                    return FilterResult.NoMatch;
            }
            else if (searchForVenue == AppContext.AllVenues && history.Venue != null)
            {
                // Entries with no venue, and venue types absent from this switch, pass the venue
                // stage.
                switch (history.Venue.VenueType)
                {
                    case VenueType.Class:
                        if (!ClassVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                    case VenueType.Club:
                        if (!ClubVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                    case VenueType.Festival:
                        if (!FestivalVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                    case VenueType.Other:
                        if (!OtherVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                    case VenueType.Practice:
                        if (!PracticeVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                    case VenueType.Special:
                        if (!SpecialVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                    case VenueType.Weekend:
                        if (!WeekendVenuesSelected)
                            return FilterResult.NoMatch;
                        break;
                }
            }

            // Equal since and before days select one exact day. Any other pair acts as a half-open
            // range from since up to, but not including, before. Time of day is dropped on every
            // side, so an entry at 23:59 on the last included day still passes.
            if (SelectedSinceDate.Date != SelectedBeforeDate.Date)
            {
                // A range of dates have been selected (not an exact match)
                if ((history.Date.Date < SelectedSinceDate.Date) || (history.Date.Date >= SelectedBeforeDate.Date))
                    return FilterResult.NoMatch;
            }
            else
            {
                // An exact date was selected, so find items on this date
                if (history.Date.Date != SelectedBeforeDate.Date)
                    return FilterResult.NoMatch;
            }


            // A History item that passed the venue and date checks is judged further only by its
            // Dance.
            return base.FilterObject(history.Dance);
        }
        #endregion

        #region Static fields, and non-Static notify methods

        /// <summary>
        /// The default is null until Reset assigns AllVenues. Every change is routed through
        /// OnFilterPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedVenueProperty = DependencyProperty.Register("SelectedVenue", typeof(Venue), typeof(DanceSelectionFilter), new PropertyMetadata(null, OnFilterPropertyChanged));
        public Venue SelectedVenue
        {
            get { return (Venue)GetValue(SelectedVenueProperty); }
            set { SetValue(SelectedVenueProperty, value); }
        }

        /// <summary>
        /// Holds DateTime.MinValue only until the constructor's Reset replaces it.
        /// </summary>
        public static readonly DependencyProperty SelectedSinceDateProperty = DependencyProperty.Register("SelectedSinceDate", typeof(DateTime), typeof(DanceSelectionFilter), new PropertyMetadata(DateTime.MinValue, OnFilterPropertyChanged));
        public DateTime SelectedSinceDate
        {
            get { return (DateTime)GetValue(SelectedSinceDateProperty); }
            set { SetValue(SelectedSinceDateProperty, value); }
        }

        public static readonly DependencyProperty SelectedBeforeDateProperty = DependencyProperty.Register("SelectedBeforeDate", typeof(DateTime), typeof(DanceSelectionFilter), new PropertyMetadata(DateTime.MinValue, OnFilterPropertyChanged));
        public DateTime SelectedBeforeDate
        {
            get { return (DateTime)GetValue(SelectedBeforeDateProperty); }
            set { SetValue(SelectedBeforeDateProperty, value); }
        }

        /// <summary>
        /// The venue flags are plain fields, not dependency properties, so each change must raise
        /// Notify by hand.
        /// </summary>
        bool __AllVenuesSelected = false;
        public bool AllVenuesSelected
        {
            get { return __AllVenuesSelected; }
            set
            {
                if (__AllVenuesSelected != value)
                {
                    // The backing fields are written directly, bypassing the per-type setters.
                    // Going through those setters would run CheckVenuesSelected part-way through
                    // and store an intermediate value in AllVenuesSelected.
                    __AllVenuesSelected = value;
                    // Select or unselect all the individual types of venues
                    __ClassVenuesSelected = value;
                    __ClubVenuesSelected = value;
                    __FestivalVenuesSelected = value;
                    __OtherVenuesSelected = value;
                    __PracticeVenuesSelected = value;
                    __SpecialVenuesSelected = value;
                    __WeekendVenuesSelected = value;

                    // All eight names are raised so that every bound check box refreshes together.
                    Notify("AllVenuesSelected");
                    Notify("ClassVenuesSelected");
                    Notify("ClubVenuesSelected");
                    Notify("FestivalVenuesSelected");
                    Notify("OtherVenuesSelected");
                    Notify("PracticeVenuesSelected");
                    Notify("SpecialVenuesSelected");
                    Notify("WeekendVenuesSelected");
               }
            }
        }

        bool __ClassVenuesSelected = false;
        public bool ClassVenuesSelected
        {
            get { return __ClassVenuesSelected; }
            set
            {
                if (__ClassVenuesSelected != value)
                {
                    __ClassVenuesSelected = value;
                    // The aggregate flag is recomputed before this flag's notification is raised.
                    CheckVenuesSelected();
                    Notify("ClassVenuesSelected");
               }
            }
        }

        bool __ClubVenuesSelected = false;
        public bool ClubVenuesSelected
        {
            get { return __ClubVenuesSelected; }
            set
            {
                if (__ClubVenuesSelected != value)
                {
                    __ClubVenuesSelected = value;
                    CheckVenuesSelected();
                    Notify("ClubVenuesSelected");
               }
            }
        }

        bool __FestivalVenuesSelected = false;
        public bool FestivalVenuesSelected
        {
            get { return __FestivalVenuesSelected; }
            set
            {
                if (__FestivalVenuesSelected != value)
                {
                    __FestivalVenuesSelected = value;
                    CheckVenuesSelected();
                    Notify("FestivalVenuesSelected");
               }
            }
        }

        bool __OtherVenuesSelected = false;
        public bool OtherVenuesSelected
        {
            get { return __OtherVenuesSelected; }
            set
            {
                if (__OtherVenuesSelected != value)
                {
                    __OtherVenuesSelected = value;
                    CheckVenuesSelected();
                    Notify("OtherVenuesSelected");
               }
            }
        }

        bool __PracticeVenuesSelected = false;
        public bool PracticeVenuesSelected
        {
            get { return __PracticeVenuesSelected; }
            set
            {
                if (__PracticeVenuesSelected != value)
                {
                    __PracticeVenuesSelected = value;
                    CheckVenuesSelected();
                    Notify("PracticeVenuesSelected");
               }
            }
        }

        bool __SpecialVenuesSelected = false;
        public bool SpecialVenuesSelected
        {
            get { return __SpecialVenuesSelected; }
            set
            {
                if (__SpecialVenuesSelected != value)
                {
                    __SpecialVenuesSelected = value;
                    CheckVenuesSelected();
                    Notify("SpecialVenuesSelected");
               }
            }
        }

        bool __WeekendVenuesSelected = false;
        public bool WeekendVenuesSelected
        {
            get { return __WeekendVenuesSelected; }
            set
            {
                if (__WeekendVenuesSelected != value)
                {
                    __WeekendVenuesSelected = value;
                    CheckVenuesSelected();
                    Notify("WeekendVenuesSelected");
               }
            }
        }

        /// <summary>
        /// AllVenuesSelected becomes true only when all seven flags are true. It is written to the
        /// field rather than the property, so this recompute never fans back out to the individual
        /// flags. Notify is raised even when the value did not change.
        /// </summary>
        private void CheckVenuesSelected()
        {
            if (__ClassVenuesSelected && __ClubVenuesSelected && __FestivalVenuesSelected && __OtherVenuesSelected &&  __PracticeVenuesSelected &&  __SpecialVenuesSelected &&  __WeekendVenuesSelected)
            {
                __AllVenuesSelected = true;
                Notify("AllVenuesSelected");
            }
            else
            {
                __AllVenuesSelected = false;
                Notify("AllVenuesSelected");
            }
        }

        #endregion

        #region Property changed methods
        /// <summary>
        /// Bridges dependency-property changes to the base class's Notify under the property's
        /// registered name.
        /// </summary>
        private static void OnFilterPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HistorySelectionFilter filter = (HistorySelectionFilter)(d);
            filter.Notify(e.Property.Name);
        }
        #endregion

        public override string ToString()
        {
            // Adds nothing to the base text.
            return base.ToString();
        }
    }
}
