/*
 * Holds one venue's record and raises PropertyChanged on every property set, so bound views follow
 * each change. Copy and Update move all thirteen fields between instances, and CompareTo returns 0
 * only when all thirteen match, so an edited copy can be checked against the original for changes.
 * TryDestructure gives Serilog a short structured form of a venue with four of its fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    // A venue (a record of the Halls table)
    public class Venue : INotifyPropertyChanged, IComparable, IDestructuringPolicy
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        /// <summary>
        /// Backing fields are written only through the property setters, including in the
        /// constructors, so every assignment sends a notification.
        /// </summary>
        private int __Id;
        private string __Name;
        private VenueType __VenueType;
        private LoggingStyle __LoggingStyle;
        private string __Hall;
        private string __Address;
        private string __AddressContinued;
        private string __Phone;
        private string __ContactName;
        private string __ContactPhone;
        private string __ContactEmail;
        private string __Notes;
        private bool __AskForHeadCounts;

        #region ID

        // A venue that is not yet in the database
        public static int NewVenueId
        {
            // The constructors start each venue with this id until a real one is assigned.
            get { return -1; }
        }

        #endregion // ID

        // IComparable: 0 when every field is the same (used to detect changes)
        public int CompareTo(object o)
        {
            // The as cast gives null for null or for any object that is not a Venue, and such
            // input returns 1 below.
            Venue other = o as Venue;

            if (other != null)
            {
                // Fields are checked in a fixed order and the first one that differs decides the
                // result. For example, with the same Id 5 and names "Alpha" and "Beta", the Name
                // step returns a negative number and the later fields are never compared.
                if (this.Id != other.Id) return this.Id.CompareTo(other.Id);
                if (this.Name != other.Name) return string.Compare(this.Name, other.Name);
                if (this.VenueType != other.VenueType) return this.VenueType.CompareTo(other.VenueType);
                if (this.LoggingStyle != other.LoggingStyle) return this.LoggingStyle.CompareTo(other.LoggingStyle);
                if (this.Hall != other.Hall) return string.Compare(this.Hall, other.Hall);
                if (this.Address != other.Address) return string.Compare(this.Address, other.Address);
                if (this.AddressContinued != other.AddressContinued) return string.Compare(this.AddressContinued, other.AddressContinued);
                if (this.Phone != other.Phone) return string.Compare(this.Phone, other.Phone);
                if (this.ContactName != other.ContactName) return string.Compare(this.ContactName, other.ContactName);
                if (this.ContactPhone != other.ContactPhone) return string.Compare(this.ContactPhone, other.ContactPhone);
                if (this.ContactEmail != other.ContactEmail) return string.Compare(this.ContactEmail, other.ContactEmail);
                if (this.Notes != other.Notes) return string.Compare(this.Notes, other.Notes);
                // For bool, false sorts before true.
                if (this.AskForHeadCounts != other.AskForHeadCounts) return this.AskForHeadCounts.CompareTo(other.AskForHeadCounts);
                return 0;
            }

            // A null or non-Venue argument always sorts this venue after it.
            return 1;
        }

        #region Class Methods

        /// <summary>
        /// Strings start as "" rather than null, with Club and None as the enum defaults. Each
        /// setter notifies, but no handler can be attached yet.
        /// </summary>
        public Venue()
        {
            this.Id = NewVenueId;
            this.Name = "";
            this.VenueType = VenueType.Club;
            this.LoggingStyle = LoggingStyle.None;
            this.Hall = "";
            this.Address = "";
            this.AddressContinued = "";
            this.Phone = "";
            this.ContactName = "";
            this.ContactPhone = "";
            this.ContactEmail = "";
            this.Notes = "";
            this.AskForHeadCounts = false;
        }

        public Venue(int id, string name)
            : this()
        {
            // The this() chain has already set every default, so only Id and Name are overwritten
            // here.
            this.Id = id;
            this.Name = name;
        }

        public Venue Copy()
        {
            Venue newVenue = new Venue();
            // Update copies Id as well, so the copy compares 0 with the original until one of them
            // is edited.
            newVenue.Update(this);
            return newVenue;
        }

        /// <summary>
        /// Copies every field through its setter, so thirteen PropertyChanged events fire even when
        /// values are unchanged. A null argument throws NullReferenceException on the first read.
        /// </summary>
        public void Update(Venue other)
        {
            this.Id = other.Id;
            this.Name = other.Name;
            this.VenueType = other.VenueType;
            this.LoggingStyle = other.LoggingStyle;
            this.Hall = other.Hall;
            this.Address = other.Address;
            this.AddressContinued = other.AddressContinued;
            this.Phone = other.Phone;
            this.ContactName = other.ContactName;
            this.ContactPhone = other.ContactPhone;
            this.ContactEmail = other.ContactEmail;
            this.Notes = other.Notes;
            this.AskForHeadCounts = other.AskForHeadCounts;
        }

        // Implement string representation for Venue objects for logging
        // https://github.com/serilog/serilog/wiki/Structured-Data#customizing-formatting
        public bool TryDestructure(
                                    object value,
                                    ILogEventPropertyValueFactory propertyValueFactory,
                                    out LogEventPropertyValue result)
        {
            // Returning false for other types lets Serilog fall back to its other destructuring
            // rules.
            if (value is not Venue venue)
            {
                result = null;
                return false;
            }

            // Only Id, Name, VenueType and Hall reach the log. Contact details, address and notes
            // are left out.
            var properties = new List<LogEventProperty>(4)
            {
                new LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(venue.Id, destructureObjects: false)),
                new LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(venue.Name, destructureObjects: false)),
                new LogEventProperty("VenueType", propertyValueFactory.CreatePropertyValue(venue.VenueType, destructureObjects: false)),
                new LogEventProperty("Hall", propertyValueFactory.CreatePropertyValue(venue.Hall, destructureObjects: false))
            };

            // The four properties become one structured value, and returning true tells Serilog
            // this policy handled the object.
            result = new StructureValue(properties);
            return true;
        }

        #endregion // Class Methods

        #region Property Methods

        public int Id
        {
            get { return __Id; }
            // The setter notifies even when the new value equals the old one, and all the
            // properties below do the same.
            set { __Id = value; Notify("Id"); }
        }

        public string Name
        {
            get { return __Name; }
            set { __Name = value; Notify("Name"); }
        }

        public VenueType VenueType
        {
            get { return __VenueType; }
            set { __VenueType = value; Notify("VenueType"); }
        }

        public LoggingStyle LoggingStyle
        {
            get { return __LoggingStyle; }
            set { __LoggingStyle = value; Notify("LoggingStyle"); }
        }

        public string Hall
        {
            get { return __Hall; }
            set { __Hall = value; Notify("Hall"); }
        }

        public string Address
        {
            get { return __Address; }
            set { __Address = value; Notify("Address"); }
        }

        public string AddressContinued
        {
            get { return __AddressContinued; }
            set { __AddressContinued = value; Notify("AddressContinued"); }
        }

        public string Phone
        {
            get { return __Phone; }
            set { __Phone = value; Notify("Phone"); }
        }

        public string ContactName
        {
            get { return __ContactName; }
            set { __ContactName = value; Notify("ContactName"); }
        }

        public string ContactPhone
        {
            get { return __ContactPhone; }
            set { __ContactPhone = value; Notify("ContactPhone"); }
        }

        public string ContactEmail
        {
            get { return __ContactEmail; }
            set { __ContactEmail = value; Notify("ContactEmail"); }
        }

        public string Notes
        {
            get { return __Notes; }
            set { __Notes = value; Notify("Notes"); }
        }

        public bool AskForHeadCounts
        {
            get { return __AskForHeadCounts; }
            set { __AskForHeadCounts = value; Notify("AskForHeadCounts"); }
        }

        #endregion // Property Methods
    }
}
