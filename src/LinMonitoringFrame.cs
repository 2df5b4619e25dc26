/*
 * Presents one LIN frame as a monitoring frame and translates its flags and enums into the
 * data-service LIN types. The base MonitoringFrame supplies the shared fields (IDs, DLC,
 * direction, timestamps, payload), and this class adds the LIN-specific views read from the
 * wrapped frame. AsDatagram builds a fresh LINDatagram on every read: a header becomes a master
 * request carrying a checksum mode and a frame status, an event becomes an event datagram carrying
 * its ID and detail, and any other type gives a default datagram.
 */
using torneTec.BusNavigator.Monitoring.DataService.Data;


using CmnDSValueAccessCore;


namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
public class LinMonitoringFrame : MonitoringFrame, torneTec.BusNavigator.Monitoring.ILinMonitoringFrame
{
  /// <summary>
  /// The same object given to the base constructor, kept here typed as ILinFrame for the LIN-only
  /// members.
  /// </summary>
  private ILinFrame frame;

  public LinMonitoringFrame(ILinFrame aFrame, double onlineTimestamp)
    : base(aFrame, onlineTimestamp)
  {
    this.frame = aFrame;
  }

  public ILinFrame LinFrame
  {
    get { return frame; }
  }


  #region torneTec.BusNavigator.Monitoring.IMonitoringFrame

  /// <summary>
  /// The explicit interface member returns the same typed datagram, boxed as object.
  /// </summary>
  object torneTec.BusNavigator.Monitoring.IMonitoringFrame.AsDatagram
  {
    get { return AsDatagram; }
  }

  #endregion // torneTec.BusNavigator.Monitoring.IMonitoringFrame

  #region torneTec.BusNavigator.Monitoring.ILinMonitoringFrame

  public LINDatagram AsDatagram
  {
    get
    {
      ChecksumMode csm = ChecksumMode.Standard;
      switch(frame.FrameType)
      {
        case eBusFrameType.LIN_HDR:
          {
            // lookup ChecksumMode according to spec v2.2, Table 5-2

            // cool table parsing algorithm... :-)
            if (this.LINChecksumEnhanced)
            {
              // The checksum mode comes from two inputs. Enhanced with Rx gives EnhancedMit,
              // enhanced otherwise gives Enhanced, classic with Rx gives StandardMit, and classic
              // otherwise gives Standard; an enhanced Tx header, for example, gives Enhanced.
              if (this.Direction == torneTec.BusNavigator.Monitoring.DataService.Data.Direction.Rx)
              {
                csm = ChecksumMode.EnhancedMit; // mixed ids
              }
              else
              {
                csm = ChecksumMode.Enhanced;
              }
            }
            else
            {
              if (this.Direction == torneTec.BusNavigator.Monitoring.DataService.Data.Direction.Rx)
              {
                csm = ChecksumMode.StandardMit;
              }
              else // standard
              {
                csm = ChecksumMode.Standard;
              }
            }

            // IDs, DLC and the ushort checksum are narrowed to byte, keeping the low 8 bits; the
            // status comes from LINFrameStatus.
            return new LINDatagram((byte)this.FrameID, (byte)this.BusID,
              (byte)this.DLC, this.Direction, this.OnlineTimestamp,
              this.ApplicationTimestamp,  this.DeltaTime,
              this.Payload, this.LINFrameStatus, LINFrameType.LINMasterRequest,
              EventID.None, EventIDDetail.None, (byte)this.LINChecksum, csm);
	        }

        case eBusFrameType.LIN_EVT:
          {
            // Event datagrams always carry Valid status and the mapped event ID and detail.
            return new LINDatagram((byte)this.FrameID, (byte)this.BusID,
              (byte)this.DLC, this.Direction, this.OnlineTimestamp,
              this.ApplicationTimestamp, this.DeltaTime,
              this.Payload, FrameStatus.Valid, LINFrameType.LINEvent,
              this.LINEventID, this.LINEventIDDetail,
              (byte)this.LINChecksum, ChecksumMode.Standard/*not relevant here*/);
          }


        // A frame that is neither a header nor an event gives a datagram built with no arguments.
        default:
          return new LINDatagram();
      }
    }
  }

  /// <summary>
  /// Types not listed map to a master request, as headers do.
  /// </summary>
  public LINFrameType FrameType
  {
    get
    {
      switch (this.frame.FrameType)
      {
        case eBusFrameType.LIN_HDR:
          return LINFrameType.LINMasterRequest;

        case eBusFrameType.LIN_EVT:
          return LINFrameType.LINEvent;

        default:
          return LINFrameType.LINMasterRequest;
      }
    }
  }

  /// <summary>
  /// Checks run in a fixed priority. A frame with both a bad checksum and a framing error, for
  /// example, reports CsumInvalid.
  /// </summary>
  public FrameStatus LINFrameStatus
  {
    get
    {
      if (!this.LINChecksumValid)
      {
        return FrameStatus.CsumInvalid;
      }
      if (this.LINSlaveNotResponding)
      {
        return FrameStatus.NoResponse;
      }
      if (this.LINDataLost)
      {
        return FrameStatus.DataLoss;
      }
      if (this.LINFramingError)
      {
        return FrameStatus.FramingError;
      }
      return FrameStatus.Valid;
    }
  }

  public ushort LINChecksum
  {
    get { return frame.LINChecksum; }
  }

  public bool LINChecksumEnhanced
  {
    get { return frame.LINChecksumEnhanced; }
  }

  public bool LINChecksumValid
  {
    get { return frame.LINChecksumValid; }
  }

  public bool LINSlaveNotResponding
  {
    get { return frame.LINSlaveNotResponding; }
  }

  public bool LINDataLost
  {
    get { return frame.LINDataLost; }
  }

  public bool LINFramingError
  {
    get { return frame.LINFramingError; }
  }

  /// <summary>
  /// Event IDs not listed map to None.
  /// </summary>
  public EventID LINEventID
  {
    get
    {
      switch (this.frame.LINEventID)
      {
        case eLinEventID.ERROR:
          return EventID.Error;

        case eLinEventID.SYNCH_BREAK:
          return EventID.SynchBreak;

        case eLinEventID.SYNCH:
          return EventID.Synch;

        case eLinEventID.SLEEP_MODE:
          return EventID.SleepMode;

        case eLinEventID.WAKEUP_SIGNAL:
          return EventID.WakeupSignal;

        default:
          return EventID.None;
      }
    }
  }

  public EventIDDetail LINEventIDDetail
  {
    get
    {
      switch (this.frame.LINEventSubID)
      {
        // NO_RESPONSE leaves the switch and ends at None, the same as any value not listed.
        case eLinEventSubID.NO_RESPONSE:
          break;

        case eLinEventSubID.DATA_LOST:
          return EventIDDetail.DataLost;

        case eLinEventSubID.IDLE:
          return EventIDDetail.Idle;

        case eLinEventSubID.BIT:
          return EventIDDetail.BitError;

        case eLinEventSubID.SYNC_BYTE:
          return EventIDDetail.SyncByteError;

        case eLinEventSubID.PARITY:
          return EventIDDetail.ParityError;

        case eLinEventSubID.FRAMING:
          return EventIDDetail.FramingError;

        case eLinEventSubID.RXTX:
          return EventIDDetail.RXTX;

        case eLinEventSubID.CHECKSUM:
          return EventIDDetail.ChecksumError;

        case eLinEventSubID.BREAK:
          return EventIDDetail.BreakError;

        case eLinEventSubID.TIMEOUT:
          return EventIDDetail.Timeout;
      }

      return EventIDDetail.None;
    }
  }

  #endregion

}


}
