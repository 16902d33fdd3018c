// Stand-in for the ADOX COM interop assembly ("Microsoft ADO Ext. for DDL and Security"), which
// `dotnet build` cannot import. A thin late-bound wrapper: on Windows it creates the registered
// ADOX.Catalog COM object by its ProgID and forwards to it (create a .mdb, read and set column
// properties such as "Jet OLEDB:Allow Zero Length").
using System;

namespace ADOX
{
    public class Catalog
    {
        private readonly dynamic comObject = Activator.CreateInstance(Type.GetTypeFromProgID("ADOX.Catalog", true));

        public object Create(string connectString)
        {
            return comObject.Create(connectString);
        }

        public ADODB.Connection ActiveConnection
        {
            set { comObject.ActiveConnection = value.ComObject; }
        }

        public Tables Tables
        {
            get { return new Tables(comObject.Tables); }
        }
    }

    public class Tables
    {
        private readonly dynamic comObject;

        internal Tables(dynamic comObject)
        {
            this.comObject = comObject;
        }

        public Table this[string name]
        {
            get { return new Table(comObject[name]); }
        }
    }

    public class Table
    {
        private readonly dynamic comObject;

        internal Table(dynamic comObject)
        {
            this.comObject = comObject;
        }

        public Columns Columns
        {
            get { return new Columns(comObject.Columns); }
        }
    }

    public class Columns
    {
        private readonly dynamic comObject;

        internal Columns(dynamic comObject)
        {
            this.comObject = comObject;
        }

        public Column this[string name]
        {
            get { return new Column(comObject[name]); }
        }
    }

    public class Column
    {
        private readonly dynamic comObject;

        internal Column(dynamic comObject)
        {
            this.comObject = comObject;
        }

        public Properties Properties
        {
            get { return new Properties(comObject.Properties); }
        }
    }

    public class Properties
    {
        private readonly dynamic comObject;

        internal Properties(dynamic comObject)
        {
            this.comObject = comObject;
        }

        public Property this[string name]
        {
            get { return new Property(comObject[name]); }
        }
    }

    public class Property
    {
        private readonly dynamic comObject;

        internal Property(dynamic comObject)
        {
            this.comObject = comObject;
        }

        public object Value
        {
            get { return comObject.Value; }
            set { comObject.Value = value; }
        }
    }
}
