// Stands in for the platform's value access core library, which is not available here: the bus
// frame interfaces, the DAQ buffer interface with its clock conversions, and the timer.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace CmnDSValueAccessCore
{
    public enum eBusType
    {
        BT_CAN,
        BT_LIN,
        BT_FLX
    }

    /// <summary>
    /// Monitoring reads DirRx, DirTx and DirTxRq; the replay writes RX, TX and BOTH.
    /// </summary>
    public enum eDirection
    {
        DirRx,
        DirTx,
        DirTxRq,
        BOTH,
        RX = DirRx,
        TX = DirTx
    }

    public enum eBusFrameType
    {
        CanFrame,
        CanFDFrame,
        RemoteFrame,
        ErrorFrame,
        ErrorFrameRx,
        CAN_ID_STANDARD,
        CAN_ID_EXTENDED,
        LIN_HDR,
        LIN_EVT
    }

    public enum eCanBusStatus
    {
        CanBusStatusInvalid,
        ErrorActive,
        ErrorWarning,
        ErrorPassive,
        BusOff
    }

    public enum eMessageStatus
    {
        FLX_MESSAGE_STATUS_INVALID,
        FLX_MESSAGE_VALID,
        FLX_MESSAGE_CODING_ERROR,
        FLX_MESSAGE_CHANNEL_IDLE,
        FLX_MESSAGE_NOT_RECEIVED
    }

    public enum eLinEventID
    {
        ERROR,
        SYNCH_BREAK,
        SYNCH,
        SLEEP_MODE,
        WAKEUP_SIGNAL
    }

    public enum eLinEventSubID
    {
        NO_RESPONSE,
        DATA_LOST,
        IDLE,
        BIT,
        SYNC_BYTE,
        PARITY,
        FRAMING,
        RXTX,
        CHECKSUM,
        BREAK,
        TIMEOUT
    }

    public interface IBusFrame
    {
        double ApplicationTimestamp { get; }
        UInt32 BusID { get; }
        UInt16 DLC { get; }
        double DeltaTime { get; set; }
        eDirection Direction { get; }
        int FrameID { get; }
        eBusFrameType FrameType { get; }
        byte[] Payload { get; }
        string UniqueID { get; }
    }

    public interface ICanFrame : IBusFrame
    {
        eCanBusStatus CANBusStatus { get; }
    }

    public interface ILinFrame : IBusFrame
    {
        ushort LINChecksum { get; }
        bool LINChecksumEnhanced { get; }
        bool LINChecksumValid { get; }
        bool LINSlaveNotResponding { get; }
        bool LINDataLost { get; }
        bool LINFramingError { get; }
        eLinEventID LINEventID { get; }
        eLinEventSubID LINEventSubID { get; }
    }

    public interface IFlxFrame : IBusFrame
    {
        byte CycleCount { get; }
        bool IsChannelA { get; }
        ushort HeaderCRC { get; }
        bool IsStartupFrame { get; }
        bool IsSyncFrame { get; }
        bool IsNullFrame { get; }
        bool IsPayloadPreambleSet { get; }
        bool IsMessageStatusSupported { get; }
        eMessageStatus MessageStatus { get; }
    }

    /// <summary>
    /// A moment as performance counter ticks and as DateTime.
    /// </summary>
    public class BusDaqTimestamp
    {
        public BusDaqTimestamp(Int64 perfT, DateTime dateTime)
        {
            PerfT = perfT;
            DateTime = dateTime;
        }

        public Int64 PerfT { get; private set; }
        public DateTime DateTime { get; private set; }
    }

    /// <summary>
    /// When the platform went online and off, and when its DAQ started and stopped.
    /// </summary>
    public class BusDaqEvents
    {
        public BusDaqEvents(BusDaqTimestamp onlineStart)
        {
            OnlineStartTimestamp = onlineStart;
            OnlineStopTimestamp = new BusDaqTimestamp(-1, DateTime.MinValue);
            DaqStartPerfTs = new List<Int64>();
            DaqStartDateTimes = new List<DateTime>();
            DaqStopPerfTs = new List<Int64>();
        }

        public BusDaqTimestamp OnlineStartTimestamp { get; private set; }
        public BusDaqTimestamp OnlineStopTimestamp { get; private set; }
        public List<Int64> DaqStartPerfTs { get; private set; }
        public List<DateTime> DaqStartDateTimes { get; private set; }
        public List<Int64> DaqStopPerfTs { get; private set; }
    }

    /// <summary>
    /// One DAQ buffer of a monitoring service, with the platform's clock conversions. Online and
    /// DAQ timestamps are performance counter ticks since online start and since the last DAQ start.
    /// </summary>
    public interface IBusDAQRawDataAccess
    {
        String PlatformTypeDescription { get; }
        eBusType BusType { get; }
        BusDaqEvents BusDaqEvents { get; }
        Int64 CapturePoint_PerfT { get; }
        Int64 TransportDelayMax_PerfT { get; }
        UInt32 NumMessages();
        ICanFrame GetCanFrame(UInt32 index, ref double onlineTSec);
        ILinFrame GetLinFrame(UInt32 index, ref double onlineTSec);
        IFlxFrame GetFlxFrame(UInt32 index, ref double onlineTSec);
        Double TSecFromI64(Int64 ts);
        Int64 I64FromTSec(Double tsec);
        DateTime DateTime_TS(Int64 pcOnlineT);
        Int64 Now_PCOnlineTS();
        Int64 Now_PCDaqTS();
        Int64 PCOnlineTSFromPerfT(Int64 perfT);
        Int64 PCDaq_TS(Int64 pcOnlineT);
    }

    public class CPrecisionTimer
    {
        public Int64 NowHighResTicks()
        {
            return Stopwatch.GetTimestamp();
        }
    }
}
