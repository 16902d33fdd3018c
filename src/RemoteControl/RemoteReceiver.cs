/*
 * Supplies the shared base for remote receivers: an event-args type pairing a command with its
 * button, and a receiver holding the command processors that subclasses notify under one common
 * lock.
 */
namespace DanceWizard.RemoteControl
{
  #region Imports
  using System;
  using System.Collections.Generic;
  using Serilog;
  #endregion Imports
  
  public class RemoteCommandReceivedEventArgs : EventArgs
  {
    public RemoteCommandReceivedEventArgs(RemoteCommand command, RemoteButton button)
    {
      RemoteCommand = command;
      RemoteButton = button;
    }

    public RemoteCommand RemoteCommand { get; private set; } 

    public RemoteButton RemoteButton { get; private set; }
  }

  public class RemoteReceiver
  {
    #region Properties and Fields
    /// <summary>
    /// Both settings properties read the application-wide context on every access instead of
    /// caching it.
    /// </summary>
    protected DanceWizard.AppContext AppContext { get { return App.AppContext; } }

    protected AppSettings AppSettings { get { return AppContext.AppSettings; } }

    protected object lockObject;

    public List<RemoteCommandProcessor> ActiveCommandProcessors;
    #endregion Properties and Fields

    #region Constructors
    public RemoteReceiver()
    {
      lockObject = new object();
      ActiveCommandProcessors = new List<RemoteCommandProcessor>();
    }
    #endregion Constructors
  }
}
