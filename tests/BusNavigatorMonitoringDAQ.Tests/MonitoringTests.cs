/*
 * xUnit tests that drive BusNavigatorMonitoringDAQ against a DSCValueAccess platform and check
 * what the registered Client objects receive. Each test gets its own class instance, and so its
 * own platform and module with the CAN enable variable declared as 0. Clients go through add,
 * start, stop and remove, while PutFrames feeds frames in. Several tests block a client's
 * OnDelivery callback on one thread to show which calls on other threads wait for a running flush.
 * The reported message text, including its severity and bracketed platform name, is compared as a
 * whole.
 */
using System;
using System.Linq;
using System.Threading;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusNavigatorInterfaces;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.CmnDSValueAccess;
using torneTec.Common.Automation;
using Xunit;
using AutomationDirection = torneTec.BusNavigator.Automation.Direction;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Tests
{
    public class MonitoringTests
    {
        private const string CanEnable = "CAN/Enable";
        /// <summary>
        /// Shared by every helper and test, so variables declared here are what the module reads
        /// and writes.
        /// </summary>
        private readonly DSCValueAccess platform = new DSCValueAccess();
        private readonly BusNavigatorMonitoringDAQ module;

        public MonitoringTests()
        {
            // The name must be set before any client is added; without it AddMonitoringClient
            // fails, as the first test shows.
            module = new BusNavigatorMonitoringDAQ(platform);
            module.PlatformName = Host.Platform;
            platform.DeclareVariable(Host.Platform, CanEnable, 0UL);
        }

        /// <summary>
        /// Fails the test rather than returning a default when the variable cannot be read.
        /// </summary>
        private object Read(string path)
        {
            object value;
            Assert.True(platform.ReadVariable(Host.Platform, path, out value));
            return value;
        }

        /// <summary>
        /// Adds and starts a CAN client on bus 1 bound to CAN/Enable; a missing pass or block list
        /// becomes an empty Infos.
        /// </summary>
        private Client StartCan(IBnMonitoringInfos pass = null, IBnMonitoringInfos block = null)
        {
            Client client = new Client();
            Assert.True(module.AddMonitoringClient(new Config(BusType.CAN, 1, CanEnable), client));
            Assert.True(module.StartMonitoring(client, pass ?? new Infos(), block ?? new Infos()));
            return client;
        }

        [Fact]
        public void AddingBeforePlatformNameIsSetReportsCode1()
        {
            BusNavigatorMonitoringDAQ unnamed = new BusNavigatorMonitoringDAQ(platform);
            bool added = true;
            string messages = Host.Messages(() => added = unnamed.AddMonitoringClient(new Config(BusType.CAN, 1), new Client()));
            Assert.False(added);
            // With no platform name set, the bracket reads Unknown instead of the platform name
            // seen in later tests.
            Assert.Equal("BusNavigatorMonitoringDAQ 71.530.1 Error OK [Unknown]", messages.Trim());
        }

        [Fact]
        public void ClientsOfEachBusGetTheFramesAfterTheStartThatPass()
        {
            platform.DeclareVariable(Host.Platform, "LIN/Enable", 0UL);
            platform.DeclareVariable(Host.Platform, "FLX/Enable", 0UL);
            Client lin = new Client(), flx = new Client();
            // Calls through host go via the interface, while can is started and stopped on the
            // class itself.
            IBusNavigatorMonitoringDAQ host = module;
            Assert.True(host.AddMonitoringClient(new Config(BusType.LIN, 2, "LIN/Enable"), lin));
            Assert.True(host.AddMonitoringClient(new Config(BusType.FlexRay, 3, "FLX/Enable"), flx));
            // This 0.5 s frame is put before any start, so no client sees it.
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x100, 0.5));

            Client can = StartCan(new Infos { new Info(AutomationDirection.Received, 1, 0x100, 0x1FF) },
                new Infos { new Info(AutomationDirection.Received, 1, 0x150, 0x150) });
            Assert.True(host.StartMonitoring(lin, new Infos(), new Infos()));
            Assert.True(host.StartMonitoring(flx, new Infos(), new Infos()));
            // Starting raises each enable variable from 0 to 1, and stopping lowers it back to 0.
            Assert.Equal(1UL, Read(CanEnable));
            Assert.Equal(1UL, Read("LIN/Enable"));

            // Only the two 0x100 frames at 1.0 and 1.25 reach can. 0x150 is on the block list. The
            // frame with 2 as its first argument and the DirTx frame fall outside the single
            // Received pass entry.
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x100, 1.0), Host.Can(1, 0x150, 1.1),
                Host.Can(1, 0x100, 1.25), Host.Can(2, 0x100, 1.3), Host.Can(1, 0x120, 1.4, eDirection.DirTx));
            platform.PutFrames(Host.Platform, 2, eBusType.BT_LIN, new DSCLinFrame(0) { BusID = 1, FrameID = 0x21, FrameType = eBusFrameType.LIN_HDR, LINChecksumValid = true });
            platform.PutFrames(Host.Platform, 3, eBusType.BT_FLX, new DSCFlxFrame(0) { BusID = 1, FrameID = 5, CycleCount = 9 });
            Assert.True(module.StopMonitoring(can));
            Assert.True(host.StopMonitoring(lin));
            Assert.True(host.StopMonitoring(flx));
            Assert.Equal(0UL, Read(CanEnable));

            Assert.Equal(new[] { 1.0, 1.25 }, can.Frames.Select(f => f.ApplicationTimestamp));
            // DeltaTime is measured from the first delivered frame: 1.25 − 1.0 gives 0.25.
            Assert.Equal(new[] { 0.0, 0.25 }, can.Frames.Select(f => f.DeltaTime));
            Assert.Equal(can.Items.Select(i => i.TimeStamp).OrderBy(t => t), can.Items.Select(i => i.TimeStamp));
            // Exactly one start and one stop event are mixed in with the frames.
            Assert.Equal("RealTimeStarted RealTimeStopped", string.Join(" ", can.Items.OfType<IMonitoringEvent>().Select(e => e.EventType)));
            CANDatagram canDatagram = (CANDatagram)can.Frames[1].AsDatagram;
            Assert.Equal(0x100u, canDatagram.Id);
            // The datagram view carries the same id and online timestamp as the frame it came
            // from.
            Assert.Equal(can.Frames[1].OnlineTimestamp, canDatagram.OnlineTimestamp);
            Assert.Equal(0x21, ((LINDatagram)lin.Frames.Single().AsDatagram).Id);
            Assert.Equal(9, ((FLXDatagram)flx.Frames.Single().AsDatagram).CycleCount);
        }

        [Fact]
        public void StopFlushesTheHeldBackFramesAndMonitoringStartsAgain()
        {
            // A very large maximum transport delay keeps frames held back, so nothing is delivered
            // until the stop flushes them.
            platform.TransportDelayMax_PerfT = long.MaxValue / 4;
            Client client = StartCan();
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x10, 1.0), Host.Can(1, 0x11, 1.1));
            Assert.Empty(client.Items);
            Assert.True(module.StopMonitoring(client));
            Assert.Equal(new[] { 0x10, 0x11 }, client.Frames.Select(f => f.FrameID));
            Assert.Equal(MonitoringEventType.RealTimeStopped, ((IMonitoringEvent)client.Items.Last()).EventType);

            // Zero delay makes later frames arrive at once. 0x12, put while stopped, is never
            // delivered.
            platform.TransportDelayMax_PerfT = 0;
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x12, 1.2));
            Assert.True(module.StartMonitoring(client, new Infos(), new Infos()));
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x13, 1.3));
            Assert.True(module.StopMonitoring(client));
            Assert.Equal(new[] { 0x10, 0x11, 0x13 }, client.Frames.Select(f => f.FrameID));
            // 0x13 is the first frame of the new run, so its delta restarts at 0.0 rather than
            // counting from 0x11.
            Assert.Equal(0.0, client.Frames.Last().DeltaTime);

            // A stop whose flush still waits for a delivery returns after 5 s; the next start waits for that flush.
            Assert.True(module.StartMonitoring(client, new Infos(), new Infos()));
            ManualResetEvent delivering = new ManualResetEvent(false), release = new ManualResetEvent(false);
            // The handler replaces itself first, so only the 0x14 delivery blocks and the later
            // 0x15 delivery goes straight through.
            client.OnDelivery = () => { client.OnDelivery = () => { }; delivering.Set(); release.WaitOne(); };
            // PutFrames runs on its own thread because it stays blocked inside the delivery until
            // release is set.
            new Thread(() => platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x14, 1.4))).Start();
            Assert.True(delivering.WaitOne(5000));
            Assert.True(module.StopMonitoring(client));
            bool started = false;
            Thread start = new Thread(() => started = module.StartMonitoring(client, new Infos(), new Infos()));
            start.Start();
            // A join that times out after 300 ms shows that the start is still waiting on the
            // blocked flush.
            Assert.False(start.Join(300));
            release.Set();
            Assert.True(start.Join(5000) && started);
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x15, 1.5));
            Assert.Equal(0x15, client.Frames.Last().FrameID);
        }

        [Fact]
        public void EnableCounterStaysWithin0And255()
        {
            // Re-declaring the variable overwrites its value, so the counter starts at 255.
            platform.DeclareVariable(Host.Platform, CanEnable, 255UL);
            Client client = StartCan();
            // At 255 a start leaves the value unchanged instead of going to 256, and the stop then
            // lowers it to 254.
            Assert.Equal(255UL, Read(CanEnable));
            Assert.True(module.StopMonitoring(client));
            Assert.Equal(254UL, Read(CanEnable));

            Assert.True(module.StartMonitoring(client, new Infos(), new Infos()));
            // After the start has raised it back to 255, the value is reset to 0 so the stop has
            // nothing to lower. It stays 0 rather than wrapping.
            platform.DeclareVariable(Host.Platform, CanEnable, 0UL);
            Assert.True(module.StopMonitoring(client));
            Assert.Equal(0UL, Read(CanEnable));
        }

        [Fact]
        public void StartWithAnEnableVariableThePlatformLacksReportsCode3()
        {
            Client client = new Client();
            // Adding does not check the enable variable. The failure only appears at start.
            Assert.True(module.AddMonitoringClient(new Config(BusType.CAN, 1, "CAN/Missing"), client));
            bool started = true;
            string messages = Host.Messages(() => started = module.StartMonitoring(client, new Infos(), new Infos()));
            Assert.False(started);
            Assert.Contains("71.530.3 Error OK [Platform1]", messages);
        }

        [Fact]
        public void AddingAClientTwiceReportsCode1AndRemovedClientsGetNothing()
        {
            Client client = StartCan();
            bool added = true;
            string messages = Host.Messages(() => added = module.AddMonitoringClient(new Config(BusType.CAN, 1, CanEnable), client));
            Assert.False(added);
            Assert.Contains("71.530.1 Error OK [Platform1]", messages);

            // Removing a started client also drops its enable count back to 0.
            Assert.True(module.RemoveMonitoringClient(client));
            Assert.Equal(0UL, Read(CanEnable));
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x10, 1.0));
            Assert.Empty(client.Frames);
            // A second removal of the same client returns false, yet the client can be added again
            // afterwards.
            Assert.False(module.RemoveMonitoringClient(client));
            Assert.True(module.AddMonitoringClient(new Config(BusType.CAN, 1, CanEnable), client));

            // A removal waits for the flush that a stop left delivering before it clears what the flush uses.
            Assert.True(module.StartMonitoring(client, new Infos(), new Infos()));
            ManualResetEvent delivering = new ManualResetEvent(false), release = new ManualResetEvent(false);
            client.OnDelivery = () => { delivering.Set(); release.WaitOne(); };
            Assert.True(module.StopMonitoring(client));
            // The delivery is already blocked when StopMonitoring returns, so that stop returned
            // while its flush was still under way.
            Assert.True(delivering.WaitOne(0));
            Thread remove = new Thread(() => module.RemoveMonitoringClient(client));
            remove.Start();
            Assert.False(remove.Join(300));
            release.Set();
            Assert.True(remove.Join(5000));
        }

        [Fact]
        public void AMissingServiceIsFatalAndEveryAddFails()
        {
            BusNavigatorMonitoringDAQ withoutService = null;
            // A null service is reported as Fatal at construction, with an empty platform bracket.
            string messages = Host.Messages(() => withoutService = new BusNavigatorMonitoringDAQ(null));
            Assert.Equal("BusNavigatorMonitoringDAQ 71.530.5 Fatal OK []", messages.Trim());
            withoutService.PlatformName = Host.Platform;
            // Even with the name set afterwards, adding still fails with the 71.530.1 message.
            Assert.Contains("71.530.1", Host.Messages(() => Assert.False(withoutService.AddMonitoringClient(new Config(BusType.CAN, 1), new Client()))));
        }

        [Fact]
        public void AutomatedRunsUseTheTemporaryDialogFormat()
        {
            BusNavigatorMonitoringDAQ unnamed = new BusNavigatorMonitoringDAQ(platform);
            // The flag is static, so it is reset in finally to keep it from changing messages in
            // other tests.
            AutomationFlag.IsAutomated = true;
            try
            {
                // Only the second word after the severity changes, OK becoming Temporary.
                Assert.Equal("BusNavigatorMonitoringDAQ 71.530.1 Error Temporary [Unknown]",
                    Host.Messages(() => unnamed.AddMonitoringClient(new Config(BusType.CAN, 1), new Client())).Trim());
            }
            finally
            {
                AutomationFlag.IsAutomated = false;
            }
        }

        [Fact]
        public void ConversionsTurnPlatformTicksIntoTheFramesSeconds()
        {
            Client client = StartCan();
            platform.PutFrames(Host.Platform, 1, eBusType.BT_CAN, Host.Can(1, 0x10, 1.0));
            IMonitoringTimestampConversions conversions = client.Conversions;
            double frameTime = client.Frames.Single().OnlineTimestamp;
            // Monitoring start, a PerfT value, is turned into online ticks and then into seconds,
            // giving the lower bound for the frame's online time.
            double start = conversions.TSecFromI64(conversions.PCOnlineTSFromPerfT(conversions.MonitoringStart_PerfT));
            Assert.InRange(frameTime, start, conversions.TSecFromI64(conversions.Now_PCOnlineTS()));
            Assert.Equal(BusType.CAN, conversions.BusType);

            long frameTicks = conversions.I64FromTSec(frameTime);
            // Seconds to ticks and back must agree to 9 decimal places.
            Assert.Equal(frameTime, conversions.TSecFromI64(frameTicks), 9);
            // Monitoring-relative ticks are the online ticks minus the online ticks of the
            // monitoring start.
            Assert.Equal(frameTicks - conversions.PCOnlineTSFromPerfT(conversions.MonitoringStart_PerfT), conversions.PCMonTSFromPCOnlineTS(frameTicks));
            // DAQ-relative ticks are taken from the last entry of DaqStart_PerfT.
            Assert.Equal(frameTicks - conversions.PCOnlineTSFromPerfT(conversions.DaqStart_PerfT.Last()), conversions.PCDaqTSFromPCOnlineTS(frameTicks));
            // The wall-clock time is OnlineStart_DateTime plus the frame's online seconds, within
            // 1 ms.
            Assert.Equal(conversions.OnlineStart_DateTime.AddSeconds(frameTime), conversions.DateTimeFromPCOnlineTS(frameTicks), TimeSpan.FromMilliseconds(1));
            Assert.InRange(conversions.Now_PCMonTS(), 0, conversions.Now_PCOnlineTS());
        }

        [Fact]
        public void ConfigurationChangesWaitForARunningStop()
        {
            Client client = StartCan();
            ManualResetEvent delivering = new ManualResetEvent(false), release = new ManualResetEvent(false);
            // The stop's own flush calls OnDelivery here, so the stop thread stays blocked until
            // release is set.
            client.OnDelivery = () => { delivering.Set(); release.WaitOne(); };
            Thread stop = new Thread(() => module.StopMonitoring(client));
            stop.Start();
            Assert.True(delivering.WaitOne(5000));
            // Changing and Changed are both called on a second thread, so the test can check
            // whether that thread waits for the stop's flush.
            Thread changed = new Thread(() => { module.MonitoringConfigurationChanging(); module.MonitoringConfigurationChanged(); });
            changed.Start();
            Assert.False(changed.Join(300));
            release.Set();
            Assert.True(changed.Join(5000));
            // Joining the stop thread keeps it from outliving the test.
            stop.Join();
        }

        [Fact]
        public void ScriptEngineMembersReportSuccess()
        {
            IBnBusNavigatorScriptEngine engine = module;
            // All three members return true even with null arguments.
            Assert.True(engine.InitScriptEngine(null, null));
            Assert.True(engine.CreateExperimentalMessage(true, "path", null));
            Assert.True(engine.RemoveExperimentalMessage(null));
        }
    }
}
