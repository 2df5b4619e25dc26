/*
 * Replays the CAN frames of a log file onto the CAN device of one platform. AddReplayClient
 * registers the client as a CAN status watcher with the value access, and the online and offline
 * callbacks bring the replay engine onto or off the device. StartReplay loads the CAN frames of
 * the log file into the engine's ring buffer and starts the engine with the chosen repeat mode,
 * passing itself to receive ReplayFinished and InternalErrorOccured. Calls must go
 * AddReplayClient, then StartReplay and StopReplay any number of times, then RemoveReplayClient
 * before the next AddReplayClient. Every public method runs under myLock, and nested calls such as
 * RemoveReplayClient into StopReplay work because Monitor locks are reentrant on the same thread.
 */
using System;
using System.Linq;

using torneTec.BusNavigator.BusNavigatorCommonTypes;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Automation;

using torneTec.CmnDSValueAccess;
using CmnDSValueAccessCore;


namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
public class DSCBnReplayClient : IDSCanStatusReceiver, IBusNavNotification
{

  /// <summary>
  /// Supplies the log file path, repeat type, duration and pass count to StartReplay; its
  /// IsReplayRunning flag is cleared by the engine callbacks.
  /// </summary>
  private torneTec.BusNavigator.Automation.Internal.IBnReplay replayInfo;
  /// <summary>
  /// Created once in the constructor and kept for the life of the client, across every add, start,
  /// stop and remove.
  /// </summary>
  private ICanReplay replayEngine;
  /// <summary>
  /// Stays null until the first StartReplay, and each start replaces it with a cookie for the
  /// current log file path.
  /// </summary>
  private LogFileCookie logFileReadCookie;

  private DSCValueAccess valueAccess;
  private string platformName;

  /// <summary>
  /// Thread save access to the Active flag.
  /// </summary>
  private Object myLock;
  /// <summary>
  /// True from a successful engine start until StopReplay; the engine callbacks do not reset it.
  /// </summary>
  private bool active;
  public bool Active
  {
    get { return active; }
    set { active = value; }
  }
  /// <summary>
  /// Set by AddReplayClient and cleared by RemoveReplayClient; StartReplay and StopReplay check it
  /// before doing anything.
  /// </summary>
  private bool clientConfigured;


  public DSCBnReplayClient(string platformName, DSCValueAccess valueAccess, torneTec.BusNavigator.Automation.Internal.IBnReplay replayInfo)
  {
    replayEngine = new DSCCanReplay();
    logFileReadCookie = null;
    this.replayInfo = replayInfo;

    this.valueAccess = valueAccess;
    this.platformName = platformName;

    this.myLock = new Object();
    this.Active = false;
    this.clientConfigured = false;
  }


  public void AddReplayClient()
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      if (clientConfigured)
      {
        throw new Exception("Already configured, call RemoveReplayClient() first.");
      }

      // Starts each configuration with no pass or block filters left in the engine.
      replayEngine.clearFilters();

      // triggers IsOnline notification
      DSCCanStatusConfig state = valueAccess.addDSCanStatusWatcher(platformName, this);
      // If the device is already online at registration, IsOnline is called directly so the engine
      // goes online without waiting for a status change.
      if (state.Online)
      {
        IsOnline(state.CanDeviceName, state.UsedCanTypeName, state.VendorName, state.InterfaceName, state.UsedHWSerialNumber, state.UsedBaudrate, state.UsedControllerIndex);
      }

      // Set only after registration succeeds, so an exception from the watcher call leaves the
      // client unconfigured and AddReplayClient can be called again.
      clientConfigured = true;
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }

  public void RemoveReplayClient()
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      if (clientConfigured != true)
      {
        throw new Exception("Nothing to remove.");
      }

      try
      {
        if (this.Active == true)
        {
          // Calling StopReplay takes myLock a second time on the same thread, which Monitor
          // allows.
          StopReplay();
        }

        // triggers IsOffline notification
        replayEngine.GoOffline();

        // we do not care about device online/offline
        valueAccess.remDSCanStatusWatcher(this);
      }
      finally
      {
        // Runs even when StopReplay or GoOffline throws, so the client always ends up unconfigured
        // and can be added again, while the exception still reaches the caller.
        clientConfigured = false;
      }
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }



  /// <summary>
  /// Only OK means the engine is replaying; every other value leaves Active false, and
  /// NOT_CONFIGURED or ALREADY_ACTIVE mean nothing was touched.
  /// </summary>
  public enum StartReplayResultEnum
  {
    OK,
    NOT_CONFIGURED,
    ALREADY_ACTIVE,
    CAN_NOT_OPEN_LOGFILE,
    CAN_NOT_LOAD_FRAMES,
    REPLAY_CORE_START_FAILED,
  };

  /// <summary>
  /// Expected failures come back as enum values; exceptions, for example from CreateReadCookie,
  /// propagate to the caller after the lock is released.
  /// </summary>
  public StartReplayResultEnum StartReplay(IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos)
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      if (clientConfigured != true)
      {
        return StartReplayResultEnum.NOT_CONFIGURED;
      }

      if (this.Active == true)
      {
        return StartReplayResultEnum.ALREADY_ACTIVE;
      }

      try
      {
        // preparing the data
        {
          logFileReadCookie = LogFileHelper.CreateReadCookie(replayInfo.ReplayLogFileFullPath);

          if (logFileReadCookie.State == LogFileCookie.LogFileCookieStateEnum.ERROR)
          {
            // CreateReadCookie throws exception from well known reasons
            return StartReplayResultEnum.CAN_NOT_OPEN_LOGFILE;
          }

          if (this.logFileReadCookie.NumSections == 0)
          {
            // autosar file failed to open, but is still recognized as file type BusNav
            return StartReplayResultEnum.CAN_NOT_OPEN_LOGFILE;
          }



          // Only CAN logs can be replayed; a log of any other bus type ends here.
          if (logFileReadCookie.BusType != LogFileBusType.CAN)
          {
            return StartReplayResultEnum.CAN_NOT_LOAD_FRAMES;
          }


          // all BusNav log files end up being a single section
          int sectionIdx = this.logFileReadCookie.NumSections - 1;

          // Sizes the buffer to the frame count of the section, for example 5000 slots for 5000
          // frames. With overwriting off no loaded frame is lost, and with delta calculation off
          // the delta times taken from the log are kept.
          this.replayEngine.ReplayRingBuffer.Setup((int)logFileReadCookie.SectionInfos[sectionIdx].NumFrames, false);
          this.replayEngine.ReplayRingBuffer.AllowOverwrite = false;
          this.replayEngine.ReplayRingBuffer.CalcDeltaTime = false;

          // A single frame object with an 8-byte payload is refilled for every log line.
          DSCCanFrame canFrame = new DSCCanFrame(8);

          foreach (IGenericLogFileLineContainer genericLine in LogFileHelper.LineIterator(logFileReadCookie, sectionIdx, 0.000))
          {
            // we only care about CANLIN data entries
            if (genericLine.CanLinContainer != null)
            {
              canFrame.ApplicationTimestamp = genericLine.CanLinContainer.ApplicationTime;

              canFrame.DeltaTime = genericLine.CanLinContainer.DeltaTime;

              canFrame.BusID = genericLine.CanLinContainer.CANUniqueID;

              canFrame.FrameID = genericLine.CanLinContainer.FrameID;

              if (genericLine.CanLinContainer.DirectionRx)
              {
                canFrame.Direction = eDirection.RX;
              }
              else
              {
                canFrame.Direction = eDirection.TX;
              }

              canFrame.DLC = genericLine.CanLinContainer.DataLength;
              for (ushort i = 0; i < canFrame.DLC; i++)
              {
                canFrame.Payload[i] = genericLine.CanLinContainer.Payload[i];
              }

              if (!genericLine.CanLinContainer.ExtendedID)
              {
                canFrame.FrameType = eBusFrameType.CAN_ID_STANDARD;
              }
              else
              {
                canFrame.FrameType = eBusFrameType.CAN_ID_EXTENDED;
              }

              // When the section holds more CAN lines than its header count, the full buffer is
              // grown with Grow(1000) instead of overwriting the oldest frame.
              if (this.replayEngine.ReplayRingBuffer.NextEnqueueOverwrites == true)
              {
                this.replayEngine.ReplayRingBuffer.Grow(1000);
              }

              this.replayEngine.ReplayRingBuffer.EnqueueBusFrame(canFrame);
            }
          }

          // start call of passive replay
          bool replayResult = false;
          // RepeatForDuration allows unlimited passes bounded by Duration, RepeatIndefinitely
          // bounds neither, and RepeatNTimes runs NumberOfPasses passes with no time limit. A
          // repeat type not listed leaves replayResult false, which is reported as
          // REPLAY_CORE_START_FAILED.
          switch (replayInfo.RepeatType)
          {
              case RepeatType.RepeatForDuration:
                  replayResult = replayEngine.StartReplay(int.MaxValue, replayInfo.Duration, this);
                  break;
              case RepeatType.RepeatIndefinitely:
                  replayResult = replayEngine.StartReplay(int.MaxValue, double.MaxValue, this);
                  break;
              case RepeatType.RepeatNTimes:
                  replayResult = replayEngine.StartReplay(replayInfo.NumberOfPasses, double.MaxValue, this);
                  break;
          }

          if (replayResult == false)
          {
            return StartReplayResultEnum.REPLAY_CORE_START_FAILED;
          }

          // Set only after the engine reports a successful start.
          this.Active = true;
        }
      }
      finally
      {
      }

      return StartReplayResultEnum.OK;
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }

  /// <summary>
  /// When nothing is running, StopReplay just resets Active. Errors are rethrown with a "StopReplay
  /// &gt;&gt; " prefix, so a failure inside IsOffline reads "IsOffline &gt;&gt; StopReplay &gt;&gt;
  /// ...".
  /// </summary>
  public void StopReplay()
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      if (clientConfigured != true)
      {
        throw new Exception("Nothing configured.");
      }

      if (this.Active == true)
      {
        replayEngine.StopReplay();
      }
      this.Active = false;
    }
    catch (Exception e)
    {
      throw new Exception("StopReplay >> " + e.Message, e);
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }



  /// <summary>
  /// Rebuilds the engine filters with one pass or block filter per entry, covering its UniqueID and
  /// its MinId to MaxId range in both directions. A null collection adds nothing, and the call is
  /// rejected while a replay is active.
  /// </summary>
  private void ConfigureFilters(IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos)
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      if (Active)
      {
        throw new Exception("Not allowed during active replay.");
      }

      replayEngine.clearFilters();

      if (monitoringPassInfos != null)
      {
        foreach (IBnMonitoringInfo passFilter in monitoringPassInfos)
        {
          replayEngine.addPassFilter(eDirection.BOTH, passFilter.UniqueID, passFilter.UniqueID, passFilter.MinId, passFilter.MaxId);
        }
      }

      if (monitoringBlockInfos != null)
      {
        foreach (IBnMonitoringInfo blockFilter in monitoringBlockInfos)
        {
          replayEngine.addBlockFilter(eDirection.BOTH, blockFilter.UniqueID, blockFilter.UniqueID, blockFilter.MinId, blockFilter.MaxId);
        }
      }
    }
    catch (Exception e)
    {
      throw new Exception("ConfigureFilters >> " + e.Message, e);
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }

  /// <summary>
  /// Clears IsReplayRunning but leaves Active set, so StopReplay is still needed before StartReplay
  /// can return anything but ALREADY_ACTIVE.
  /// </summary>
  public void InternalErrorOccured()
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      replayInfo.IsReplayRunning = false;
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }


  public void ReplayFinished()
  {
    try
    {
      System.Threading.Monitor.Enter(myLock);

      // active flag is referring to the server side state from here
      replayInfo.IsReplayRunning = false;
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }

  /// <summary>
  /// IDSCanStatusReceiver
  /// </summary>
  public void IsOffline(string deviceName)
  {
    // Stops a running replay before taking the engine offline, and rethrows any error with an
    // "IsOffline >> " prefix.
    try
    {
      System.Threading.Monitor.Enter(myLock);

      if (this.Active == true)
      {
        StopReplay();
      }

      replayEngine.GoOffline();
    }
    catch (Exception e)
    {
      throw new Exception("IsOffline >> " + e.Message, e);
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }

  /// <summary>
  /// IDSCanStatusReceiver
  /// </summary>
  public void IsOnline(string deviceName, string usedCanTypeName, string vendorName, string interfaceName, uint usedSerial, uint usedBaudrate, uint usedControllerIndex)
  {
    // Puts the engine online with the vendor, interface, serial number, baud rate and controller
    // index reported for the device.
    try
    {
      System.Threading.Monitor.Enter(myLock);

      replayEngine.GoOnline(vendorName, interfaceName, usedSerial, usedBaudrate, usedControllerIndex);
    }
    catch (Exception e)
    {
      throw new Exception("IsOnline >> " + e.Message, e);
    }
    finally
    {
      System.Threading.Monitor.Exit(myLock);
    }
  }

}



}
