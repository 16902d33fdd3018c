/*
 * Abstract common base for X10 transmitter models; it adds nothing to RemoteTransmitter.
 */
namespace DanceWizard.RemoteControl.X10
{
  #region Imports
#endregion Imports

  public abstract class X10Transmitter : RemoteTransmitter
  {
    #region Constructors
    public X10Transmitter()
      : base()
    {
    }
    #endregion Constructors
  }
}
