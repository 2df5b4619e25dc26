// Stands in for the host's interface libraries, which are not available here: the interfaces
// through which the host calls this module and hands it clients and configurations.
using System;
using System.Collections.Generic;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Monitoring;
using CmnDSValueAccessCore;

namespace torneTec.BusNavigator.BusNavigatorInterfaces
{
    public interface IBusNavigatorMonitoringDAQ
    {
        string PlatformName { get; set; }
        bool AddMonitoringClient(IBnMonitoringConfig monitoringConfig, IBnMonitoringClient monitoringClient);
        bool RemoveMonitoringClient(IBnMonitoringClient monitoringClient);
        bool StartMonitoring(IBnMonitoringClient monitoringClient, IBnMonitoringInfos monitoringPassInfos, IBnMonitoringInfos monitoringBlockInfos);
        bool StopMonitoring(IBnMonitoringClient monitoringClient);
        bool AddReplayClient(IBnReplay replayInfo);
        bool RemoveReplayClient(IBnReplay replayInfo);
        int RunningReplayClients { get; }
        bool UpdateReplayClient(IBnReplay replayInfo, ReplayClientUpdateType updateType);
        bool StartReplayForClient(IBnReplay replayInfo);
        bool StopReplayForClient(IBnReplay replayInfo);
    }

    public interface IBnVariable
    {
    }

    public interface IBnBusNavigatorScriptEngineSettings
    {
    }

    public interface IBnFreeRawMessageProvider
    {
    }

    public interface IBnBusNavigatorScriptEngine
    {
        bool CreateExperimentalMessage(bool transmitMessage, string startPath, IBnVariable variablePath);
        bool InitScriptEngine(IBnBusNavigatorScriptEngineSettings scriptEngineSettings, IBnFreeRawMessageProvider freeRawMessageProvider);
        bool RemoveExperimentalMessage(IBnVariable variablePath);
        void SetBoard(string boardName);
        void SetConnection(int connection);
    }
}

namespace BusNavigatorInterfaces
{
    public interface IFlxMonitoringFrame : IMonitoringFrame
    {
    }
}

namespace torneTec.BusNavigator.Internal
{
    /// <summary>
    /// The host's notifications around configuration changes.
    /// </summary>
    public interface IBnDAQMonitoring
    {
        void MonitoringConfigurationChanging();
        void MonitoringConfigurationChanged();
        void ReplayConfigurationChanging();
        void ReplayConfigurationChanged();
    }

    /// <summary>
    /// Implemented by the host's monitoring views: receives the time-sorted frames and events.
    /// </summary>
    public interface IBnMonitoringClient
    {
        void OnNewMessages(ITimeSortedLinkedList messages, IMonitoringTimestampConversions timestampConversions);
    }

    public interface IBnMonitoringConfig
    {
        BusType BusType { get; }
        uint HostServiceId { get; }
        uint MonitoringID { get; }
        uint MonitoringService { get; }
        uint MonitoringData1 { get; }
        uint MonitoringData2 { get; }
        IEnumerable<string> ControllerEnablePath { get; }
    }

    public interface IBnMonitoringInfo
    {
        Direction MsgDirection { get; }
        uint UniqueID { get; }
        int MinId { get; }
        int MaxId { get; }
    }

    public interface IBnMonitoringInfos : IEnumerable<IBnMonitoringInfo>
    {
    }

    public enum MonitoringEventType
    {
        RealTimeStarted,
        RealTimeStopped
    }

    public interface IMonitoringEvent : ITimeStamp
    {
        MonitoringEventType EventType { get; }
        double OnlineTimestamp { get; }
    }

    public interface IMonitoringEvents
    {
        List<IMonitoringEvent> TryAddEvents(IMonitoringTimestampConversions timestampConversions);
        IMonitoringEvent IncludesEvent(MonitoringEventType eventType);
    }

    public interface IMonitoringTimestampConversions
    {
        Int64 Now_PCMonTS();
        IMonitoringEvents MonitoringEvents { get; set; }
        BusType BusType { get; }
        String PlatformTypeDescription { get; }
        Double TSecFromI64(Int64 ts);
        Int64 I64FromTSec(Double tsec);
        DateTime DateTimeFromPCOnlineTS(Int64 pcOnlineT);
        DateTime OnlineStart_DateTime { get; }
        Int64 OnlineStart_PerfT { get; }
        List<Int64> DaqStart_PerfT { get; }
        List<DateTime> DaqStart_DateTimes { get; }
        Int64 MonitoringCreate_PerfT { get; set; }
        Int64 MonitoringStart_PerfT { get; set; }
        Int64 MonitoringStop_PerfT { get; set; }
        Int64 OnlineStop_PerfT { get; }
        List<Int64> DaqStop_PerfT { get; }
        Int64 Now_PCDaqTS();
        Int64 Now_PCOnlineTS();
        Int64 PCOnlineTSFromPerfT(Int64 perfT);
        Int64 PCDaqTSFromPCOnlineTS(Int64 pcOnlineT);
        Int64 PCMonTSFromPCOnlineTS(Int64 pcOnlineT);
    }
}

namespace torneTec.BusNavigator.Diagnostics
{
    public interface IBnValueChangedReceiver
    {
        void OnValueChanged(Object value, String variablePath);
    }
}

namespace torneTec.BusNavigator.Interfaces
{
    /// <summary>
    /// Watches a monitoring service of the platform; the platform hands it each DAQ buffer.
    /// </summary>
    public interface IBusDAQReceiver
    {
        void NewBusDAQData(List<IBusDAQRawDataAccess> busData);
    }
}
