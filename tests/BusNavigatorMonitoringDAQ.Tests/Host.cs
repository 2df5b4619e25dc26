/*
 * Provides the test doubles and helpers that drive the monitoring module. Host builds CAN frames,
 * captures what an action writes to standard error, and polls until a condition holds. Client
 * gathers the items delivered to it under a lock. Config, Info, Infos and Replay are plain holders
 * that implement the module's interfaces, and Replay's IsReplayRunning flag is written back by the
 * module.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Monitoring;
using torneTec.CmnDSValueAccess;
using Xunit;

// Tests capture standard error, where the message handler writes, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Tests
{
    /// <summary>
    /// The host's part in the tests: clients, configurations, filters and replays.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Platform name under which the module and the CAN device are registered; error messages
        /// in the tests show it inside brackets.
        /// </summary>
        public const string Platform = "Platform1";

        /// <summary>
        /// Builds a frame with DLC 2 whose first payload byte is the low byte of the id, so id
        /// 0x1A0 gives 0xA0 and the second byte stays 0; the direction defaults to received.
        /// </summary>
        public static DSCCanFrame Can(uint bus, int id, double time, eDirection direction = eDirection.DirRx, eBusFrameType type = eBusFrameType.CanFrame)
        {
            DSCCanFrame frame = new DSCCanFrame(2) { BusID = bus, FrameID = id, ApplicationTimestamp = time, Direction = direction, FrameType = type, DLC = 2 };
            frame.Payload[0] = (byte)id;
            return frame;
        }

        /// <summary>
        /// Runs the action and returns the text it wrote to standard error, which is how the tests
        /// read the module's error codes.
        /// </summary>
        public static string Messages(Action action)
        {
            // The original writer is kept so the finally block can restore it even when the action
            // throws; without the restore, later tests would write into this dead StringWriter.
            TextWriter error = Console.Error;
            StringWriter captured = new StringWriter();
            Console.SetError(captured);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return captured.ToString();
        }

        /// <summary>
        /// Checks the condition every 10 ms and fails the test with "timed out" once 10 seconds
        /// have passed.
        /// </summary>
        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(10);
            }
        }
    }

    internal class Client : IBnMonitoringClient
    {
        /// <summary>
        /// Items is shared between the thread that delivers messages and the test thread, so every
        /// access locks on the list itself.
        /// </summary>
        public readonly List<ITimeStamp> Items = new List<ITimeStamp>();
        public IMonitoringTimestampConversions Conversions;
        public Action OnDelivery = () => { };

        public void OnNewMessages(ITimeSortedLinkedList messages, IMonitoringTimestampConversions timestampConversions)
        {
            lock (Items)
            {
                Items.AddRange(messages);
                Conversions = timestampConversions;
            }
            // The callback runs after the lock is released, so a callback that waits on another
            // thread reading Frames does not hold Items.
            OnDelivery();
        }

        public List<IMonitoringFrame> Frames
        {
            // Returns a snapshot copy taken under the lock, so callers can enumerate it while
            // deliveries go on.
            get { lock (Items) return Items.OfType<IMonitoringFrame>().ToList(); }
        }
    }

    internal class Config : IBnMonitoringConfig
    {
        public Config(BusType busType, uint monitoringService, params string[] enablePaths)
        {
            BusType = busType;
            MonitoringService = monitoringService;
            ControllerEnablePath = enablePaths;
        }

        public BusType BusType { get; private set; }
        /// <summary>
        /// Ids are fixed at 1 and both data words at 0; only the bus type, the service and the
        /// enable paths vary per test.
        /// </summary>
        public uint HostServiceId { get { return 1; } }
        public uint MonitoringID { get { return 1; } }
        public uint MonitoringService { get; private set; }
        public uint MonitoringData1 { get { return 0; } }
        public uint MonitoringData2 { get { return 0; } }
        public IEnumerable<string> ControllerEnablePath { get; private set; }
    }

    internal class Info : IBnMonitoringInfo
    {
        public Info(Direction direction, uint uniqueID, int minId, int maxId)
        {
            MsgDirection = direction;
            UniqueID = uniqueID;
            MinId = minId;
            MaxId = maxId;
        }

        public Direction MsgDirection { get; private set; }
        public uint UniqueID { get; private set; }
        public int MinId { get; private set; }
        public int MaxId { get; private set; }
    }

    /// <summary>
    /// A plain list that also serves as the info collection interface.
    /// </summary>
    internal class Infos : List<IBnMonitoringInfo>, IBnMonitoringInfos
    {
    }

    /// <summary>
    /// Every property is settable, because the module clears IsReplayRunning when a replay ends and
    /// the tests wait on that.
    /// </summary>
    internal class Replay : IBnReplay
    {
        public string ReplayLogFileFullPath { get; set; }
        public RepeatType RepeatType { get; set; }
        public int NumberOfPasses { get; set; }
        public double Duration { get; set; }
        public bool IsReplayRunning { get; set; }
    }
}
