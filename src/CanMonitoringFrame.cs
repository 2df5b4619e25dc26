/*
 * Wraps a CAN bus frame as a monitoring frame and turns it into a CANDatagram for the data
 * service. Shared fields such as timestamps, bus ID, DLC, direction and payload come from the
 * MonitoringFrame base; the CAN frame type and CAN bus status are read here from the same frame
 * object. The datagram's frame ID, ID format and status depend on the frame type.
 */
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.BusNavigator.BusNavigatorCommonTypes;
using CmnDSValueAccessCore;
using torneTec.CmnDSValueAccess;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public class CanMonitoringFrame : MonitoringFrame, IMonitoringFrame, ICanMonitoringFrame
    {
        /// <summary>
        /// Holds the same object passed to the base constructor, typed as ICanFrame so CAN-only
        /// members like CANBusStatus can be read.
        /// </summary>
        private ICanFrame frame;

        public CanMonitoringFrame(ICanFrame aFrame, double onlineTimestamp) : base(aFrame, onlineTimestamp)
        {
            this.frame = aFrame;
        }

        public ICanFrame CanFrame
        {
            get { return this.frame; }
        }

        /// <summary>
        /// Re-implements the interface member so a call through IMonitoringFrame gets the
        /// CANDatagram; the base class's public AsDatagram throws NotSupportedException, and a
        /// caller holding a MonitoringFrame reference still reaches that one.
        /// </summary>
        object IMonitoringFrame.AsDatagram
        {
            get { return this.AsDatagram; }
        }

        /// <summary>
        /// Builds a new datagram on every read, so repeated reads see the current DeltaTime and
        /// OnlineTimestamp.
        /// </summary>
        public CANDatagram AsDatagram
        {
            get
            {
                // The ID format is Extended only for CanFDFrame; every other type, including
                // RemoteFrame, uses Standard.
                IdFormat idFmt = torneTec.BusNavigator.Monitoring.DataService.Data.IdFormat.Standard;
                if (this.frame.FrameType == eBusFrameType.CanFDFrame)
                {
                    idFmt = torneTec.BusNavigator.Monitoring.DataService.Data.IdFormat.Extended;
                }

                switch(this.frame.FrameType) 
                {
                case eBusFrameType.ErrorFrame:
                    // A local error frame carries a fixed helper ID instead of its FrameID and is
                    // the only case that passes the mapped CANBusStatus; the others pass 0.
                    return new CANDatagram((uint)LogFileHelper.MagicFrameIdForCANBusStatusFrame, idFmt, (byte)this.BusID, (byte)this.DLC,
                        this.Direction, this.OnlineTimestamp, this.ApplicationTimestamp, this.DeltaTime,
                        this.Payload, this.CANBusStatus, CANFrameType.ErrorFrame);
                case eBusFrameType.ErrorFrameRx:
                    // A received error frame carries a different fixed helper ID and is labelled
                    // RemoteErrorFrame.
                    return new CANDatagram((uint)LogFileHelper.MagicFrameIdForCANErrorFrame, idFmt, (byte)this.BusID, (byte)this.DLC,
                        this.Direction, this.OnlineTimestamp, this.ApplicationTimestamp, this.DeltaTime,
                        this.Payload, 0, CANFrameType.RemoteErrorFrame);
                case eBusFrameType.CanFrame:                
                case eBusFrameType.CanFDFrame:
                case eBusFrameType.RemoteFrame:
                    // Data, CAN FD and remote frames all map to DataFrame with the real FrameID;
                    // the byte casts keep only the low 8 bits of BusID and DLC.
                    return new CANDatagram((uint)this.FrameID, idFmt, (byte)this.BusID, (byte)this.DLC,
                        this.Direction, this.OnlineTimestamp, this.ApplicationTimestamp, this.DeltaTime,
                        this.Payload, 0, CANFrameType.DataFrame);
                default:
                    // Frame types not listed produce an empty datagram from the parameterless
                    // constructor.
                    return new CANDatagram();
                }
            }
        }
        /// <summary>
        /// Maps the bus's CAN status enum to the data service enum; CanBusStatusInvalid and any
        /// unlisted value both give CanBusStatusInvalid.
        /// </summary>
        public torneTec.BusNavigator.Monitoring.DataService.Data.BusStatus CANBusStatus
        {
            get
            {
                switch (this.frame.CANBusStatus)
                {
                    case eCanBusStatus.BusOff:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.BusStatus.BusOff;
                    case eCanBusStatus.ErrorActive:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.BusStatus.ErrorActive;
                    case eCanBusStatus.ErrorPassive:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.BusStatus.ErrorPassive;
                    case eCanBusStatus.ErrorWarning:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.BusStatus.ErrorWarning;
                    case eCanBusStatus.CanBusStatusInvalid:
                    default:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.BusStatus.CanBusStatusInvalid;
                }
            }
        }

        /// <summary>
        /// Uses the same grouping as AsDatagram, except that unlisted frame types report DataFrame
        /// here, while AsDatagram returns an empty datagram for them.
        /// </summary>
        public torneTec.BusNavigator.Monitoring.DataService.Data.CANFrameType FrameType
        {
            get
            {
                switch(this.frame.FrameType) 
                {
                case eBusFrameType.ErrorFrame:
                    return CANFrameType.ErrorFrame;
                case eBusFrameType.ErrorFrameRx:
                    return CANFrameType.RemoteErrorFrame;
                case eBusFrameType.CanFrame:                
                case eBusFrameType.CanFDFrame:
                case eBusFrameType.RemoteFrame:
                    return CANFrameType.DataFrame;
                default:
                    return CANFrameType.DataFrame;
                }
            }
        }
    }
}
