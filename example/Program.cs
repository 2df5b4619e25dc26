// The host's part, as a short example: makes the stand-in platform, loads the module, monitors
// the frames of a traffic file on each bus and replays a CAN log onto the platform's CAN device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.BusNavigatorInterfaces;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.CmnDSValueAccess;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Example
{
    internal class Program
    {
        private const string Platform = "ExamplePlatform";
        private const uint DeviceSerial = 1;

        [STAThread]
        private static int Main(string[] args)
        {
            // Exit code 2 signals missing arguments; the traffic file and the replay log are both
            // required, and the pass count is optional.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: BusNavigatorMonitoringDAQ.Example.exe TRAFFIC_FILE REPLAY_LOG [PASSES]");
                return 2;
            }
            // Without a third argument the replay runs one pass; the argument is parsed with the
            // invariant culture, and text that is not an integer throws here.
            int passes = args.Length > 2 ? int.Parse(args[2], CultureInfo.InvariantCulture) : 1;

            DSCValueAccess platform = DSCValueAccess.GetService();
            // The CAN device goes online under DeviceSerial; the read-back of sent frames near the
            // end looks frames up by that same serial, so the two must match.
            platform.SetCanDevice(Platform, new DSCCanStatusConfig { Online = true, CanDeviceName = "CAN1", VendorName = "Vendor", InterfaceName = "USB", UsedHWSerialNumber = DeviceSerial, UsedBaudrate = 500000 });
            IBusNavigatorMonitoringDAQ module = new BusNavigatorMonitoringDAQ();
            module.PlatformName = Platform;

            // Blank and whitespace-only lines are dropped so that every remaining line splits into
            // at least one field for the bus name check in MonitorBus.
            string[] traffic = File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0).ToArray();
            MonitorBus(module, platform, traffic, BusType.CAN, eBusType.BT_CAN, "CAN");
            MonitorBus(module, platform, traffic, BusType.LIN, eBusType.BT_LIN, "LIN");
            MonitorBus(module, platform, traffic, BusType.FlexRay, eBusType.BT_FLX, "FLX");

            // IsReplayRunning starts true, so the wait loop below keeps polling every 10 ms until
            // the flag is cleared; when StartReplayForClient returns false the loop is skipped.
            Replay replay = new Replay { ReplayLogFileFullPath = args[1], NumberOfPasses = passes, IsReplayRunning = true };
            Call("AddReplayClient", module.AddReplayClient(replay));
            if (Call("StartReplayForClient", module.StartReplayForClient(replay)))
            {
                while (replay.IsReplayRunning)
                    Thread.Sleep(10);
            }
            // Only the first DLC bytes of each sent payload are printed.
            foreach (DSCCanFrame frame in DSCCanReplay.SentFrames(DeviceSerial))
                Console.WriteLine("sent bus {0} id {1:X} {2} {3} [{4}]", frame.BusID, frame.FrameID, frame.Direction == eDirection.RX ? "Rx" : "Tx",
                    frame.FrameType == eBusFrameType.CAN_ID_EXTENDED ? "ext" : "std", Hex(frame.Payload.Take(frame.DLC)));
            // Teardown runs in the reverse order of setup: stop, then remove.
            Call("StopReplayForClient", module.StopReplayForClient(replay));
            Call("RemoveReplayClient", module.RemoveReplayClient(replay));
            return 0;
        }

        /// <summary>
        /// Monitors one bus while its frames of the traffic file go over the platform.
        /// </summary>
        private static void MonitorBus(IBusNavigatorMonitoringDAQ module, DSCValueAccess platform, string[] traffic, BusType busType, eBusType platformBusType, string bus)
        {
            // Each bus gets its own enable variable, for example "CAN/Enable", declared with 0
            // before the client is added because the config names it as the controller enable
            // path.
            string enablePath = bus + "/Enable";
            platform.DeclareVariable(Platform, enablePath, 0UL);
            Client client = new Client(bus);
            // The monitoring service id is the platform bus type's enum value plus one, and Config
            // reuses it as MonitoringID.
            Config config = new Config(busType, (uint)platformBusType + 1, enablePath);
            Call("AddMonitoringClient " + bus, module.AddMonitoringClient(config, client));
            Call("StartMonitoring " + bus, module.StartMonitoring(client, new Infos(), new Infos()));
            // Frames go onto the platform only between StartMonitoring and StopMonitoring, so that
            // they fall inside the monitoring run. A null separator array splits on whitespace,
            // and only lines whose first field equals the bus name are kept, for example "CAN
            // 0.010 1 123 Rx 01 02".
            platform.PutFrames(Platform, config.MonitoringService, platformBusType,
                traffic.Select(l => l.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)).Where(f => f[0] == bus).Select(Frame).ToArray());
            Call("StopMonitoring " + bus, module.StopMonitoring(client));
            Call("RemoveMonitoringClient " + bus, module.RemoveMonitoringClient(client));
        }

        /// <summary>
        /// bus, time, bus id, frame id (hex), Rx or Tx, data bytes (hex).
        /// </summary>
        private static IBusFrame Frame(string[] fields)
        {
            // Fields from index 5 on are payload bytes in hex, so "01 FF" gives { 0x01, 0xFF }.
            byte[] payload = fields.Skip(5).Select(b => byte.Parse(b, NumberStyles.AllowHexSpecifier)).ToArray();
            // The bus name picks the frame class: "CAN" and "LIN" get their own classes, and any
            // other name gets a FlexRay frame; LIN frames are marked as headers with a valid
            // checksum.
            DSCBusFrame frame = fields[0] == "CAN" ? new DSCCanFrame(payload.Length)
                : fields[0] == "LIN" ? (DSCBusFrame)new DSCLinFrame(payload.Length) { LINChecksumValid = true, FrameType = eBusFrameType.LIN_HDR }
                : new DSCFlxFrame(payload.Length);
            frame.ApplicationTimestamp = double.Parse(fields[1], CultureInfo.InvariantCulture);
            frame.BusID = uint.Parse(fields[2], CultureInfo.InvariantCulture);
            // The frame id is hex, so "123" becomes 0x123, which is 291.
            frame.FrameID = int.Parse(fields[3], NumberStyles.AllowHexSpecifier);
            // Any direction text other than "Rx" is taken as Tx.
            frame.Direction = fields[4] == "Rx" ? eDirection.DirRx : eDirection.DirTx;
            // DLC always equals the number of payload bytes given.
            frame.DLC = (ushort)payload.Length;
            frame.Payload = payload;
            return frame;
        }

        /// <summary>
        /// Logs the step and hands back its result, so a call can both be logged and guard the next
        /// step.
        /// </summary>
        private static bool Call(string name, bool result)
        {
            Console.WriteLine("{0}: {1}", name, result);
            return result;
        }

        private static string Hex(IEnumerable<byte> bytes)
        {
            // "X2" gives two uppercase hex digits per byte, for example 10 becomes "0A".
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        private class Client : IBnMonitoringClient
        {
            private readonly string bus;

            public Client(string bus)
            {
                this.bus = bus;
            }

            /// <summary>
            /// Every item that is not a frame is treated as an event and printed by its event type.
            /// </summary>
            public void OnNewMessages(ITimeSortedLinkedList messages, IMonitoringTimestampConversions timestampConversions)
            {
                foreach (ITimeStamp item in messages)
                {
                    IMonitoringFrame frame = item as IMonitoringFrame;
                    if (frame == null)
                    {
                        Console.WriteLine("{0} event {1}", bus, ((IMonitoringEvent)item).EventType);
                        continue;
                    }
                    Datagram datagram = (Datagram)frame.AsDatagram;
                    // The id is read from whichever datagram subtype is present, and any datagram
                    // that is neither CAN nor LIN is cast to FLXDatagram. The {3:X} format then
                    // prints the id in hex whatever its integer type.
                    object id = datagram is CANDatagram ? ((CANDatagram)datagram).Id
                        : datagram is LINDatagram ? ((LINDatagram)datagram).Id : (object)((FLXDatagram)datagram).Id;
                    Console.WriteLine("{0} {1:0.000} bus {2} id {3:X} {4} [{5}] delta {6:0.000}", bus, datagram.ApplicationTimestamp, frame.BusID,
                        id, datagram.Direction, Hex(datagram.Payload), datagram.DeltaTime);
                }
            }
        }

        private class Config : IBnMonitoringConfig
        {
            public Config(BusType busType, uint monitoringService, string enablePath)
            {
                BusType = busType;
                MonitoringService = monitoringService;
                ControllerEnablePath = new[] { enablePath };
            }

            public BusType BusType { get; private set; }
            /// <summary>
            /// HostServiceId is fixed at 1, and both data words are fixed at 0.
            /// </summary>
            public uint HostServiceId { get { return 1; } }
            public uint MonitoringID { get { return MonitoringService; } }
            public uint MonitoringService { get; private set; }
            public uint MonitoringData1 { get { return 0; } }
            public uint MonitoringData2 { get { return 0; } }
            public IEnumerable<string> ControllerEnablePath { get; private set; }
        }

        /// <summary>
        /// Empty instances are passed as the pass and block infos to StartMonitoring.
        /// </summary>
        private class Infos : List<IBnMonitoringInfo>, IBnMonitoringInfos
        {
        }

        private class Replay : IBnReplay
        {
            public string ReplayLogFileFullPath { get; set; }
            /// <summary>
            /// The replay always asks for a fixed number of passes, taken from NumberOfPasses, and
            /// always reports a Duration of 0.
            /// </summary>
            public RepeatType RepeatType { get { return RepeatType.RepeatNTimes; } }
            public int NumberOfPasses { get; set; }
            public double Duration { get { return 0; } }
            public bool IsReplayRunning { get; set; }
        }
    }
}
