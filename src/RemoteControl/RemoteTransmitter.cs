/*
 * Base description of a remote transmitter; Model and Name stay null until a subclass constructor
 * assigns them.
 */
namespace DanceWizard.RemoteControl
{
  #region Imports
  #endregion Imports

  public class RemoteTransmitter
  {
    #region Properties and Fields
    public string Model { get; protected set; }

    public string Name { get; protected set; }
    #endregion Properties and Fields

    #region Constructors
    public RemoteTransmitter()
    {
      Model = null;
      Name = null;
    }
    #endregion Constructors
  }
}
