// Stands in for the host's monitoring data service library, which is not available here: the
// datagrams handed to monitoring clients keep what they are built with.
namespace torneTec.BusNavigator.Monitoring.DataService.Data
{
    public enum Direction
    {
        NotAssigned,
        ANY,
        Rx,
        Tx,
        TxRq
    }

    public enum IdFormat
    {
        Standard,
        Extended
    }

    public enum CANFrameType
    {
        DataFrame,
        ErrorFrame,
        RemoteErrorFrame
    }

    public enum BusStatus
    {
        CanBusStatusInvalid,
        ErrorActive,
        ErrorWarning,
        ErrorPassive,
        BusOff
    }

    public enum FLXMessageStatus
    {
        StatusInvalid,
        Valid,
        CodingError,
        ChannelIdle,
        NotReceived
    }

    public enum ChecksumMode
    {
        Standard,
        Enhanced,
        StandardMit,
        EnhancedMit
    }

    public enum FrameStatus
    {
        Valid,
        CsumInvalid,
        NoResponse,
        DataLoss,
        FramingError
    }

    public enum LINFrameType
    {
        LINMasterRequest,
        LINEvent
    }

    public enum EventID
    {
        None,
        Error,
        SynchBreak,
        Synch,
        SleepMode,
        WakeupSignal
    }

    public enum EventIDDetail
    {
        None,
        DataLost,
        Idle,
        BitError,
        SyncByteError,
        ParityError,
        FramingError,
        RXTX,
        ChecksumError,
        BreakError,
        Timeout
    }

    /// <summary>
    /// What every datagram carries.
    /// </summary>
    public abstract class Datagram
    {
        protected Datagram()
        {
        }

        protected Datagram(Direction direction, double onlineTimestamp, double applicationTimestamp, double deltaTime, byte[] payload)
        {
            Direction = direction;
            OnlineTimestamp = onlineTimestamp;
            ApplicationTimestamp = applicationTimestamp;
            DeltaTime = deltaTime;
            Payload = payload;
        }

        public Direction Direction { get; private set; }
        public double OnlineTimestamp { get; private set; }
        public double ApplicationTimestamp { get; private set; }
        public double DeltaTime { get; private set; }
        public byte[] Payload { get; private set; }
    }

    public class CANDatagram : Datagram
    {
        public CANDatagram()
        {
        }

        public CANDatagram(uint id, IdFormat idFormat, byte busId, byte dlc, Direction direction, double onlineTimestamp,
            double applicationTimestamp, double deltaTime, byte[] payload, BusStatus busStatus, CANFrameType frameType)
            : base(direction, onlineTimestamp, applicationTimestamp, deltaTime, payload)
        {
            Id = id;
            IdFormat = idFormat;
            BusId = busId;
            Dlc = dlc;
            BusStatus = busStatus;
            FrameType = frameType;
        }

        public uint Id { get; private set; }
        public IdFormat IdFormat { get; private set; }
        public byte BusId { get; private set; }
        public byte Dlc { get; private set; }
        public BusStatus BusStatus { get; private set; }
        public CANFrameType FrameType { get; private set; }
    }

    public class LINDatagram : Datagram
    {
        public LINDatagram()
        {
        }

        public LINDatagram(byte id, byte busId, byte dlc, Direction direction, double onlineTimestamp,
            double applicationTimestamp, double deltaTime, byte[] payload, FrameStatus frameStatus, LINFrameType frameType,
            EventID eventId, EventIDDetail eventIdDetail, byte checksum, ChecksumMode checksumMode)
            : base(direction, onlineTimestamp, applicationTimestamp, deltaTime, payload)
        {
            Id = id;
            BusId = busId;
            Dlc = dlc;
            FrameStatus = frameStatus;
            FrameType = frameType;
            EventId = eventId;
            EventIdDetail = eventIdDetail;
            Checksum = checksum;
            ChecksumMode = checksumMode;
        }

        public byte Id { get; private set; }
        public byte BusId { get; private set; }
        public byte Dlc { get; private set; }
        public FrameStatus FrameStatus { get; private set; }
        public LINFrameType FrameType { get; private set; }
        public EventID EventId { get; private set; }
        public EventIDDetail EventIdDetail { get; private set; }
        public byte Checksum { get; private set; }
        public ChecksumMode ChecksumMode { get; private set; }
    }

    public class FLXDatagram : Datagram
    {
        public FLXDatagram(ushort id, byte busId, byte dlc, Direction direction, double onlineTimestamp,
            double applicationTimestamp, double deltaTime, byte[] payload, bool isChannelA, bool isPayloadPreambleSet,
            bool isNullFrame, bool isSyncFrame, bool isStartupFrame, ushort headerCRC, byte cycleCount,
            bool isMessageStatusSupported, FLXMessageStatus messageStatus)
            : base(direction, onlineTimestamp, applicationTimestamp, deltaTime, payload)
        {
            Id = id;
            BusId = busId;
            Dlc = dlc;
            IsChannelA = isChannelA;
            IsPayloadPreambleSet = isPayloadPreambleSet;
            IsNullFrame = isNullFrame;
            IsSyncFrame = isSyncFrame;
            IsStartupFrame = isStartupFrame;
            HeaderCRC = headerCRC;
            CycleCount = cycleCount;
            IsMessageStatusSupported = isMessageStatusSupported;
            MessageStatus = messageStatus;
        }

        public ushort Id { get; private set; }
        public byte BusId { get; private set; }
        public byte Dlc { get; private set; }
        public bool IsChannelA { get; private set; }
        public bool IsPayloadPreambleSet { get; private set; }
        public bool IsNullFrame { get; private set; }
        public bool IsSyncFrame { get; private set; }
        public bool IsStartupFrame { get; private set; }
        public ushort HeaderCRC { get; private set; }
        public byte CycleCount { get; private set; }
        public bool IsMessageStatusSupported { get; private set; }
        public FLXMessageStatus MessageStatus { get; private set; }
    }
}
