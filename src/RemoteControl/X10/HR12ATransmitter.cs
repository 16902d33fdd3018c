/*
 * Identifies the HR12A palm-pad X10 transmitter by its fixed model and display name.
 */
namespace DanceWizard.RemoteControl.X10
{
  #region Imports
  #endregion Imports

  public class HR12ATransmitter : X10Transmitter
  {
    #region Constructors
    public HR12ATransmitter()
    {
      Model = "HR12A";
      Name = "HR12A PalmPad Remote Control";
    }
    #endregion Constructors
  }
}
