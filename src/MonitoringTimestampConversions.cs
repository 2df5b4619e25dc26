/*
 * Converts between time bases for monitoring: raw performance-counter ticks, PC online timestamps,
 * PC DAQ timestamps and monitoring-relative timestamps. Most conversions and online or DAQ start
 * and stop marks are read live from the raw data source. The create, start and stop ticks of
 * monitoring itself are kept here, start at -1, and are set by callers. MonitoringStart_PerfT must
 * be set before the monitoring-relative conversions return anything but -1. It also lets a
 * monitoring events object add events using these conversions.
 */
using System;
using System.Collections.Generic;
using torneTec.BusNavigator.Automation;
using torneTec.CmnDSValueAccess;
using torneTec.BusNavigator.Internal;
using CmnDSValueAccessCore;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public class MonitoringTimestampConversions : IMonitoringTimestampConversions
    {
        /// <summary>
        /// Can be replaced through the MonitoringEvents property after construction.
        /// </summary>
        private IMonitoringEvents monitoringEvents = null;

        private readonly BusType busType;
        private readonly IBusDAQRawDataAccess source = null;
        private readonly CPrecisionTimer perfTimer = new CPrecisionTimer();
        /// <summary>
        /// Each of the three monitoring marks uses -1 to mean not yet set.
        /// </summary>
        private Int64 monitoringCreate_PerfT = -1;
        private Int64 monitoringStart_PerfT = -1;
        private Int64 monitoringStop_PerfT = -1;

        public MonitoringTimestampConversions(IBusDAQRawDataAccess source, BusType busType, IMonitoringEvents monitoringEvents)
        {
            this.source = source;
            this.busType = busType;
            this.monitoringEvents = monitoringEvents;
        }

        internal IBusDAQRawDataAccess RawDataAccess
        {
            get { return source; }
        }

        internal Int64 NowHighResTicks()
        {
            return perfTimer.NowHighResTicks();
        }

        /// <summary>
        /// Shifts an online-relative value by the gap between monitoring start and online start.
        /// Example: online start 1000, monitoring start 1600, pcOnlineT 900 gives 900 - 600 = 300.
        /// Returns -1 while monitoring has not started.
        /// </summary>
        internal Int64 PCMon_TS(Int64 pcOnlineT)
        {
            if (this.MonitoringStart_PerfT < 0)
                return -1;
            else
                return pcOnlineT - (MonitoringStart_PerfT - OnlineStart_PerfT);
        }

        /// <summary>
        /// Requires MonitoringEvents to be set; passes this object so the events can convert their
        /// own timestamps.
        /// </summary>
        internal List<IMonitoringEvent> TryAddEvents()
        {
            return this.monitoringEvents.TryAddEvents(this);
        }
        //
        // summary:
        //  used by Monitoring::MessageList to compute the timestamp for all
        //  Monitoring::MonitoringEvents
        //
        // returns:
        //  timestamp used by monitoring to compute the common timestamp for all
        //  MonitoringEvents since the point in time when monitoring was started
        public Int64 Now_PCMonTS()
        {
            // Current ticks minus the monitoring start mark. Example: now 5000, start 1600 gives
            // 3400. Returns -1 while the start mark is unset.
            if (this.MonitoringStart_PerfT < 0)
                return -1;
            else
                return perfTimer.NowHighResTicks() - MonitoringStart_PerfT;
        }


        public IMonitoringEvents MonitoringEvents
        {
            get { return this.monitoringEvents; }
            set { this.monitoringEvents = value; }
        }

        public torneTec.BusNavigator.Automation.BusType BusType
        {
            get { return this.busType; }
        }

        public String PlatformTypeDescription
        {
            get { return source.PlatformTypeDescription; }
        }

        /// <summary>
        /// Seconds and 64-bit tick conversions are both done by the source.
        /// </summary>
        public Double TSecFromI64(Int64 ts)
        {
            return source.TSecFromI64(ts);
        }

        public Int64 I64FromTSec(Double tsec)
        {
            return source.I64FromTSec(tsec);
        }

        public System.DateTime DateTimeFromPCOnlineTS(Int64 pcOnlineT)
        {
            return source.DateTime_TS(pcOnlineT);
        }

        /// returns DateTime when PlatformState == CmnDSTypes::dSTATE_BUS_ONLINE
        public System.DateTime OnlineStart_DateTime
        {
            get
            {
                // Read from the source on every access, so the value follows the source's latest
                // online start.
                return source.BusDaqEvents.OnlineStartTimestamp.DateTime;
            }
        }

        /// returns performance counter value when PlatformState == CmnDSTypes::dSTATE_BUS_ONLINE
        public Int64 OnlineStart_PerfT
        {
            get
            {
                return source.BusDaqEvents.OnlineStartTimestamp.PerfT;
            }
        }

        /// list of performance counter values each time a DaqStart occurs
        public List<Int64> DaqStart_PerfT
        {
            get
            {
                return source.BusDaqEvents.DaqStartPerfTs;
            }
        }

        /// list of DateTime values the performance counter values of DaqStart_PerfT list
        /// occur
        public List<System.DateTime> DaqStart_DateTimes
        {
            get
            {
                return source.BusDaqEvents.DaqStartDateTimes;
            }
        }

        /// PerfTick when monitoring has been created.
        public Int64 MonitoringCreate_PerfT
        {
            // No check is made on the value assigned here or in the next two properties. Only
            // MonitoringStart_PerfT is used by the conversions in this class.
            get
            {
                return monitoringCreate_PerfT;
            }
            set
            {
                monitoringCreate_PerfT = value;
            }
        }

        /// PerfTick when monitoring has been started
        public Int64 MonitoringStart_PerfT
        {
            get
            {
                return monitoringStart_PerfT;
            }
            set
            {
                monitoringStart_PerfT = value;
            }
        }

        /// PerfTick when monitoring has been stopped
        public Int64 MonitoringStop_PerfT
        {
            get
            {
                return monitoringStop_PerfT;
            }
            set
            {
                monitoringStop_PerfT = value;
            }
        }

        /// returns performance counter value when PlatformState == CmnDSTypes::dSTATE_OFF
        public Int64 OnlineStop_PerfT
        {
            get
            {
                return source.BusDaqEvents.OnlineStopTimestamp.PerfT;
            }
        }



        /// list of performance counter values each time a DaqStop occurs
        public List<Int64> DaqStop_PerfT
        {
            get
            {
                return source.BusDaqEvents.DaqStopPerfTs;
            }
        }


        public Int64 Now_PCDaqTS()
        {
            return source.Now_PCDaqTS();
        }

        public Int64 Now_PCOnlineTS()
        {
            return source.Now_PCOnlineTS();
        }

        public Int64 PCOnlineTSFromPerfT(Int64 perfT)
        {
            return source.PCOnlineTSFromPerfT(perfT);
        }
        /// <summary>
        /// Forwards to the source's PCDaq_TS.
        /// </summary>
        public Int64 PCDaqTSFromPCOnlineTS(Int64 pcOnlineT)
        {
            return source.PCDaq_TS(pcOnlineT);
        }

        /// <summary>
        /// Public form of PCMon_TS, with the same -1 result before monitoring start.
        /// </summary>
        public Int64 PCMonTSFromPCOnlineTS(Int64 pcOnlineT)
        {
            return PCMon_TS(pcOnlineT);
        }
    }
}
