/*
 * Holds a category's id, name and a flag for whether it is stored in the database. Each setter
 * raises PropertyChanged so bound views refresh. Categories sort by id and then by name. Logging
 * through Serilog records only Id and Name. IsValid and DanceCount read the shared App.AppContext
 * lists on every access, so their results follow whatever those lists hold at that moment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    public class Category : INotifyPropertyChanged, IComparable, IDestructuringPolicy
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propertyName)
        {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion // INotifyPropertyChanged implementation

        private int __Id;
        private string __Name;
        private bool __InDatabase;

        public AppContext AppContext
        {
            get { return App.AppContext; }
        }

        #region ID

        /// <summary>
        /// Fixed ids from -3 up to 0, all below NextCategoryId's starting value of 1, so none can
        /// be mistaken for an ordinary id.
        /// </summary>
        public static int NonExtantCategoryId
        {
            get { return -3; }
        }

        public static int ImportCategoryId
        {
            get { return -2; }
        }

        public static int NewCategoryId
        {
            get { return -1; }
        }

        public static int EmptyCategoryId
        {
            get { return 0; }
        }

        #endregion // ID

        public static int NextCategoryId = 1;

        // IComparable
        public int CompareTo(object o)
        {
            // A null argument or a non-Category makes `as` yield null, which falls through to
            // return 1, so such objects order before this one.
            Category other = o as Category;

            if (other != null)
            {
                // Id decides first and Name only breaks ties: ids 3 and 5 give a negative result
                // whatever the names; two categories with id 4 named "Jig" and "Reel" compare by
                // name. InDatabase is never compared.
                if (this.Id != other.Id)
                    return (this.Id.CompareTo(other.Id));
                else
                    if (this.Name != other.Name)
                    return (this.Name.CompareTo(other.Name));
                return (0);
            }

            return (1);
        }

        #region Class Methods

        /// <summary>
        /// A blank category carries NewCategoryId (-1), an empty name and InDatabase false.
        /// </summary>
        public Category()
        {
            this.Id = NewCategoryId;
            this.Name = "";
            this.InDatabase = false;
        }

        public Category(int id, string name)
        {
            // InDatabase starts false even when a real id is given; the caller sets it separately.
            this.Id = id;
            this.Name = name;
            this.InDatabase = false;
        }

        public Category Copy()
        {
            // The copy starts as a blank category, and Update then overwrites all three fields,
            // including Id, so the copy shares the source's identity.
            Category newCategory = new Category();
            newCategory.Update(this);
            return newCategory;
        }

        public void Update(Category other)
        {
            // Each assignment goes through its property setter, so an Update raises three
            // PropertyChanged notifications in turn.
            this.Id = other.Id;
            this.Name = other.Name;
            this.InDatabase = other.InDatabase;
        }

        // Implement string representation for Category objects for logging
        // https://github.com/serilog/serilog/wiki/Structured-Data#customizing-formatting
        public bool TryDestructure(
                                    object value,
                                    ILogEventPropertyValueFactory propertyValueFactory,
                                    out LogEventPropertyValue result)
        {
            {
                // Returning false for anything that is not a Category lets Serilog try other
                // destructuring for that value.
                if (value is not Category category)
                {
                    result = null;
                    return false;
                }

                // Serilog provides an "ILogEventPropertyValueFactory" abstraction
                // to create new property values in a uniform way:
                var properties = new List<LogEventProperty>(2)
                {
                    new LogEventProperty(
                        "Id",
                        propertyValueFactory.CreatePropertyValue(category.Id, destructureObjects: false)),

                    new LogEventProperty(
                        "Name",
                        propertyValueFactory.CreatePropertyValue(category.Name,destructureObjects: false))
                };

                // A structure is an array of name-value pairs:
                result = new StructureValue(properties);
                return true;
            }
        }

        #endregion // Class Methods

        #region Property Methods

        public int Id
        {
            get
            {
                return __Id;
            }
            set
            {
                // The notification is raised even when the new value equals the old one.
                __Id = value;
                Notify("Id");
            }
        }

        public string Name
        {
            get
            {
                return __Name;
            }
            set
            {
                __Name = value;
                Notify("Name");
            }
        }

        public bool InDatabase
        {
            get
            {
                return __InDatabase;
            }
            set
            {
                __InDatabase = value;
                Notify("InDatabase");
            }
        }

        public bool IsValid
        {
            get
            {
                // Reject if name is empty
                if (string.IsNullOrWhiteSpace(Name))
                {
                    return false;
                }

                // Reject if there already is a Category with this name
                foreach (Category category in AppContext.CategoryList)
                {
                    // The duplicate test ignores case and skips entries with this category's own
                    // id. For example, "Waltz" with id 4 fails against a listed "waltz" with id 7,
                    // but passes against its own listed entry with id 4.
                    if (this.Id != category.Id && this.Name.ToLower() == category.Name.ToLower())
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public int DanceCount
        {
            get
            {
                int count = 0;

                // The count is recomputed by a full pass over AppContext.DanceList on each read,
                // asking every dance whether it contains this category.
                foreach (Dance dance in AppContext.DanceList)
                {
                    if (dance.ContainsCategory(this))
                    {
                        count++;
                    }
                }

                return count;
            }
        }

        #endregion // Property Methods
    }
}
