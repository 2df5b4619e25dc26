/*
 * Manages bus monitoring and CAN replay sessions for one platform. For each client it keeps a
 * receiver or replay-client object that does the actual acquisition, and it turns any failure into
 * a trace line plus a message sent through a message handler. The public interface methods find
 * which bus dictionary holds a client and hand off to private overloads that take a bus type.
 * Every path that touches the dictionaries holds the same lock, which the nested calls enter again
 * without blocking because Monitor locks are reentrant. PlatformName must be set before clients
 * can be added, since both add paths reject a null name and every receiver and replay client is
 * built with it.
 */
using System;
using System.Collections.Generic;
using torneTec.Common.Automation;
using System.Threading;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.BusNavigatorInterfaces;
using torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Messages;
using torneTec.Common.MessageHandler;
using torneTec.Common.MessageHandler.DotNetAdapter;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.CmnDSValueAccess;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public class BusNavigatorMonitoringDAQ : IBnDAQMonitoring, IBusNavigatorMonitoringDAQ, IBnBusNavigatorScriptEngine
    {
        #region Private Objects

        /// <summary>
        /// Single lock guarding all four dictionaries; the public wrappers enter it and then call
        /// private overloads that enter it again, which works because a Monitor lock can be
        /// re-entered by the thread that owns it.
        /// </summary>
        private object myLock;
        /// <summary>
        /// Maps each CAN monitoring client to the receiver created for it; an entry exists from a
        /// successful add until a successful remove, and start and stop require it to be present.
        /// </summary>
        private Dictionary<IBnMonitoringClient, DSCBnDAQReceiver> canMonitoringClientsDict;
        /// <summary>
        /// Same role for LIN clients; a client object may sit here and in another bus map at once,
        /// but the public wrappers check CAN first, then LIN, then FlexRay, so only the first match
        /// is acted on.
        /// </summary>
        private Dictionary<IBnMonitoringClient, DSCBnDAQReceiver> linMonitoringClientsDict;
        /// <summary>
        /// FlexRay counterpart, searched last by the public wrappers.
        /// </summary>
        private Dictionary<IBnMonitoringClient, DSCBnDAQReceiver> flxMonitoringClientsDict;
        /// <summary>
        /// All replay clients are kept here, keyed by the IBnReplay passed to AddReplayClient;
        /// RunningReplayClients counts its active values.
        /// </summary>
        private Dictionary<IBnReplay, DSCBnReplayClient> canReplayClientsDict;
        /// <summary>
        /// May be null when no service was given or found; every add, remove, start and stop path
        /// checks it and fails with a message instead of using it.
        /// </summary>
        private DSCValueAccess valueAccess;
        /// <summary>
        /// Null when handler setup threw; submitMessage then skips submission, so failures only
        /// reach the trace output.
        /// </summary>
        private IMessageHandler messageHandler;
        /// <summary>
        /// Backing field for PlatformName; it starts null, and adding monitoring or replay clients
        /// fails until it is set.
        /// </summary>
        private String platformName;

        #endregion

        #region Constructors

        public BusNavigatorMonitoringDAQ(DSCValueAccess valueAccess)
        {
            // A null service is accepted here, but it triggers SERVICE_FAIL and makes every later
            // client operation fail.
            BusNavigatorMonitoringDAQInitMembers(valueAccess);
        }
        public BusNavigatorMonitoringDAQ()
        {
            // Obtains the service from DSCValueAccess.GetService and then runs the same
            // initialisation as the other constructor.
            BusNavigatorMonitoringDAQInitMembers(DSCValueAccess.GetService());
        }
        private void BusNavigatorMonitoringDAQInitMembers(DSCValueAccess valueAccessParam)
        {
            valueAccess = valueAccessParam;

            // Initialization for message handling.
            try
            {
              //Initialize the Message Handler
              messageHandler = new MessageHandlerBase(); //Create the messageHandler
              // The message is built only so its module numbers and module name can register the
              // handler; its platform text is never shown.
              IDS_ADD_MONITORING_FAILED tmpMessage
              = new IDS_ADD_MONITORING_FAILED("PlatformName"); //Create dummy message for InitializeMessageHandler()
              messageHandler.InitializeMessageHandler(tmpMessage.MainModuleNumber,
                                                      tmpMessage.SubModuleNumber,
                                                      tmpMessage.ModuleName);

            }
            catch
            {
              // Any exception during handler setup leaves messageHandler null rather than failing
              // construction.
              messageHandler = null;
            }
            

            // Reported, but construction continues, so the object exists with a null service and
            // later calls fail one at a time.
            if (valueAccess == null)
              submitMessage(MonitoringDAQMessageTypes.SERVICE_FAIL);

            // Created after the early submitMessage call, which is fine because submitMessage
            // takes no lock.
            myLock = new object();

            // Initialize monitoring dictionary
            canMonitoringClientsDict = new Dictionary<IBnMonitoringClient, DSCBnDAQReceiver>();
            linMonitoringClientsDict = new Dictionary<IBnMonitoringClient, DSCBnDAQReceiver>();
            flxMonitoringClientsDict = new Dictionary<IBnMonitoringClient, DSCBnDAQReceiver>();

            // Initialize Replay dictionary
            canReplayClientsDict = new Dictionary<IBnReplay, DSCBnReplayClient>();

            platformName = null;
        }


        // Message handling of the MonitoringDAQ - IDS1323
        private enum MonitoringDAQMessageTypes
        {
            /// <summary>
            /// Each value maps to one message class in submitMessage; SERVICE_FAIL carries no
            /// platform name, and the two LOAD_ values also carry the log file path.
            /// </summary>
            ADD_MON_FAIL,
            REM_MON_FAIL,
            START_MON_FAIL,
            STOP_MON_FAIL,
            SERVICE_FAIL,
            ADD_REP_FAIL,
            REM_REP_FAIL,
            START_REP_FAIL,
            STOP_REP_FAIL,
            LOAD_LOGFILE_FAIL,
            LOAD_FRAMES_FAIL
        };

        /// <summary>
        /// Overload for messages that need no log file path.
        /// </summary>
        private void submitMessage(MonitoringDAQMessageTypes messType)
        {
            submitMessage(messType, null);
        }

        private void submitMessage(MonitoringDAQMessageTypes messType, string logfilePathName)
        {
            // Null platform and log names are replaced by "Unknown", so the message parameters are
            // always strings; for example, SERVICE_FAIL raised from the constructor sees a null
            // platform here.
            string platformName = this.PlatformName ?? "Unknown";
            string logName = logfilePathName ?? "Unknown";

            // Stays null only for an enum value without a case, and then nothing is submitted.
            BaseMessage daqMsg = null;

            switch (messType)
            {
                // Monitoring and replay failures pass only the platform name.
                case MonitoringDAQMessageTypes.ADD_MON_FAIL:
                    daqMsg = new IDS_ADD_MONITORING_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.REM_MON_FAIL:
                    daqMsg = new IDS_REM_MONITORING_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.START_MON_FAIL:
                    daqMsg = new IDS_START_MONITORING_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.STOP_MON_FAIL:
                    daqMsg = new IDS_STOP_MONITORING_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.SERVICE_FAIL:
                    daqMsg = new IDS_VALUE_ACCESS_SERVICE_NOT_FOUND();
                    break;
                case MonitoringDAQMessageTypes.ADD_REP_FAIL:
                    daqMsg = new IDS_ADD_REPLAY_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.REM_REP_FAIL:
                    daqMsg = new IDS_REM_REPLAY_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.START_REP_FAIL:
                    daqMsg = new IDS_START_REPLAY_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.STOP_REP_FAIL:
                    daqMsg = new IDS_STOP_REPLAY_FAILED(platformName);
                    break;
                case MonitoringDAQMessageTypes.LOAD_LOGFILE_FAIL:
                    // The two log-file failures are the only messages that also carry the file
                    // path, which is supplied through the two-argument overload.
                    daqMsg = new IDS_OPEN_LOGFILE_FOR_REPLAY_FAILED(logName, platformName);
                    break;
                case MonitoringDAQMessageTypes.LOAD_FRAMES_FAIL:
                    daqMsg = new IDS_READ_FRAMES_FOR_REPLAY_FAILED(logName, platformName);
                    break;
            }

            if (daqMsg != null && messageHandler != null)
            {
                if (AutomationFlag.IsAutomated)
                {
                  //When in automation mode situations do not be modal dialogs,
                  //because the dialog will block an UI-Thread which can lead to
                  //situation where the Automation Client is not responding.
                  daqMsg.DialogFormat = DialogFormat.Temporary;
                }
                
                // Fire-and-forget: no result is awaited. When called from the client methods, this
                // runs while the caller still holds myLock.
                messageHandler.SubmitAndForgetChildMessage(daqMsg.MessageCode,
                                                           daqMsg.Severity,
                                                           daqMsg.DialogFormat,
                                                           daqMsg.Parameters,
                                                           null);
            }
        }

        /// <summary>
        /// Writes only to System.Diagnostics.Trace listeners; user-visible reports go through
        /// submitMessage.
        /// </summary>
        private void logError(string errText)
        {
            System.Diagnostics.Trace.WriteLine(errText);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Get or set the nme of the platform
        /// </summary>
        public String PlatformName
        {
            get { return this.platformName; }
            set { this.platformName = value; }
        }
        #endregion

        #region Internal Bus Navigator Functions
        /// <summary>
        /// Creates a receiver for the client on the given bus and stores it only after its
        /// AddMonitoringClient has returned, so a throwing receiver leaves no dictionary entry. Any
        /// failed check or receiver exception is traced, reported as ADD_MON_FAIL, and yields
        /// false.
        /// </summary>
        private bool AddMonitoringClient(BusType busType, IBnMonitoringConfig monitoringConfig, IBnMonitoringClient monitoringClient)
        {
            bool status = false;
            try
            {
                // Entered inside the try so the finally always pairs it with Exit, including after
                // the validation throws below.
                Monitor.Enter(myLock);
                // The order of the checks decides which text is traced: platform name, then
                // client, then config, then service.
                if (this.PlatformName == null)
                    throw new Exception("Property PlatformName is null.");

                if (monitoringClient == null)
                    throw new Exception("Monitoring client null.");
                if (monitoringConfig == null)
                    throw new Exception("Argument MonitoringConfig is null.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                switch (busType)
                {
                    case BusType.CAN:
                        // Duplicates are rejected per bus only; the same client can be added for
                        // CAN and for LIN, with a separate receiver each.
                        if (canMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("CAN MonitoringClient already added.");
                        DSCBnDAQReceiver newCANReceiver = new DSCBnDAQReceiver(this.PlatformName, valueAccess, monitoringClient, monitoringConfig);
                        // Called before Add, so a receiver that fails to register is never stored.
                        newCANReceiver.AddMonitoringClient();
                        canMonitoringClientsDict.Add(monitoringClient, newCANReceiver);
                        break;
                    case BusType.LIN:
                        if (linMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("LIN MonitoringClient already added.");
                        DSCBnDAQReceiver newLINReceiver = new DSCBnDAQReceiver(this.PlatformName, valueAccess, monitoringClient, monitoringConfig);
                        newLINReceiver.AddMonitoringClient();
                        linMonitoringClientsDict.Add(monitoringClient, newLINReceiver);
                        break;
                    case BusType.FlexRay:
                        if (flxMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("FLX MonitoringClient already added.");
                        DSCBnDAQReceiver newFlexRayReceiver = new DSCBnDAQReceiver(this.PlatformName, valueAccess, monitoringClient, monitoringConfig);
                        newFlexRayReceiver.AddMonitoringClient();
                        flxMonitoringClientsDict.Add(monitoringClient, newFlexRayReceiver);
                        break;
                    default:
                        break;
                }
                status = true;
            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the caller sees only the false result and the
                // submitted message.
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.ADD_MON_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Returns false without a message when the client is not registered for that bus.
        /// Otherwise the receiver is told to remove itself before its entry is dropped; if that
        /// throws, the entry stays and REM_MON_FAIL is reported.
        /// </summary>
        private bool RemoveMonitoringClient(BusType busType, IBnMonitoringClient monitoringClient)
        {
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (monitoringClient == null)
                    throw new Exception("Monitoring client null.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                switch (busType)
                {
                    case BusType.CAN:
                        // A return inside the try still runs the finally, so the lock is released.
                        if (!canMonitoringClientsDict.ContainsKey(monitoringClient))
                            return status;
                        DSCBnDAQReceiver currentCANReceiver = canMonitoringClientsDict[monitoringClient];
                        currentCANReceiver.RemoveMonitoringClient();
                        canMonitoringClientsDict.Remove(monitoringClient);
                        break;
                    case BusType.LIN:
                        if (!linMonitoringClientsDict.ContainsKey(monitoringClient))
                            return status;
                        DSCBnDAQReceiver currentLINReceiver = linMonitoringClientsDict[monitoringClient];
                        currentLINReceiver.RemoveMonitoringClient();
                        linMonitoringClientsDict.Remove(monitoringClient);
                        break;
                    case BusType.FlexRay:
                        if (!flxMonitoringClientsDict.ContainsKey(monitoringClient))
                            return status;
                        DSCBnDAQReceiver currentFlexRayReceiver = flxMonitoringClientsDict[monitoringClient];
                        currentFlexRayReceiver.RemoveMonitoringClient();
                        flxMonitoringClientsDict.Remove(monitoringClient);
                        break;
                    default:
                        break;
                }
                status = true;
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.REM_MON_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Passes the pass and block infos unchanged to the receiver for the given bus; unlike
        /// removal, an unregistered client is an error and is reported as START_MON_FAIL.
        /// </summary>
        private bool StartMonitoring(BusType busType, IBnMonitoringClient monitoringClient, IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos)
        {
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (monitoringClient == null)
                    throw new Exception("Monitoring client null.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                switch (busType)
                {
                    case BusType.CAN:
                        if (!canMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("CANMonitoringClient never added.");
                        DSCBnDAQReceiver currentCANReceiver = canMonitoringClientsDict[monitoringClient];
                        currentCANReceiver.StartMonitoring(monitoringPassInfos,monitoringBlockInfos);
                        break;
                    case BusType.LIN:
                        if (!linMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("LINMonitoringClient never added.");
                        DSCBnDAQReceiver currentLINReceiver = linMonitoringClientsDict[monitoringClient];
                        currentLINReceiver.StartMonitoring(monitoringPassInfos, monitoringBlockInfos);
                        break;
                    case BusType.FlexRay:
                        if (!flxMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("FLXMonitoringClient never added.");
                        DSCBnDAQReceiver currentFlexRayReceiver = flxMonitoringClientsDict[monitoringClient];
                        currentFlexRayReceiver.StartMonitoring(monitoringPassInfos, monitoringBlockInfos);
                        break;
                    default:
                        break;
                }
                status = true;
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.START_MON_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Mirrors StartMonitoring: the receiver must exist, and its StopMonitoring takes no
        /// arguments. The entry stays in its map, so monitoring can be started again later.
        /// </summary>
        private bool StopMonitoring(BusType busType, IBnMonitoringClient monitoringClient)
        {
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (monitoringClient == null)
                    throw new Exception("Monitoring client null.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                switch (busType)
                {
                    case BusType.CAN:
                        if (!canMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("CANMonitoringClient never added.");
                        DSCBnDAQReceiver currentCANReceiver = canMonitoringClientsDict[monitoringClient];
                        currentCANReceiver.StopMonitoring();
                        break;
                    case BusType.LIN:
                        if (!linMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("LINMonitoringClient never added.");
                        DSCBnDAQReceiver currentLINReceiver = linMonitoringClientsDict[monitoringClient];
                        currentLINReceiver.StopMonitoring();
                        break;
                    case BusType.FlexRay:
                        if (!flxMonitoringClientsDict.ContainsKey(monitoringClient))
                            throw new Exception("FLXMonitoringClient never added.");
                        DSCBnDAQReceiver currentFlexRayReceiver = flxMonitoringClientsDict[monitoringClient];
                        currentFlexRayReceiver.StopMonitoring();
                        break;
                    default:
                        break;
                }
                status = true;
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.STOP_MON_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Only acquires and releases myLock, so it returns once no other thread is inside a client
        /// operation; it changes no state.
        /// </summary>
        public void MonitoringConfigurationChanged()
        {
            try
            {
                Monitor.Enter(myLock);
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                // Rethrown with the method name as a prefix, whereas the client operations turn
                // errors into a false result.
                throw new Exception("MonitoringConfigurationChanged >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }

        /// <summary>
        /// Same lock-then-release behaviour as MonitoringConfigurationChanged.
        /// </summary>
        public void MonitoringConfigurationChanging()
        {
            try
            {
                Monitor.Enter(myLock);
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                throw new Exception("MonitoringConfigurationChanging >> " + ex.Message, ex);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }
        #endregion

        #region IBusNavigatorMonitoringDAQ implementation
        public bool AddMonitoringClient(IBnMonitoringConfig monitoringConfig, IBnMonitoringClient monitoringClient)
        {
            // The bus dictionary is chosen from the config's BusType, and the private overload
            // then runs all the other checks.
            return AddMonitoringClient(monitoringConfig.BusType, monitoringConfig, monitoringClient);
        }

        /// <summary>
        /// Finds the bus by checking CAN, then LIN, then FlexRay, and returns false without a
        /// message if the client is in none of them. Example: a client added only for LIN fails the
        /// CAN check, matches LIN, and RemoveMonitoringClient(BusType.LIN, ...) does the work.
        /// </summary>
        public bool RemoveMonitoringClient(IBnMonitoringClient monitoringClient)
        {
            try
            {
                // Held across the lookup and the nested call, so another thread cannot remove the
                // client between the ContainsKey check and the delegated operation.
                Monitor.Enter(myLock);
                if (canMonitoringClientsDict.ContainsKey(monitoringClient))
                    return RemoveMonitoringClient(BusType.CAN, monitoringClient);
                if (linMonitoringClientsDict.ContainsKey(monitoringClient))
                    return RemoveMonitoringClient(BusType.LIN, monitoringClient);
                if (flxMonitoringClientsDict.ContainsKey(monitoringClient))
                    return RemoveMonitoringClient(BusType.FlexRay, monitoringClient);
                return false;
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }

        /// <summary>
        /// Same lookup order as RemoveMonitoringClient; an unregistered client gives false with no
        /// message, even though the private overload would report START_MON_FAIL for it.
        /// </summary>
        public bool StartMonitoring(IBnMonitoringClient monitoringClient, IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos)
        {
            try
            {
                Monitor.Enter(myLock);
                if (canMonitoringClientsDict.ContainsKey(monitoringClient))
                    return StartMonitoring(BusType.CAN, monitoringClient, monitoringPassInfos, monitoringBlockInfos);
                if (linMonitoringClientsDict.ContainsKey(monitoringClient))
                    return StartMonitoring(BusType.LIN, monitoringClient, monitoringPassInfos, monitoringBlockInfos);
                if (flxMonitoringClientsDict.ContainsKey(monitoringClient))
                    return StartMonitoring(BusType.FlexRay, monitoringClient, monitoringPassInfos, monitoringBlockInfos);
                return false;
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }

        /// <summary>
        /// Same CAN, LIN, FlexRay lookup; an unknown client gives false and no message.
        /// </summary>
        public bool StopMonitoring(IBnMonitoringClient monitoringClient)
        {
            try
            {
                Monitor.Enter(myLock);
                if (canMonitoringClientsDict.ContainsKey(monitoringClient))
                    return StopMonitoring(BusType.CAN, monitoringClient);
                if (linMonitoringClientsDict.ContainsKey(monitoringClient))
                    return StopMonitoring(BusType.LIN, monitoringClient);
                if (flxMonitoringClientsDict.ContainsKey(monitoringClient))
                    return StopMonitoring(BusType.FlexRay, monitoringClient);
                return false;
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }

        #endregion

        #region Public Replay Functions

        /// <summary>
        /// Add ReplayClient to is Dictionary, so that ReplayClient can be accessed later
        /// </summary>
        /// <param name="replayInfo">replay client to add</param>
        /// <returns>Adding was successfull</returns>
        public bool AddReplayClient(IBnReplay replayInfo)
        {
            // Stays false unless every check passes and the replay client registers without
            // throwing.
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (this.PlatformName == null)
                    throw new Exception("Property PlatformName is null.");
                if (replayInfo == null)
                    throw new Exception("Argument ReplayInfo is null.");
                // The duplicate check runs before the service check, so a repeated add is reported
                // as a duplicate even when the service is null.
                if (canReplayClientsDict.ContainsKey(replayInfo))
                    throw new Exception("ReplayInfo already added.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                DSCBnReplayClient newReplayClient = new DSCBnReplayClient(this.PlatformName, valueAccess, replayInfo);
                // Registered before it is stored, so a replay client that fails to register is not
                // kept.
                newReplayClient.AddReplayClient();
                canReplayClientsDict.Add(replayInfo, newReplayClient);
                status = true;
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.ADD_REP_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// An unknown replay info gives false with no message. A known one is told to remove itself
        /// and is then dropped; if that throws, the entry stays and REM_REP_FAIL is reported.
        /// </summary>
        public bool RemoveReplayClient(IBnReplay replayInfo)
        {
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (replayInfo == null)
                    throw new Exception("Argument ReplayInfo is null.");
                // Checked before the service test, so an unknown entry returns false quietly even
                // when valueAccess is null.
                if (!canReplayClientsDict.ContainsKey(replayInfo))
                    return status;
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                DSCBnReplayClient currentReplayClient = canReplayClientsDict[replayInfo];
                currentReplayClient.RemoveReplayClient();
                canReplayClientsDict.Remove(replayInfo);
                status = true;
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.REM_REP_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Property to return the number of running replay client.
        /// This number can used to regulate maximal number of simulatneous running ReplayClients.
        /// </summary>
        public int RunningReplayClients
        {
            get 
            { 
                // Example: with three registered replay clients of which two report Active, the
                // getter returns 2; the lock keeps the map from changing while it is enumerated.
                int count = 0;
                try
                {
                    Monitor.Enter(myLock);
                    foreach (DSCBnReplayClient replayClient in this.canReplayClientsDict.Values)
                    {
                        if (replayClient.Active)
                            count ++;
                    }
                }
                finally
                {
                    Monitor.Exit(myLock);
                }
                return count;
            }
        }

        /// <summary>
        /// Updates de ReplayClient.
        /// This is called when anything of the replay configuration was changed
        /// </summary>
        /// <param name="replayInfo">replayInfo interface holding replay configuration</param>
        /// <param name="updateType">UpdateType indicating what has changed e.g Messages or Timings</param>
        /// <returns>false if the replay client is unknown or active, otherwise true</returns>
        public bool UpdateReplayClient(IBnReplay replayInfo, ReplayClientUpdateType updateType)
        {
            // Decides only from whether the client is registered and its Active flag; the replay
            // client itself is not changed here.
            try
            {
                Monitor.Enter(myLock);
                if (!canReplayClientsDict.ContainsKey(replayInfo))
                    return false;
                // An active replay makes the update refused, so callers must stop it first.
                if (canReplayClientsDict[replayInfo].Active)
                    return false;
                return true;
            }
            finally
            {
                Monitor.Exit(myLock);
            }
        }

        /// <summary>
        /// Start the replay for one specific ReplayClient.
        /// </summary>
        /// <param name="replayInfo">The replay info file, that refers to a specific replay client</param>
        /// <returns>replay successfully started or not</returns>
        public bool StartReplayForClient(IBnReplay replayInfo)
        {
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (replayInfo == null)
                    throw new Exception("Argument ReplayInfo is null.");
                // Unlike removal, starting an unknown replay is an error, reported as
                // START_REP_FAIL.
                if (!canReplayClientsDict.ContainsKey(replayInfo))
                    throw new Exception("ReplayInfo never added.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

              DSCBnReplayClient currentReplayClient = canReplayClientsDict[replayInfo];
              // Both arguments are passed as null; the returned enum, not an exception, tells
              // which failure occurred.
              DSCBnReplayClient.StartReplayResultEnum result = currentReplayClient.StartReplay(null, null);
              switch (result)
              {
                case DSCBnReplayClient.StartReplayResultEnum.OK:
                  status = true;
                  break;
                // Log-file failures carry replayInfo.ReplayLogFileFullPath into the message, which
                // shows "Unknown" if that path is null.
                case DSCBnReplayClient.StartReplayResultEnum.CAN_NOT_OPEN_LOGFILE:
                  submitMessage(MonitoringDAQMessageTypes.LOAD_LOGFILE_FAIL, replayInfo.ReplayLogFileFullPath);
                  break;
                case DSCBnReplayClient.StartReplayResultEnum.CAN_NOT_LOAD_FRAMES:
                  submitMessage(MonitoringDAQMessageTypes.LOAD_FRAMES_FAIL, replayInfo.ReplayLogFileFullPath);
                  break;
                // A core start failure and any unlisted enum value share the generic
                // START_REP_FAIL message.
                case DSCBnReplayClient.StartReplayResultEnum.REPLAY_CORE_START_FAILED:
                default:
                  submitMessage(MonitoringDAQMessageTypes.START_REP_FAIL);
                  break;
              }

            }
            catch (Exception ex)
            {
                // Exceptions from validation or from StartReplay also end as START_REP_FAIL with a
                // false result.
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.START_REP_FAIL);
            }
            finally
            {
                Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Stop the replay for one specific ReplayClient.
        /// </summary>
        /// <param name="replayInfo">The replay info file, that refers to a specific replay client</param>
        /// <returns>replay successfully stopped or not</returns>
        public bool StopReplayForClient(IBnReplay replayInfo)
        {
            bool status = false;
            try
            {
                Monitor.Enter(myLock);
                if (replayInfo == null)
                    throw new Exception("Argument ReplayInfo is null.");
                // As with starting, an unknown replay info is an error here and gives
                // STOP_REP_FAIL.
                if (!canReplayClientsDict.ContainsKey(replayInfo))
                    throw new Exception("ReplayInfo never added.");
                if (valueAccess == null)
                    throw new Exception("Value Access Service null.");

                DSCBnReplayClient currentReplayClient = canReplayClientsDict[replayInfo];
                // The client stays registered after stopping, so it can be started again or
                // removed.
                currentReplayClient.StopReplay();
                status = true;
            }
            catch (Exception ex)
            {
                logError(ex.Message);
                submitMessage(MonitoringDAQMessageTypes.STOP_REP_FAIL);
            }
            finally
            {
                 Monitor.Exit(myLock);
            }
            return status;
        }

        /// <summary>
        /// Touches no replay state and takes no lock on configuration notifications, unlike the
        /// monitoring variants, which at least wait for the lock.
        /// </summary>
        public void ReplayConfigurationChanged()
        {
        }

        /// <summary>
        /// Empty like ReplayConfigurationChanged.
        /// </summary>
        public void ReplayConfigurationChanging()
        {
        }

        #endregion

        #region IBusNavigatorScriptEngine minimal stub-implementation
        /// <summary>
        /// Stub-Implementation
        /// Create Experimental message
        /// </summary>
        /// <param name="transmitMessage">for later on use</param>
        /// <param name="startPath">for later on use</param>
        /// <param name="variablePath">for later on use</param>
        /// <returns>true</returns>
        public bool CreateExperimentalMessage(bool transmitMessage, string startPath, IBnVariable variablePath)
        {
            // Ignores its arguments and touches no field, so the result does not depend on whether
            // InitScriptEngine has run.
            return true;
        }

        /// <summary>
        /// Stub-Implementation
        /// Init Script Engine
        /// </summary>
        /// <param name="scriptEngineSettings">for later on use</param>
        /// <param name="freeRawMessageProvider">for later on use</param>
        /// <returns>true</returns>
        public bool InitScriptEngine(IBnBusNavigatorScriptEngineSettings scriptEngineSettings, IBnFreeRawMessageProvider freeRawMessageProvider)
        {
            // Neither the settings nor the provider is stored, so later script calls see no
            // configuration.
            return true;
        }

        /// <summary>
        /// Stub-Implementation
        /// Remove Experimental message
        /// </summary>
        /// <param name="variablePath">for later on use</param>
        /// <returns>true</returns>
        public bool RemoveExperimentalMessage(IBnVariable variablePath)
        {
            // Succeeds even for a message that was never created, since nothing is tracked.
            return true;
        }

        /// <summary>
        /// Stub-Implementation
        /// Set board for scripting
        /// </summary>
        /// <param name="boardName">for later on use</param>
        public void SetBoard(string boardName)
        {

        }

        /// <summary>
        /// Stub-Implementation
        /// Set connection for scripting
        /// </summary>
        /// <param name="connection">for later on use</param>
        public void SetConnection(int connection)
        {

        }
        #endregion

    }
}
