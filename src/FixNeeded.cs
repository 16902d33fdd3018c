/*
 * Holds the time position of a needed fix, when it was added and an optional cue. It also acts as
 * a Serilog destructuring policy that turns such an object into a structured log value with these
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    public class FixNeeded : IDestructuringPolicy
    {
        /// <summary>
        /// Defaults are the current local time, a zero timestamp and no cue.
        /// </summary>
        public FixNeeded()
        {
            DateAdded = DateTime.Now;
            Timestamp = new TimeSpan();
            Cue = null;
        }

        public FixNeeded(DateTime dateAdded, TimeSpan timestamp)
        {
            DateAdded = dateAdded;
            Timestamp = timestamp;
            Cue = null;
        }

        /// <summary>
        /// The timestamp is taken from the cue, so the cue must not be null here.
        /// </summary>
        public FixNeeded(DateTime dateAdded, Cue cue)
        {
            DateAdded = dateAdded;
            Timestamp = cue.TimeStamp;
            Cue = cue;
        }

        public DateTime DateAdded { get; set; }
        public TimeSpan Timestamp { get; set; }
        public Cue Cue { get; set; }

        #region # Serilog Destructuring ---------------------------------------
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            // Check if it's the right type
            if (!(value is FixNeeded fix))
            {
                result = null;
                return false;
            }

            // The capacity only reserves space; at most three properties are added.
            List<LogEventProperty> properties = new List<LogEventProperty>(50);

            properties.Add(new LogEventProperty("Timestamp", propertyValueFactory.CreatePropertyValue(fix.Timestamp)));

            if(fix.Cue != null)
            {
                properties.Add(new LogEventProperty("Cue", propertyValueFactory.CreatePropertyValue(fix.Cue)));
            }

            // Only the short date is logged, formatted with the current culture, and the time of
            // day is dropped.
            properties.Add(new LogEventProperty("DateAdded", propertyValueFactory.CreatePropertyValue(fix.DateAdded.ToShortDateString())));
            result = new StructureValue(properties);
            return true;
        }
        #endregion  // Serilog destructuring 
    }

}
