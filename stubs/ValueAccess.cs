// Stands in for the real-time platform and its value access service, which are not available
// here: a plain stand-in that holds the platform's variables, hands the bus frames the host puts
// on it to the DAQ watchers of a monitoring service, and holds the platform's CAN device.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Interfaces;

namespace torneTec.CmnDSValueAccess
{
    public interface IDSCanStatusReceiver
    {
        void IsOnline(string deviceName, string usedCanTypeName, string vendorName, string interfaceName, uint usedSerial, uint usedBaudrate, uint usedControllerIndex);
        void IsOffline(string deviceName);
    }

    public interface IBusNavNotification
    {
        void ReplayFinished();
        void InternalErrorOccured();
    }

    /// <summary>
    /// Identity and online state of a CAN device.
    /// </summary>
    public class DSCCanStatusConfig
    {
        public bool Online { get; set; }
        public string CanDeviceName { get; set; }
        public string UsedCanTypeName { get; set; }
        public string VendorName { get; set; }
        public string InterfaceName { get; set; }
        public uint UsedHWSerialNumber { get; set; }
        public uint UsedBaudrate { get; set; }
        public uint UsedControllerIndex { get; set; }
    }

    public class DSCValueAccess
    {
        private static readonly object serviceLock = new object();
        private static DSCValueAccess service;

        private readonly object myLock = new object();
        private readonly CPrecisionTimer timer = new CPrecisionTimer();
        private readonly BusDaqEvents busDaqEvents;
        private readonly Dictionary<Tuple<string, string>, object> variables = new Dictionary<Tuple<string, string>, object>();
        private readonly Dictionary<IBusDAQReceiver, Tuple<string, uint>> daqWatchers = new Dictionary<IBusDAQReceiver, Tuple<string, uint>>();
        private readonly Dictionary<string, DSCCanStatusConfig> canDevices = new Dictionary<string, DSCCanStatusConfig>();
        private readonly Dictionary<IDSCanStatusReceiver, string> canWatchers = new Dictionary<IDSCanStatusReceiver, string>();

        /// <summary>
        /// The platform goes online when it is made.
        /// </summary>
        public DSCValueAccess()
        {
            busDaqEvents = new BusDaqEvents(new BusDaqTimestamp(timer.NowHighResTicks(), DateTime.Now));
            PlatformTypeDescription = "Stand-in real-time platform";
        }

        /// <summary>
        /// The one service of this process.
        /// </summary>
        public static DSCValueAccess GetService()
        {
            lock (serviceLock)
            {
                if (service == null)
                    service = new DSCValueAccess();
                return service;
            }
        }

        public string PlatformTypeDescription { get; set; }

        /// <summary>
        /// Ticks by which a DAQ buffer may arrive after the frames it holds were captured.
        /// </summary>
        public Int64 TransportDelayMax_PerfT { get; set; }

        public void DeclareVariable(string platformName, string path, object value)
        {
            lock (myLock)
                variables[Tuple.Create(platformName, path)] = value;
        }

        public bool ReadVariable(string platformName, string path, out object value)
        {
            lock (myLock)
                return variables.TryGetValue(Tuple.Create(platformName, path), out value);
        }

        public bool WriteVariable(string platformName, string path, object value)
        {
            Tuple<string, string> key = Tuple.Create(platformName, path);
            lock (myLock)
            {
                if (!variables.ContainsKey(key))
                    return false;
                variables[key] = value;
                return true;
            }
        }

        /// <summary>
        /// Registers a watcher of one monitoring service; the platform's DAQ starts with its first watcher.
        /// </summary>
        public IBusDAQRawDataAccess addBusDAQWatcher(string platformName, uint hostServiceId, uint monitoringID, uint monitoringService, uint monitoringData1, uint monitoringData2, IBusDAQReceiver receiver)
        {
            lock (myLock)
            {
                if (daqWatchers.Count == 0)
                {
                    busDaqEvents.DaqStartPerfTs.Add(timer.NowHighResTicks());
                    busDaqEvents.DaqStartDateTimes.Add(DateTime.Now);
                }
                daqWatchers.Add(receiver, Tuple.Create(platformName, monitoringService));
                return new DSCBusDAQBuffer(this, eBusType.BT_CAN, new IBusFrame[0], new double[0]);
            }
        }

        public void remBusDAQWatcher(IBusDAQReceiver receiver)
        {
            lock (myLock)
            {
                if (!daqWatchers.Remove(receiver))
                    throw new InvalidOperationException("Unknown bus DAQ watcher.");
                if (daqWatchers.Count == 0)
                    busDaqEvents.DaqStopPerfTs.Add(timer.NowHighResTicks());
            }
        }

        /// <summary>
        /// Puts frames on the bus of a monitoring service: each is stamped on the online clock as it
        /// is captured, and the watchers of that service get them in one DAQ buffer.
        /// </summary>
        public void PutFrames(string platformName, uint monitoringService, eBusType busType, params IBusFrame[] frames)
        {
            DSCBusDAQBuffer buffer;
            List<IBusDAQReceiver> receivers;
            lock (myLock)
            {
                double[] onlineTSecs = new double[frames.Length];
                for (int i = 0; i < frames.Length; i++)
                    onlineTSecs[i] = TSecFromI64(PCOnlineTSFromPerfT(timer.NowHighResTicks()));
                buffer = new DSCBusDAQBuffer(this, busType, frames, onlineTSecs);
                Tuple<string, uint> service = Tuple.Create(platformName, monitoringService);
                receivers = daqWatchers.Where(w => w.Value.Equals(service)).Select(w => w.Key).ToList();
            }
            foreach (IBusDAQReceiver receiver in receivers)
                receiver.NewBusDAQData(new List<IBusDAQRawDataAccess> { buffer });
        }

        /// <summary>
        /// Returns the platform's CAN device as it is now, and tells the receiver of each switch.
        /// </summary>
        public DSCCanStatusConfig addDSCanStatusWatcher(string platformName, IDSCanStatusReceiver receiver)
        {
            lock (myLock)
            {
                canWatchers.Add(receiver, platformName);
                DSCCanStatusConfig device;
                return canDevices.TryGetValue(platformName, out device) ? device : new DSCCanStatusConfig();
            }
        }

        public void remDSCanStatusWatcher(IDSCanStatusReceiver receiver)
        {
            lock (myLock)
                canWatchers.Remove(receiver);
        }

        /// <summary>
        /// Switches the platform's CAN device; its watchers hear IsOnline or IsOffline.
        /// </summary>
        public void SetCanDevice(string platformName, DSCCanStatusConfig device)
        {
            List<IDSCanStatusReceiver> receivers;
            lock (myLock)
            {
                canDevices[platformName] = device;
                receivers = canWatchers.Where(w => w.Value == platformName).Select(w => w.Key).ToList();
            }
            foreach (IDSCanStatusReceiver receiver in receivers)
            {
                if (device.Online)
                    receiver.IsOnline(device.CanDeviceName, device.UsedCanTypeName, device.VendorName, device.InterfaceName,
                        device.UsedHWSerialNumber, device.UsedBaudrate, device.UsedControllerIndex);
                else
                    receiver.IsOffline(device.CanDeviceName);
            }
        }

        internal BusDaqEvents BusDaqEvents
        {
            get { return busDaqEvents; }
        }

        internal Int64 NowHighResTicks()
        {
            return timer.NowHighResTicks();
        }

        internal Int64 PCOnlineTSFromPerfT(Int64 perfT)
        {
            return perfT - busDaqEvents.OnlineStartTimestamp.PerfT;
        }

        internal static Double TSecFromI64(Int64 ts)
        {
            return (double)ts / Stopwatch.Frequency;
        }
    }

    /// <summary>
    /// One DAQ buffer of the stand-in platform.
    /// </summary>
    internal class DSCBusDAQBuffer : IBusDAQRawDataAccess
    {
        private readonly DSCValueAccess platform;
        private readonly IBusFrame[] frames;
        private readonly double[] onlineTSecs;

        public DSCBusDAQBuffer(DSCValueAccess platform, eBusType busType, IBusFrame[] frames, double[] onlineTSecs)
        {
            this.platform = platform;
            this.frames = frames;
            this.onlineTSecs = onlineTSecs;
            BusType = busType;
            CapturePoint_PerfT = platform.NowHighResTicks();
            TransportDelayMax_PerfT = platform.TransportDelayMax_PerfT;
        }

        public String PlatformTypeDescription
        {
            get { return platform.PlatformTypeDescription; }
        }

        public eBusType BusType { get; private set; }
        public Int64 CapturePoint_PerfT { get; private set; }
        public Int64 TransportDelayMax_PerfT { get; private set; }

        public BusDaqEvents BusDaqEvents
        {
            get { return platform.BusDaqEvents; }
        }

        public UInt32 NumMessages()
        {
            return (UInt32)frames.Length;
        }

        private IBusFrame GetFrame(UInt32 index, ref double onlineTSec)
        {
            if (index >= frames.Length)
                return null;
            onlineTSec = onlineTSecs[index];
            return frames[index];
        }

        public ICanFrame GetCanFrame(UInt32 index, ref double onlineTSec)
        {
            return GetFrame(index, ref onlineTSec) as ICanFrame;
        }

        public ILinFrame GetLinFrame(UInt32 index, ref double onlineTSec)
        {
            return GetFrame(index, ref onlineTSec) as ILinFrame;
        }

        public IFlxFrame GetFlxFrame(UInt32 index, ref double onlineTSec)
        {
            return GetFrame(index, ref onlineTSec) as IFlxFrame;
        }

        public Double TSecFromI64(Int64 ts)
        {
            return DSCValueAccess.TSecFromI64(ts);
        }

        public Int64 I64FromTSec(Double tsec)
        {
            return (Int64)Math.Round(tsec * Stopwatch.Frequency);
        }

        public DateTime DateTime_TS(Int64 pcOnlineT)
        {
            return BusDaqEvents.OnlineStartTimestamp.DateTime.AddTicks((Int64)Math.Round(TSecFromI64(pcOnlineT) * TimeSpan.TicksPerSecond));
        }

        public Int64 Now_PCOnlineTS()
        {
            return PCOnlineTSFromPerfT(platform.NowHighResTicks());
        }

        public Int64 Now_PCDaqTS()
        {
            return PCDaq_TS(Now_PCOnlineTS());
        }

        public Int64 PCOnlineTSFromPerfT(Int64 perfT)
        {
            return platform.PCOnlineTSFromPerfT(perfT);
        }

        /// <summary>
        /// Ticks since the last DAQ start, or -1 while the DAQ has never started.
        /// </summary>
        public Int64 PCDaq_TS(Int64 pcOnlineT)
        {
            List<Int64> daqStarts = BusDaqEvents.DaqStartPerfTs;
            if (daqStarts.Count == 0)
                return -1;
            return pcOnlineT - PCOnlineTSFromPerfT(daqStarts[daqStarts.Count - 1]);
        }
    }

    /// <summary>
    /// What the platform's frames share; UniqueID names a frame on its bus.
    /// </summary>
    public abstract class DSCBusFrame : IBusFrame
    {
        protected DSCBusFrame(int payloadLength)
        {
            Payload = new byte[payloadLength];
        }

        public double ApplicationTimestamp { get; set; }
        public UInt32 BusID { get; set; }
        public UInt16 DLC { get; set; }
        public double DeltaTime { get; set; }
        public eDirection Direction { get; set; }
        public int FrameID { get; set; }
        public eBusFrameType FrameType { get; set; }
        public byte[] Payload { get; set; }

        public string UniqueID
        {
            get { return BusID + ":" + FrameID; }
        }
    }

    public class DSCCanFrame : DSCBusFrame, ICanFrame
    {
        public DSCCanFrame(int payloadLength)
            : base(payloadLength)
        {
        }

        public eCanBusStatus CANBusStatus { get; set; }
    }

    public class DSCLinFrame : DSCBusFrame, ILinFrame
    {
        public DSCLinFrame(int payloadLength)
            : base(payloadLength)
        {
        }

        public ushort LINChecksum { get; set; }
        public bool LINChecksumEnhanced { get; set; }
        public bool LINChecksumValid { get; set; }
        public bool LINSlaveNotResponding { get; set; }
        public bool LINDataLost { get; set; }
        public bool LINFramingError { get; set; }
        public eLinEventID LINEventID { get; set; }
        public eLinEventSubID LINEventSubID { get; set; }
    }

    public class DSCFlxFrame : DSCBusFrame, IFlxFrame
    {
        public DSCFlxFrame(int payloadLength)
            : base(payloadLength)
        {
        }

        public byte CycleCount { get; set; }
        public bool IsChannelA { get; set; }
        public ushort HeaderCRC { get; set; }
        public bool IsStartupFrame { get; set; }
        public bool IsSyncFrame { get; set; }
        public bool IsNullFrame { get; set; }
        public bool IsPayloadPreambleSet { get; set; }
        public bool IsMessageStatusSupported { get; set; }
        public eMessageStatus MessageStatus { get; set; }
    }
}
