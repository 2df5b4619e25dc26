/*
 * Connects a bus DAQ watcher to a monitoring client and passes it filtered, time-sorted frames.
 * The calls must come in this order: AddMonitoringClient registers the watcher and creates the
 * enable variables and the timestamp converter; StartMonitoring raises each controller enable
 * counter, installs the pass and block filters and sets active; StopMonitoring lowers the counters
 * and starts a flush thread that delivers what is left. NewBusDAQData callbacks turn raw data into
 * frames while active. myLock makes the control calls run one at a time. myCallbackLock keeps data
 * callbacks, the flush and RemoveMonitoringClient's cleanup from running at the same time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using torneTec.BusNavigator.Monitoring;
using torneTec.CmnDSValueAccess;
using torneTec.BusNavigator.Interfaces;
using torneTec.BusNavigator.BusNavigatorInterfaces;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.BusNavigatorValueAccess;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public class DSCBnDAQReceiver : IBusDAQReceiver
    {
        private IBnMonitoringClient monitoringClient;
        private IBnMonitoringConfig monitoringConfig;
        private DSCBnDAQMonitoringMsgs messages;
        private DSCValueAccess valueAccess;
        private torneTec.BusNavigator.BusNavigatorValueAccess.BusNavigatorValueAccess busNavValueAccess;
        private Dictionary<String, DSCBnDAQEnableVariable> dictEnableVariables;
        private String platformName;
        /// <summary>
        /// Held by Add, Remove, Start, Stop and ConfigureFilters. Monitor locks are reentrant, so
        /// Start and Remove can call methods that take it again.
        /// </summary>
        private object myLock;
        /// <summary>
        /// Held by NewBusDAQData, the flush thread and the cleanup in RemoveMonitoringClient, so a
        /// callback never sees state that is partly cleared.
        /// </summary>
        private object myCallbackLock;
        /// <summary>
        /// StartMonitoring sets this to true, and only the flush thread sets it back to false.
        /// </summary>
        private bool active;
        private bool clientConfigured;
        private MonitoringTimestampConversions timestampConverter;
        /// <summary>
        /// The flush thread of the latest stop. It is kept so the next start can wait for it.
        /// </summary>
        private Thread finishThread;

        

        public DSCBnDAQReceiver(String platformName, DSCValueAccess valueAccess, IBnMonitoringClient monitoringClient, IBnMonitoringConfig monitoringConfig)
        {
            this.monitoringClient = monitoringClient;
            this.monitoringConfig = monitoringConfig;
            this.valueAccess = valueAccess;
            this.platformName = platformName;

            // Enable counters are read and written through this helper, which is bound to the same
            // platform name as the watcher.
            this.busNavValueAccess = new BusNavigatorValueAccess.BusNavigatorValueAccess(valueAccess);
            this.busNavValueAccess.PlatformName = platformName;
            myLock = new object();
            myCallbackLock = new object();
            active = false;
            clientConfigured = false;
            messages = new DSCBnDAQMonitoringMsgs(100);
            dictEnableVariables = new Dictionary<string, DSCBnDAQEnableVariable>(0);
        }

        private void logInfo(string text)
        {
            System.Diagnostics.Trace.WriteLine(text);
        }



        /// <summary>
        /// The configured flag is set only after every step has succeeded. Any failure before that
        /// removes the watcher again and empties the dictionary, so the call can be retried.
        /// </summary>
        public void AddMonitoringClient()
        {
            try
            {
                Monitor.Enter(myLock);

                if (clientConfigured)
                    throw new Exception("Already configured, call RemoveMonitoringClient() first.");

                
                messages.clearTimeStampHistory();
                messages.clearFilters();

                // Registers this object as the receiver of NewBusDAQData callbacks. The returned
                // raw data access is what the timestamp converter reads from.
                IBusDAQRawDataAccess rd = valueAccess.addBusDAQWatcher(platformName, monitoringConfig.HostServiceId, monitoringConfig.MonitoringID, monitoringConfig.MonitoringService, monitoringConfig.MonitoringData1, monitoringConfig.MonitoringData2, this);

                DSCBnDAQEnableVariable enableVar;
                foreach(String str in monitoringConfig.ControllerEnablePath)
                {
                    enableVar = new DSCBnDAQEnableVariable(str);
                    // Dictionary.Add throws on a duplicate path, and that goes through the
                    // rollback below.
                    dictEnableVariables.Add(str,enableVar);
                }
                this.timestampConverter = new MonitoringTimestampConversions(rd, monitoringConfig.BusType, new torneTec.BusNavigator.Monitoring.MonitoringEvents());
                timestampConverter.MonitoringCreate_PerfT = timestampConverter.NowHighResTicks();

                
                clientConfigured = true;
                
            }
            catch (Exception ex)
            {
                // When the call fails only because the receiver is already configured, the flag is
                // true and the working setup is left alone.
                if (!clientConfigured)
                {
                    try
                    {
                        valueAccess.remBusDAQWatcher(this);
                    }
                    catch { }
                    this.dictEnableVariables.Clear();
                }
                
                throw new Exception("AddMonitoringClient >> " + ex.Message, ex);
            }

            finally
            {
                Monitor.Exit(myLock);
            }

            
        }

        public void RemoveMonitoringClient()
        {
            try
            {
                Monitor.Enter(myLock);

                if (!clientConfigured)
                    throw new Exception("Nothing to remove.");

                // Errors from stopping are only logged, so the watcher is still removed and the
                // receiver still ends unconfigured.
                if (active)
                {
                    try
                    {
                        StopMonitoring();
                    }
                    catch (Exception ex)
                    {
                        logInfo("RemoveMonitoringClient>>StopMonitoring: " + ex.Message);
                    }
                }

                try
                {
                    try
                    {
                        valueAccess.remBusDAQWatcher(this);
                    }
                    catch
                    {
                        // The original exception is replaced by a fixed message. The cleanup in
                        // the finally block still runs.
                        throw new Exception("remBusDAQWatcher failed.");
                    }
                }

                finally
                {
                    // This runs even when remBusDAQWatcher fails, so the receiver always ends
                    // unconfigured and AddMonitoringClient can be called again. It takes
                    // myCallbackLock, so no data callback or flush still uses what it clears.
                    try
                    {
                        Monitor.Enter(myCallbackLock);
                        this.dictEnableVariables.Clear();

                        messages.clearTimeStampHistory();
                        messages.clearFilters();

                        timestampConverter = null;
                        clientConfigured = false;
                    }
                    finally
                    {
                        Monitor.Exit(myCallbackLock);
                    }
                }
            }

            catch (Exception ex)
            {
                // The cause is kept as the inner exception.
                throw new Exception("[CmnDSValueAccess] DSCBnDAQReceiver RemoveMonitoringClient >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }

        public void StartMonitoring(IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos)
        {
            // Records which counters this call has raised, so the catch block lowers only those.
            List<DSCBnDAQEnableVariable> raisedVariables = new List<DSCBnDAQEnableVariable>();
            try
            {
                Monitor.Enter(myLock);
                if (!clientConfigured)
                    throw new Exception("Nothing configured.");

                // The flush thread of the last stop clears active. A stop waits for it at most 5 s,
                // so a start waits for it as long before it checks active.
                if ((finishThread != null) && !finishThread.Join(5000))
                    throw new Exception("The last stop is still delivering.");

                // A start while already active does nothing and raises no error.
                if (!active)
                {
                    Object readVal;
                    UInt64 numVal;
                    foreach (DSCBnDAQEnableVariable enableVar in dictEnableVariables.Values)
                    {
                        readVal = null;
                        if (!busNavValueAccess.ReadValue(ref readVal, enableVar.EnableVarPath))
                            throw new Exception("ReadValue for <" + enableVar.EnableVarPath + "> failed.");
                        // Each counter is raised by one and capped at 255. For example, a counter
                        // at 254 becomes 255, and one at 255 stays 255.
                        numVal = Convert.ToUInt64(readVal) + 1;
                        if (numVal > 255)
                            numVal = 255;
                        if (!busNavValueAccess.WriteValue(numVal, enableVar.EnableVarPath))
                            throw new Exception("WriteValue for <" + enableVar.EnableVarPath + "> failed.");
                        raisedVariables.Add(enableVar);
                    }

                    // ConfigureFilters throws while active, so it has to run before active is set.
                    ConfigureFilters(monitoringPassInfos, monitoringBlockInfos);

                    messages.clearTimeStampHistory();
                    messages.clearMessages();
                    // Clears the stop time of the previous run and starts a new event list.
                    this.timestampConverter.MonitoringStop_PerfT = -1;
                    this.timestampConverter.MonitoringEvents = new torneTec.BusNavigator.Monitoring.MonitoringEvents();
                    // The start time is taken last. NewBusDAQData drops frames stamped before this
                    // moment.
                    this.timestampConverter.MonitoringStart_PerfT = timestampConverter.NowHighResTicks();

                    active = true;
                }
            }
            catch (Exception ex)
            {
                // A failed start lowers again the counters it raised, as a stop would.
                foreach (DSCBnDAQEnableVariable enableVar in raisedVariables)
                {
                    Object readVal = null;
                    // The counter is lowered only if it can be read and is above zero. Failed
                    // writes are ignored, so the original error is the one that gets reported.
                    if (busNavValueAccess.ReadValue(ref readVal, enableVar.EnableVarPath) && (Convert.ToUInt64(readVal) > 0))
                        busNavValueAccess.WriteValue(Convert.ToUInt64(readVal) - 1, enableVar.EnableVarPath);
                }
                throw new Exception("StartMonitoring >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }


        public void StopMonitoring()
        {
            try
            {
                Monitor.Enter(myLock);
                if (!clientConfigured)
                    throw new Exception("Nothing configured.");

                // A stop while not active does nothing.
                if (active)
                {
                    // The flush thread takes myCallbackLock, sets active to false and delivers the
                    // remaining messages while this thread lowers the counters. The Join waits at
                    // most 5 s, after which the thread keeps running on its own until the next start
                    // waits for it.
                    finishThread = new Thread(finishedThreadStart);
                    finishThread.SetApartmentState(ApartmentState.STA);
                    finishThread.Name = "finishedThread";
                    finishThread.Start();

                    Object readVal;
                    UInt64 numVal;
                    foreach (DSCBnDAQEnableVariable enableVar in dictEnableVariables.Values)
                    {
                        readVal = null;
                        if (!busNavValueAccess.ReadValue(ref readVal, enableVar.EnableVarPath))
                        {
                            logInfo("Variable " + enableVar.EnableVarPath + " can not be read (if tool offline: see CR 128026).");
                            // If a read fails, the method returns at once. The remaining counters
                            // stay raised, no Join takes place, and the finally block still
                            // releases myLock.
                            return;
                        }
                        numVal = Convert.ToUInt64(readVal);
                        // A counter at 0 stays at 0.
                        if (numVal > 0)
                            numVal -= 1;
                        if (!busNavValueAccess.WriteValue(numVal, enableVar.EnableVarPath))
                            throw new Exception("WriteValue for <" + enableVar.EnableVarPath + "> failed.");
                    }

                    // The result of Join is ignored. The lock is released whether or not the flush
                    // has finished.
                    finishThread.Join(5000);
                }
            }
            
            catch (Exception ex)
            {
                throw new Exception("StopMonitoring >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }


        /// <summary>
        /// Replaces all filters. Each pass or block info covers exactly one bus, because UniqueID
        /// is used as both bus bounds, and the frame IDs from MinId to MaxId.
        /// </summary>
        private void ConfigureFilters(IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos)
        {
            try
            {
                Monitor.Enter(myLock);
                if (active)
                    throw new Exception("Not allowed during active DAQ.");

                messages.clearFilters();
                foreach (IBnMonitoringInfo passInfo in monitoringPassInfos)
                {
                    messages.addPassFilter(
                       passInfo.MsgDirection,
                       passInfo.UniqueID,
                       passInfo.UniqueID,
                         passInfo.MinId,
                         passInfo.MaxId);                    
                }

                foreach (IBnMonitoringInfo blockInfo in monitoringBlockInfos)
                {
                    messages.addBlockFilter(
                       blockInfo.MsgDirection,
                       blockInfo.UniqueID,
                       blockInfo.UniqueID,
                       blockInfo.MinId,
                         blockInfo.MaxId);
                }

            }

            catch (Exception ex)
            {
                throw new Exception("ConfigureFilters >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }


        /// <summary>
        /// Runs on its own thread and does the final delivery of a run. It waits for
        /// myCallbackLock, so any data callback already in progress finishes first.
        /// </summary>
        private void finishedThreadStart()
        {
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();

            try
            {
                Monitor.Enter(myCallbackLock);
                // Cleared first under the callback lock, so later NewBusDAQData calls stop adding
                // frames.
                active = false;
                timestampConverter.MonitoringStop_PerfT = timestampConverter.NowHighResTicks();
                List<IMonitoringEvent> newEvents = timestampConverter.TryAddEvents();
                foreach (IMonitoringEvent newEvent in newEvents)
                {
                    messages.addEvent(newEvent);
                }

                // Messages up to the online time of the RealTimeStopped event are the last ones
                // handed to the client.
                IMonitoringEvent stopEvent = timestampConverter.MonitoringEvents.IncludesEvent(MonitoringEventType.RealTimeStopped);
                ITimeSortedLinkedList timeSortedMessageList = messages.MessageList(stopEvent.OnlineTimestamp);
                monitoringClient.OnNewMessages(timeSortedMessageList, timestampConverter);
                logInfo("finishedThread StopEvent client notification.");
            }

            catch (ThreadAbortException)
            {
                // ResetAbort stops the abort from being raised again at the end of this catch
                // block, so the thread ends normally.
                Thread.ResetAbort();
            }

            catch (Exception ex)
            {
                // The thread has no caller, so other exceptions are only logged.
                logInfo("finishedThreadStart exception: " + ex.Message);
            }
            finally
            {
               Monitor.Exit(myCallbackLock);
            }
        }





        /// <summary>
        /// Each call runs under myCallbackLock. Data is ignored if the receiver is not configured
        /// or the list is empty. Events are recorded even while inactive, and frames only while
        /// active.
        /// </summary>
        public void NewBusDAQData(List<IBusDAQRawDataAccess> busData)
        {
            try
            {

                Monitor.Enter(myCallbackLock);
                UInt32 numMsgs = 0;
                double minTS = double.MaxValue;
                double currMsgTS = -1;
                                
                if (!clientConfigured)
                    return;

                if ((busData == null) || (busData.Count == 0))
                    return;

                List<IMonitoringEvent> newEvents = timestampConverter.TryAddEvents();
                foreach (IMonitoringEvent newEvent in newEvents)
                {
                    messages.addEvent(newEvent);
                }

                if (active)
                {                   
                    // The monitoring start time, converted to seconds with the same functions used
                    // for frame timestamps.
                    double beginRTID_TSec = timestampConverter.TSecFromI64(timestampConverter.PCOnlineTSFromPerfT(timestampConverter.MonitoringStart_PerfT));
                    double msgTime;
                    UInt32 maxNumMsgs = 0;
                    foreach (IBusDAQRawDataAccess bd in busData)
                    {
                        // The earliest time a block's messages can have: capture point minus the
                        // largest transport delay, in seconds. minTS keeps the smallest over all
                        // blocks, for example 10.2 when the blocks give 10.2 and 10.5.
                        msgTime = bd.TSecFromI64(bd.PCOnlineTSFromPerfT(bd.CapturePoint_PerfT - bd.TransportDelayMax_PerfT));
                        if (msgTime < minTS)
                            minTS = msgTime;
                        numMsgs += bd.NumMessages();                       
                        if(bd.NumMessages() > maxNumMsgs)
                            maxNumMsgs = bd.NumMessages();
                    }

                    if (numMsgs > 0)
                    {
                        IMonitoringFrame frame = null;
                        // Reads the blocks in turns, taking index 0 from each block, then index 1,
                        // and so on up to the largest message count. Blocks with no messages are
                        // skipped.
                        for (UInt32 index = 0; index < maxNumMsgs; index++)
                        {
                            foreach (IBusDAQRawDataAccess bd in busData)
                            {
                                if (bd.NumMessages() > 0)
                                {
                                    frame = null;
                                // Frames are built only for CAN, LIN and FlexRay blocks. Other bus
                                // types, and getters that return null, add no frame.
                                switch (bd.BusType)
                                {
                                    case eBusType.BT_CAN:
                                        ICanFrame readFrame = bd.GetCanFrame(index, ref currMsgTS);
                                        if (readFrame != null)
                                        {
                                            frame = new CanMonitoringFrame(readFrame, 0);
                                            frame.OnlineTimestamp = currMsgTS;
                                        }
                                        break;

                                    case eBusType.BT_LIN:
                                        ILinFrame lFrame = bd.GetLinFrame(index, ref currMsgTS);
                                        if (lFrame != null)
                                        {
                                            frame = new LinMonitoringFrame(lFrame, 0);
                                            frame.OnlineTimestamp = currMsgTS;
                                        }
                                        break;

                                    case eBusType.BT_FLX:
                                        IFlxFrame fFrame = bd.GetFlxFrame(index, ref currMsgTS);
                                        if (fFrame != null)
                                        {
                                            frame = new FlxMonitoringFrame(fFrame, 0);
                                            frame.OnlineTimestamp = currMsgTS;
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                    // Frames stamped before the monitoring start belong to an
                                    // earlier time and are dropped.
                                    if ((frame != null) && (currMsgTS >= beginRTID_TSec))
                                    {
                                        messages.addFrame(frame);
                                    }
                                }
                            }
                        }
                    }

                    // Asks for the sorted message list using minTS as the time cutoff, then hands
                    // it to the client. This happens on every active callback, even when no frame
                    // was added.
                    ITimeSortedLinkedList timeSortedFrameList = messages.MessageList(minTS);
                    monitoringClient.OnNewMessages(timeSortedFrameList, timestampConverter);
                }
 
            }
            catch (Exception ex)
            {
                // The exception is wrapped and rethrown to the watcher that made the callback. The
                // finally block still releases myCallbackLock.
                throw new Exception("NewBusDAQData >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myCallbackLock);
            }
        }
    }



}
