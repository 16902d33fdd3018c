// Stand-in for the X10 ActiveHome Pro SDK COM object (ActiveHomeScriptLib.ActiveHome), a device
// driver that can't be had here. It has the RecvAction event that X10Receiver listens to; with no
// CM15/CM19A receiver attached, nothing ever raises it.
namespace ActiveHomeScriptLib
{
    public delegate void _DIActiveHomeEvents_RecvActionEventHandler(object bszAction, object bszParm1, object bszParm2,
                                                                      object bszParm3, object bszParm4, object bszParm5,
                                                                      object bszReserved);

    public class ActiveHome
    {
#pragma warning disable CS0067
        public event _DIActiveHomeEvents_RecvActionEventHandler RecvAction;
#pragma warning restore CS0067
    }
}
