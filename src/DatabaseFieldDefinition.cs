/*
 * Describes a named field with a definition string and three flags, and also serves as a Serilog
 * destructuring policy that turns any instance of this class into a structured log value. The
 * constructors chain, so flags not passed in stay false.
 */
using System.Collections.Generic;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    public class DatabaseFieldDefinition : IDestructuringPolicy
    {
        public DatabaseFieldDefinition()
        {
            Name = null;
            Definition = null;
            Indexed = false;
            Unique = false;
            NotNull = false;
        }

        public DatabaseFieldDefinition(string name, string definition)
        {
            Name = name;
            Definition = definition;
            Indexed = false;
            Unique = false;
            NotNull = false;
        }

        /// <summary>
        /// The chained two-argument constructor sets all three flags to false first, then this body
        /// overwrites two of them.
        /// </summary>
        public DatabaseFieldDefinition(string name, string definition, bool indexed, bool unique) : this(name, definition)
        {
            Indexed = indexed;
            Unique = unique;
        }

        public DatabaseFieldDefinition(string name, string definition, bool indexed, bool unique, bool notNull) : this(name, definition, indexed, unique)
        {
            NotNull = notNull;
        }

        public string Name { get; set; }
        public string Definition { get; set; }
        public bool Indexed { get; set; }
        public bool Unique { get; set; }
        public bool NotNull { get; set; }

        /// <summary>
        /// Returns true only for instances of this class; any other value gets a null result and
        /// false, so Serilog can handle it some other way.
        /// </summary>
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            if (value is DatabaseFieldDefinition fieldDef)
            {
                // Passing false means each property value is captured without destructuring it
                // further.
                var properties = new List<LogEventProperty>
                {
                    new LogEventProperty("Name", propertyValueFactory.CreatePropertyValue(fieldDef.Name, false)),
                    new LogEventProperty("Definition", propertyValueFactory.CreatePropertyValue(fieldDef.Definition, false)),
                    new LogEventProperty("Indexed", propertyValueFactory.CreatePropertyValue(fieldDef.Indexed, false)),
                    new LogEventProperty("Unique", propertyValueFactory.CreatePropertyValue(fieldDef.Unique, false)),
                    new LogEventProperty("NotNull", propertyValueFactory.CreatePropertyValue(fieldDef.NotNull, false)),
                };
                // The five properties keep the order listed above in the structured value.
                result = new StructureValue(properties);
                return true;
            }

            result = null;
            return false;
        }
    }
}
