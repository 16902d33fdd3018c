/*
 * Holds one record of a dance, a venue, a date and a floor, plus whether the dance was taught or
 * reviewed. These are bindable properties that raise PropertyChanged only when a value actually
 * changes. Copy builds a new instance through the full constructor, while Update pushes another
 * record's values through the setters so listeners hear about each field that differs. AreSame
 * compares all seven values field by field. TryDestructure lets Serilog log a History as a flat
 * structure that names the Dance and Venue instead of logging those objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
     public class History : INotifyPropertyChanged, IDestructuringPolicy
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the named property and does nothing when there are no
        /// subscribers. Setters call it only after storing the new value, so handlers read the
        /// updated state.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null) { PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
        }

        private int __Id;
        private Dance __Dance;
        private Venue __Venue;
        private DateTime __Date;
        private int __Floor;
        private bool __WasTaught;
        private bool __WasReviewed;

        // --- Constructors -------------------------------------------
        public History()
        {
            // The defaults describe an empty record: Id -1, no dance or venue, DateTime.MinValue
            // and floor 0.
            __Id = -1;
            __Dance = null;
            __Venue = null;
            __Date = DateTime.MinValue;
            __Floor = 0;
            __WasTaught = false;
            __WasReviewed = false;
        }
        /// <summary>
        /// Chains to the default constructor and then overwrites every field directly, so
        /// construction raises no PropertyChanged events.
        /// </summary>
        public History(int id, Dance dance, Venue venue, DateTime date, int floor, bool wasTaught, bool wasReviewed) : this()
        {
            __Id = id;
            __Dance = dance;
            __Venue = venue;
            __Date = date;
            __Floor = floor;
            __WasTaught = wasTaught;
            __WasReviewed = wasReviewed;
        }
        // --- Public Methods  ------------------------------------------------
        #region # Public Methods -------------------------------------------------------------
        public History Copy()
        {
            // The copy shares the same Dance and Venue references as this instance; only the value
            // fields become independent.
            return new History(Id, Dance, Venue, Date, Floor, WasTaught, WasReviewed);
        }
        /// <summary>
        /// Assigns through the property setters, so each field that differs raises its own
        /// PropertyChanged and equal fields stay silent. other must not be null.
        /// </summary>
        public void Update(History other)
        {
            Id = other.Id;
            Dance = other.Dance;
            Venue = other.Venue;
            Date = other.Date;
            Floor = other.Floor;
            WasTaught = other.WasTaught;
            WasReviewed = other.WasReviewed;
        }
        /// <summary>
        /// Returns false at the first differing field. Dance and Venue are compared with their
        /// types' != operator, which is reference identity unless those types overload it. other
        /// must not be null.
        /// </summary>
        public bool AreSame(History other)
        {
            if (this.Id != other.Id) { return false; }
            if (this.Dance != other.Dance) { return false; }
            if (this.Venue != other.Venue) { return false; }
            if (this.Date != other.Date) { return false; }
            if (this.Floor != other.Floor) { return false; }
            if (this.WasTaught != other.WasTaught) { return false; }
            if (this.WasReviewed != other.WasReviewed) { return false; }
            return true;
        }
        public bool AreDifferent(History other)
        {
            return !(this.AreSame(other));
        }
        /// <summary>
        /// Serilog calls this for each value it destructures. Returning false for anything that is
        /// not a History leaves the value to other policies.
        /// </summary>
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            // Check if it's the right type
            if (!(value is History history))
            {
                result = null;
                return false;
            }

            List<LogEventProperty> properties = new List<LogEventProperty>(50);

            properties.Add(new LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(history.Id)));
            // The null-conditional reads log a null value instead of throwing when Dance or Venue
            // is unset.
            properties.Add(new LogEventProperty("Dance", propertyValueFactory.CreatePropertyValue(history.Dance?.DisplayName)));
            properties.Add(new LogEventProperty("Venue", propertyValueFactory.CreatePropertyValue(history.Venue?.Name)));
            properties.Add(new LogEventProperty("Date", propertyValueFactory.CreatePropertyValue(history.Date)));
            properties.Add(new LogEventProperty("Floor", propertyValueFactory.CreatePropertyValue(history.Floor)));
            properties.Add(new LogEventProperty("WasTaught", propertyValueFactory.CreatePropertyValue(history.WasTaught)));
            properties.Add(new LogEventProperty("WasReviewed", propertyValueFactory.CreatePropertyValue(history.WasReviewed)));
            result = new StructureValue(properties);
            return true;
        }
        #endregion // Public methods ----------------------------------------------
        #region # Properties --------------------------------------------------------------
        public int Id
        {
            get => __Id;
            set
            {
                // Storing and notifying only when the value differs means assigning the current
                // value raises no event. Every setter below follows the same pattern.
                if (__Id != value)
                {
                    __Id = value;
                    Notify("Id");
                }
            }
        }
        public Dance Dance
        {
            get => __Dance;
            set
            {
                if (__Dance != value)
                {
                    __Dance = value;
                    Notify("Dance");
                }
            }
        }
        public Venue Venue
        {
            get => __Venue;
            set
            {
                if (__Venue != value)
                {
                    __Venue = value;
                    Notify("Venue");
                }
            }
        }
        public DateTime Date
        {
            get => __Date;
            set
            {
                if (__Date != value)
                {
                    __Date = value;
                    Notify("Date");
                }
            }
        }
        public int Floor
        {
            get => __Floor;
            set
            {
                if (__Floor != value)
                {
                    __Floor = value;
                    Notify("Floor");
                }
            }
        }
        public bool WasTaught
        {
            get => __WasTaught;
            set
            {
                if (__WasTaught != value)
                {
                    __WasTaught = value;
                    Notify("WasTaught");
                }
            }
        }
        public bool WasReviewed
        {
            get => __WasReviewed;
            set
            {
                if (__WasReviewed != value)
                {
                    __WasReviewed = value;
                    Notify("WasReviewed");
                }
            }
        }
        /// <summary>
        /// WasTaught takes precedence over WasReviewed, so with both true the result is, for
        /// example, "Waltz (Teach)". Dance.Name is read without a null check, so Dance must be set
        /// before this is read.
        /// </summary>
        public string AnnotatedName
        {
            get
            {
                if(WasTaught)
                {
                    return this.Dance.Name + " (Teach)";
                }
                else if (WasReviewed)
                {
                    return this.Dance.Name + " (Review)";
                }                
                return this.Dance.Name;              
            }
        }
        /// <summary>
        /// Passes through the dance's rating, or returns null when no Dance is assigned.
        /// </summary>
        public decimal? StarsRating
        {
            get
            {
                if (this.Dance != null)
                {
                    return this.Dance.StarsRating;
                }
                return null;
            }
        }
        #endregion // Properties --------------------------------------------------------
    }

}
