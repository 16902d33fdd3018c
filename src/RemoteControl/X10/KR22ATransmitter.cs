/*
 * Identifies the KR22A credit-card X10 transmitter by its fixed model and display name.
 */
namespace DanceWizard.RemoteControl.X10
{
  #region Imports
  #endregion Imports

  public class KR22ATransmitter : X10Transmitter
  {
    #region Constructors
    public KR22ATransmitter()
    {
      Model = "KR22A";
      Name = "KR22A Credit Card Controller";
    }
    #endregion Constructors
  }
}
