/*
 * Receives X10 radio events through an ActiveHome object created on a background thread and
 * forwards commands to the active command processors. Only the recvrf action is handled: device
 * start and stop are just logged, and other commands are split into house code and unit number,
 * then passed on under the shared lock. Any parsing failure is logged as a warning instead of
 * propagating.
 */
namespace DanceWizard.RemoteControl.X10
{
  #region Imports
  using System;
  using System.Collections.Generic;
  using System.Threading;
  using Serilog;
  using ActiveHomeScriptLib;
  #endregion Imports

  public partial class X10Receiver : RemoteReceiver
  {
    public ActiveHome ActiveHome;
    public List<X10Transmitter> Transmitters;

    /// <summary>
    /// Init runs on its own thread, so ActiveHome stays null until that thread finishes, and
    /// remains null if creating it throws.
    /// </summary>
    public X10Receiver()
    {
      Transmitters = new List<X10Transmitter>();
      var thread = new Thread(Init);
      thread.Start();
    }

    private void Init()
    {
      try
      {
        ActiveHome = new ActiveHome();
        ActiveHome.RecvAction += ActiveHome_RecvAction;
        Log.Information("X10RemoteReceiver: Initialized");
      }
      catch (Exception ex)
      {
        Log.Warning("X10RemoteReceiver: Init Exception: {@Exception}", ex);
      }
    }

    /// <summary>
    /// The parameters are used only through ToString; an exception, such as a non-numeric unit or
    /// third parameter, ends handling of that event.
    /// </summary>
    private void ActiveHome_RecvAction(object bszAction, object bszParm1,
      object bszParm2, object bszParm3, object bszParm4,
      object bszParm5, object bszReserved)
    {
      try
      {
        if (bszAction.ToString().ToLower() == "recvrf")
        {
          Log.Verbose("X10RemoteReceiver: ReceiveCommand {bszParm1} {bszParm2} {bszParm3} {bszParm4} {bszParm5}",
            bszParm1, bszParm2, bszParm3, bszParm4, bszParm5);
          string transmitterId = (bszParm1.ToString()).Trim();
          string command = (bszParm2.ToString()).Trim().ToUpper();

          switch (command)
          {
            case "DEVICESTART":
              Log.Information("X10RemoteReceiver: Connected");
              break;

            case "DEVICESTOP":
              Log.Information("X10RemoteReceiver: Disconnected");
              break;

            default:
              if (AppSettings.RemoteControlEnabled)
              {
                // The first character is the house code and the rest the unit number, e.g. "a12"
                // gives "A" and 12.
                string houseCode = transmitterId.Substring(0, 1).ToUpper();
                int unitCode = int.Parse(transmitterId.Substring(1));

                // Forwards only events whose third parameter parses to 0 and that carry a
                // non-empty command.
                if ((int.Parse(bszParm3.ToString()) == 0) &&
                    (command.Length > 0))
                {
                  NotifyActiveCommandProcessors(houseCode, command, unitCode);
                }
              }

              break;
          }
        }
      }
      catch (Exception ex)
      {
        Log.Warning("X10RemoteReceiver: ParseCommand {bszParm1} {bszParm2} {bszParm3} {bszParm4} {bszParm5} Exception: {@Exception}",
          bszParm1, bszParm2, bszParm3, bszParm4, bszParm5, ex);
      }
    }

    private void NotifyActiveCommandProcessors(string houseCode, string command, int unitCode)
    {
      lock (lockObject)
      {
        // Propagate all received events to active processors.  The processors are responsible
        // for determining whether the event applies to the specific processor.
        bool processed = false;

        Log.Verbose("X10RemoteReceiver: Receive HouseCode: {HouseCode} UnitCode: {UnitCode} Command: {Command}", 
          houseCode, unitCode, command);

        // Every processor is called even after one reports handling the command, since |= does not
        // short-circuit.
        foreach (X10CommandProcessor processor in ActiveCommandProcessors)
        {
          processed |= processor.ProcessReceivedCommand(houseCode, command, unitCode);
        }
      }
    }
  }
}
