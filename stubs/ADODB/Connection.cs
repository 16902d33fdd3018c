// Stand-in for the ADODB COM interop assembly ("Microsoft ActiveX Data Objects"), which
// `dotnet build` cannot import. A thin late-bound wrapper: on Windows it creates the registered
// ADODB.Connection COM object by its ProgID and forwards to it.
using System;

namespace ADODB
{
    public class Connection
    {
        internal readonly dynamic ComObject = Activator.CreateInstance(Type.GetTypeFromProgID("ADODB.Connection", true));

        public string ConnectionString
        {
            get { return ComObject.ConnectionString; }
            set { ComObject.ConnectionString = value; }
        }

        public void Open()
        {
            ComObject.Open();
        }
    }
}
