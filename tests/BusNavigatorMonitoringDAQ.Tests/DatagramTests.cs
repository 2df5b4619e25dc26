using CmnDSValueAccessCore;
using torneTec.BusNavigator.BusNavigatorCommonTypes;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.CmnDSValueAccess;
using Xunit;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Tests
{
    public class DatagramTests
    {
        /// <summary>
        /// The status defaults to CanBusStatusInvalid, so only the error-frame cases below set a
        /// bus status.
        /// </summary>
        private static CANDatagram CanDatagram(eBusFrameType type, eCanBusStatus status = eCanBusStatus.CanBusStatusInvalid)
        {
            DSCCanFrame frame = Host.Can(3, 0x123, 1.5, eDirection.DirTx, type);
            frame.CANBusStatus = status;
            // The 2.5 passed here is expected back as the datagram's OnlineTimestamp, apart from
            // the 1.5 application timestamp given to Host.Can.
            return (CANDatagram)((IMonitoringFrame)new CanMonitoringFrame(frame, 2.5)).AsDatagram;
        }

        [Fact]
        public void CanFramesGiveDataErrorAndEmptyDatagrams()
        {
            CANDatagram data = CanDatagram(eBusFrameType.CanFrame);
            // The arrays compare boxed values with Equals, so each expected value must have the
            // field's exact type, such as 0x123u and (byte)3; a boxed int never equals a boxed
            // uint.
            Assert.Equal(new object[] { 0x123u, IdFormat.Standard, (byte)3, (byte)2, Direction.Tx, 2.5, 1.5, CANFrameType.DataFrame, BusStatus.CanBusStatusInvalid },
                new object[] { data.Id, data.IdFormat, data.BusId, data.Dlc, data.Direction, data.OnlineTimestamp, data.ApplicationTimestamp, data.FrameType, data.BusStatus });
            Assert.Equal(0x23, data.Payload[0]);
            // With the same frame id 0x123, a CanFDFrame is expected to report the extended id
            // format.
            Assert.Equal(IdFormat.Extended, CanDatagram(eBusFrameType.CanFDFrame).IdFormat);

            // An ErrorFrame is expected to become a frame with the bus-status magic id that keeps
            // the frame's ErrorPassive status.
            CANDatagram status = CanDatagram(eBusFrameType.ErrorFrame, eCanBusStatus.ErrorPassive);
            Assert.Equal((uint)LogFileHelper.MagicFrameIdForCANBusStatusFrame, status.Id);
            Assert.Equal(BusStatus.ErrorPassive, status.BusStatus);
            Assert.Equal(CANFrameType.ErrorFrame, status.FrameType);

            // An ErrorFrameRx gets the error-frame magic id and the RemoteErrorFrame type, and its
            // BusOff status is expected to be dropped to CanBusStatusInvalid.
            CANDatagram error = CanDatagram(eBusFrameType.ErrorFrameRx, eCanBusStatus.BusOff);
            Assert.Equal((uint)LogFileHelper.MagicFrameIdForCANErrorFrame, error.Id);
            Assert.Equal(BusStatus.CanBusStatusInvalid, error.BusStatus);
            Assert.Equal(CANFrameType.RemoteErrorFrame, error.FrameType);

            // CAN_ID_STANDARD is expected to give a datagram without payload.
            Assert.Null(CanDatagram(eBusFrameType.CAN_ID_STANDARD).Payload);
        }

        private static LINDatagram LinDatagram(DSCLinFrame frame)
        {
            // Bus 2 and id 0x21 are set on every LIN frame, so that the header case below can
            // check both.
            frame.BusID = 2;
            frame.FrameID = 0x21;
            return (LINDatagram)((IMonitoringFrame)new LinMonitoringFrame(frame, 1.0)).AsDatagram;
        }

        [Fact]
        public void LinHeadersGetChecksumModeAndStatusInOrder()
        {
            // Receive headers are expected to get the Mit modes and transmit headers the plain
            // ones, and LINChecksumEnhanced picks enhanced over standard in each direction.
            Assert.Equal(ChecksumMode.EnhancedMit, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, Direction = eDirection.DirRx, LINChecksumEnhanced = true, LINChecksumValid = true }).ChecksumMode);
            Assert.Equal(ChecksumMode.StandardMit, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, Direction = eDirection.DirRx }).ChecksumMode);
            Assert.Equal(ChecksumMode.Enhanced, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, Direction = eDirection.DirTx, LINChecksumEnhanced = true }).ChecksumMode);
            Assert.Equal(ChecksumMode.Standard, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, Direction = eDirection.DirTx }).ChecksumMode);

            // Direction is left at DirRx, the enum's first member, so this valid received header
            // is expected to be a LINMasterRequest with its checksum 0x5A.
            LINDatagram header = LinDatagram(new DSCLinFrame(1) { FrameType = eBusFrameType.LIN_HDR, LINChecksumValid = true, LINChecksum = 0x5A });
            Assert.Equal(new object[] { (byte)0x21, (byte)2, FrameStatus.Valid, LINFrameType.LINMasterRequest, (byte)0x5A },
                new object[] { header.Id, header.BusId, header.FrameStatus, header.FrameType, header.Checksum });

            // The status follows an order. An invalid checksum wins over a slave that does not
            // respond. With a valid checksum, no response wins over data loss, and data loss wins
            // over a framing error.
            Assert.Equal(FrameStatus.CsumInvalid, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, LINSlaveNotResponding = true }).FrameStatus);
            Assert.Equal(FrameStatus.NoResponse, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, LINChecksumValid = true, LINSlaveNotResponding = true, LINDataLost = true }).FrameStatus);
            Assert.Equal(FrameStatus.DataLoss, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, LINChecksumValid = true, LINDataLost = true, LINFramingError = true }).FrameStatus);
            Assert.Equal(FrameStatus.FramingError, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_HDR, LINChecksumValid = true, LINFramingError = true }).FrameStatus);
        }

        [Fact]
        public void LinEventsGetTheirIdsAndOtherFramesAnEmptyDatagram()
        {
            // The event keeps status Valid although LINChecksumValid is false, and the event id
            // and sub id map to WakeupSignal and Timeout.
            LINDatagram wakeup = LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_EVT, LINEventID = eLinEventID.WAKEUP_SIGNAL, LINEventSubID = eLinEventSubID.TIMEOUT });
            Assert.Equal(new object[] { LINFrameType.LINEvent, EventID.WakeupSignal, EventIDDetail.Timeout, FrameStatus.Valid },
                new object[] { wakeup.FrameType, wakeup.EventId, wakeup.EventIdDetail, wakeup.FrameStatus });
            // The NO_RESPONSE sub id is expected to map to EventIDDetail.None.
            Assert.Equal(EventIDDetail.None, LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.LIN_EVT, LINEventSubID = eLinEventSubID.NO_RESPONSE }).EventIdDetail);
            // A LIN frame with a CAN frame type is expected to give a datagram without payload.
            Assert.Null(LinDatagram(new DSCLinFrame(0) { FrameType = eBusFrameType.CanFrame }).Payload);
        }

        [Fact]
        public void FlexRayFramesGiveTheirDatagram()
        {
            // IsStartupFrame is left false, so the expected array checks that an unset flag stays
            // false beside the set ones.
            DSCFlxFrame frame = new DSCFlxFrame(4) { BusID = 1, FrameID = 0x3F, DLC = 4, Direction = eDirection.DirTx, CycleCount = 7, IsChannelA = true, HeaderCRC = 0x1AB, IsSyncFrame = true, IsMessageStatusSupported = true, MessageStatus = eMessageStatus.FLX_MESSAGE_CHANNEL_IDLE };
            FLXDatagram datagram = (FLXDatagram)((IMonitoringFrame)new FlxMonitoringFrame(frame, 3.0)).AsDatagram;
            Assert.Equal(new object[] { (ushort)0x3F, (byte)1, (byte)4, Direction.Tx, 3.0, (byte)7, true, (ushort)0x1AB, true, false, true, FLXMessageStatus.ChannelIdle },
                new object[] { datagram.Id, datagram.BusId, datagram.Dlc, datagram.Direction, datagram.OnlineTimestamp, datagram.CycleCount, datagram.IsChannelA, datagram.HeaderCRC, datagram.IsSyncFrame, datagram.IsStartupFrame, datagram.IsMessageStatusSupported, datagram.MessageStatus });
        }
    }
}
