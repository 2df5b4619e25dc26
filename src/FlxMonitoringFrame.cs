/*
 * Wraps a FlexRay bus frame as a monitoring frame and turns it into an FLXDatagram. Common fields
 * come from the MonitoringFrame base. The FlexRay-specific flags, header CRC, cycle count and
 * message status are read live from the wrapped frame, so every property reflects the frame's
 * current values.
 */
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.BusNavigator.BusNavigatorCommonTypes;
using CmnDSValueAccessCore;
using BusNavigatorInterfaces;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public class FlxMonitoringFrame : MonitoringFrame, IMonitoringFrame, IFlxMonitoringFrame
    {
        /// <summary>
        /// The same object the base class holds, typed as IFlxFrame to reach FlexRay-only members.
        /// </summary>
        private IFlxFrame frame;

        public FlxMonitoringFrame(IFlxFrame aFrame, double onlineTimestamp)
            : base(aFrame, onlineTimestamp)
        {
            this.frame = aFrame;
        }
        public IFlxFrame FlxFrame { get { return this.frame; } }

        /// <summary>
        /// Re-implements the interface member so calls through IMonitoringFrame return the typed
        /// datagram instead of reaching the base property, which throws.
        /// </summary>
        object Monitoring.IMonitoringFrame.AsDatagram { get { return this.AsDatagram; } }

        /// <summary>
        /// Builds a new datagram on each read. FrameID is cast to ushort and BusID and DLC to byte,
        /// so only their low 16 and 8 bits are kept.
        /// </summary>
        public FLXDatagram AsDatagram
        {
            get
            {
                return new FLXDatagram((ushort)this.FrameID, (byte)this.BusID, (byte)this.DLC,
                    this.Direction, this.OnlineTimestamp, this.ApplicationTimestamp, this.DeltaTime,
                    this.Payload, this.IsChannelA, this.IsPayloadPreambleSet, this.IsNullFrame,
                    this.IsSyncFrame, this.IsStartupFrame, this.HeaderCRC, this.CycleCount,
                    this.IsMessageStatusSupported, this.MessageStatus);
            }
        }

        /// <summary>
        /// Each of the following properties forwards directly to the wrapped frame without caching.
        /// </summary>
        public byte CycleCount
        {
            get { return this.frame.CycleCount; }
        }
        public bool IsChannelA
        {
            get { return this.frame.IsChannelA; }
        }
        public ushort HeaderCRC
        {
            get { return this.frame.HeaderCRC; }
        }
        public bool IsStartupFrame
        {
            get { return this.frame.IsStartupFrame; }
        }
        public bool IsSyncFrame
        {
            get { return this.frame.IsSyncFrame; }
        }
        public bool IsNullFrame
        {
            get { return this.frame.IsNullFrame; }
        }
        public bool IsPayloadPreambleSet
        {
            get { return this.frame.IsPayloadPreambleSet; }
        }
        public bool IsMessageStatusSupported
        {
            get { return this.frame.IsMessageStatusSupported; }
        }
        /// <summary>
        /// Maps the bus message status to the data service enum; FLX_MESSAGE_STATUS_INVALID and any
        /// unlisted value both give StatusInvalid.
        /// </summary>
        public torneTec.BusNavigator.Monitoring.DataService.Data.FLXMessageStatus MessageStatus
        {
            get
            {
                switch (this.frame.MessageStatus)
                {
                    case eMessageStatus.FLX_MESSAGE_CODING_ERROR:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.FLXMessageStatus.CodingError;
                    case eMessageStatus.FLX_MESSAGE_CHANNEL_IDLE:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.FLXMessageStatus.ChannelIdle;
                    case eMessageStatus.FLX_MESSAGE_VALID:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.FLXMessageStatus.Valid;
                    case eMessageStatus.FLX_MESSAGE_NOT_RECEIVED:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.FLXMessageStatus.NotReceived;
                    case eMessageStatus.FLX_MESSAGE_STATUS_INVALID:
                    default:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.FLXMessageStatus.StatusInvalid;
                }
            }
        }
    }
}
