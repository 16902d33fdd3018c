/*
 * Holds one bug report's fields and raises PropertyChanged from every setter, so bound lists
 * refresh when a value such as EmailedDate changes. It is also a Serilog destructuring policy:
 * when a BugReport is logged with the @ operator, it is written as a structure of five named
 * fields instead of the default reflection-based destructuring. The constructor assigns through
 * the properties, so Id, Guid, CreationDate, EmailedDate and ShortDescription each start with a
 * defined value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    // A bug report (a record of the BugReports table)
    public class BugReport : INotifyPropertyChanged, IDestructuringPolicy
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called by every property setter. Assignments made in the constructor also pass through
        /// here, but nothing is subscribed yet, so no event is raised.
        /// </summary>
        protected void Notify(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        private int __Id;
        private Guid __Guid;
        private DateTime __CreationDate;
        private DateTime __EmailedDate;
        private string __ShortDescription;

        #region Class Methods

        // A new report, created now and not yet e-mailed
        public BugReport()
        {
            this.Id = -1;   // not yet in the database
            // A fresh Guid identifies the report independently of Id, which stays -1 until the
            // report is saved. It is the identifier put into the e-mail subject and body.
            this.Guid = Guid.NewGuid();
            this.CreationDate = DateTime.Now;
            this.EmailedDate = DateTime.MinValue;
            this.ShortDescription = "";
        }

        // Implement string representation for BugReport objects for logging
        // https://github.com/serilog/serilog/wiki/Structured-Data#customizing-formatting
        public bool TryDestructure(
                                    object value,
                                    ILogEventPropertyValueFactory propertyValueFactory,
                                    out LogEventPropertyValue result)
        {
            // Serilog offers this policy every value being destructured; returning false for
            // anything that is not a BugReport leaves that value to the other policies or the
            // default handling.
            if (value is not BugReport bugReport)
            {
                result = null;
                return false;
            }

            // The capacity of 5 matches the five properties listed. The Guid is passed as a string
            // so it is logged as plain text, and destructureObjects false keeps each value scalar
            // rather than expanding it further.
            var properties = new List<LogEventProperty>(5)
            {
                new LogEventProperty("Id", propertyValueFactory.CreatePropertyValue(bugReport.Id, destructureObjects: false)),
                new LogEventProperty("Guid", propertyValueFactory.CreatePropertyValue(bugReport.Guid.ToString(), destructureObjects: false)),
                new LogEventProperty("CreationDate", propertyValueFactory.CreatePropertyValue(bugReport.CreationDate, destructureObjects: false)),
                new LogEventProperty("EmailedDate", propertyValueFactory.CreatePropertyValue(bugReport.EmailedDate, destructureObjects: false)),
                new LogEventProperty("ShortDescription", propertyValueFactory.CreatePropertyValue(bugReport.ShortDescription, destructureObjects: false))
            };

            // Logging {@Bug} in BugReportsWindow produces this structure, with Id, Guid,
            // CreationDate, EmailedDate and ShortDescription named.
            result = new StructureValue(properties);
            return true;
        }

        #endregion // Class Methods

        #region Property Methods

        public int Id
        {
            get { return __Id; }
            set { __Id = value; Notify("Id"); }
        }

        public Guid Guid
        {
            get { return __Guid; }
            set { __Guid = value; Notify("Guid"); }
        }

        public DateTime CreationDate
        {
            get { return __CreationDate; }
            set { __CreationDate = value; Notify("CreationDate"); }
        }

        // DateTime.MinValue while the report has not been e-mailed
        public DateTime EmailedDate
        {
            get { return __EmailedDate; }
            set { __EmailedDate = value; Notify("EmailedDate"); }
        }

        public string ShortDescription
        {
            get { return __ShortDescription; }
            set { __ShortDescription = value; Notify("ShortDescription"); }
        }

        #endregion // Property Methods
    }
}
