/*
 * Tests the replay of a CAN log through BusNavigatorMonitoringDAQ: adding, starting, stopping,
 * updating and removing clients. Each test instance gets its own device serial and temporary log
 * file. Device switches the platform's CAN device online or offline, and
 * DSCCanReplay.SentFrames(serial) shows what was sent. Failures are checked through the error
 * codes the module writes to standard error, captured by Host.Messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.BusNavigatorInterfaces;
using torneTec.CmnDSValueAccess;
using Xunit;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Tests
{
    public class ReplayTests : IDisposable
    {
        /// <summary>
        /// Static counter shared by all instances; Interlocked.Increment gives each instance the
        /// next value, so the sent frames of one test are never counted in another.
        /// </summary>
        private static int lastSerial = 1000;
        private readonly uint serial = (uint)Interlocked.Increment(ref lastSerial);
        private readonly string log = Path.GetTempFileName();
        private readonly DSCValueAccess platform = new DSCValueAccess();
        private readonly IBusNavigatorMonitoringDAQ module;

        public ReplayTests()
        {
            module = new BusNavigatorMonitoringDAQ(platform) { PlatformName = Host.Platform };
            // The first line names the protocol. Each frame line holds a time, a bus, a hex id, a
            // direction, std or ext, and data bytes. The blank line is skipped and the last frame
            // has no data, which the checks on DLC 0 and the three-frame pass rely on.
            File.WriteAllText(log, "CAN\n0.000 1 100 Rx std 01 02 03\n0.020 2 1A0 Tx ext 11\n\n0.040 1 7FF Rx std\n");
        }

        public void Dispose()
        {
            File.Delete(log);
        }

        private void Device(bool online)
        {
            // Registers the device under the platform name and this instance's serial; calling it
            // again toggles Online.
            platform.SetCanDevice(Host.Platform, new DSCCanStatusConfig { Online = online, CanDeviceName = "CAN1", VendorName = "Vendor", InterfaceName = "USB", UsedHWSerialNumber = serial, UsedBaudrate = 500000 });
        }

        private Replay Add(RepeatType repeatType, int passes = 1, double duration = 0)
        {
            // IsReplayRunning starts true so the tests can wait for the module to clear it when
            // the replay ends.
            Replay replay = new Replay { ReplayLogFileFullPath = log, RepeatType = repeatType, NumberOfPasses = passes, Duration = duration, IsReplayRunning = true };
            Assert.True(module.AddReplayClient(replay));
            return replay;
        }

        private int Sent()
        {
            return DSCCanReplay.SentFrames(serial).Count;
        }

        [Fact]
        public void AReplayOfNPassesSendsTheLogInOrderUntilStopped()
        {
            Device(true);
            // Two passes of the three-frame log must give six frames.
            Replay replay = Add(RepeatType.RepeatNTimes, 2);
            Assert.True(module.StartReplayForClient(replay));
            Assert.Equal(1, module.RunningReplayClients);
            // A Messages update is refused while the replay is running.
            Assert.False(module.UpdateReplayClient(replay, ReplayClientUpdateType.Messages));
            Host.WaitFor(() => !replay.IsReplayRunning);

            var sent = DSCCanReplay.SentFrames(serial);
            Assert.Equal(new[] { 0x100, 0x1A0, 0x7FF, 0x100, 0x1A0, 0x7FF }, sent.Select(f => f.FrameID));
            Assert.Equal("1 2 1 1 2 1", string.Join(" ", sent.Select(f => f.BusID)));
            Assert.Equal("RX TX RX RX TX RX", string.Join(" ", sent.Select(f => f.Direction == eDirection.RX ? "RX" : "TX")));
            Assert.Equal(eBusFrameType.CAN_ID_EXTENDED, sent[1].FrameType);
            Assert.Equal(new byte[] { 1, 2, 3 }, sent[0].Payload.Take(sent[0].DLC));
            Assert.Equal(0, sent[2].DLC);

            // Stop still succeeds after the passes have finished. After that, a Timings update is
            // accepted, and once the client is removed, both a second removal and an update fail.
            Assert.True(module.StopReplayForClient(replay));
            Assert.Equal(0, module.RunningReplayClients);
            Assert.True(module.UpdateReplayClient(replay, ReplayClientUpdateType.Timings));
            Assert.True(module.RemoveReplayClient(replay));
            Assert.False(module.RemoveReplayClient(replay));
            Assert.False(module.UpdateReplayClient(replay, ReplayClientUpdateType.Timings));
        }

        [Fact]
        public void AReplayForADurationRepeatsTheLogUntilItsTimeIsUp()
        {
            Device(true);
            // The log spans 0.04 s per pass, so a 0.2 s duration repeats it several times. The
            // 4..16 range allows for scheduler timing, and the later sleep shows that nothing more
            // is sent after the end.
            Replay replay = Add(RepeatType.RepeatForDuration, duration: 0.2);
            Assert.True(module.StartReplayForClient(replay));
            Host.WaitFor(() => !replay.IsReplayRunning);
            int sent = Sent();
            Assert.InRange(sent, 4, 16);
            Thread.Sleep(100);
            Assert.Equal(sent, Sent());
        }

        [Fact]
        public void AnEndlessReplayRunsUntilStoppedOrTheDeviceGoesOffline()
        {
            Device(true);
            Replay replay = Add(RepeatType.RepeatIndefinitely);
            Assert.True(module.StartReplayForClient(replay));
            // After a stop, calling start again on the same client resumes sending.
            Host.WaitFor(() => Sent() > 4);
            Assert.True(module.StopReplayForClient(replay));
            int stoppedAt = Sent();
            Assert.True(module.StartReplayForClient(replay));
            Host.WaitFor(() => Sent() > stoppedAt + 4);

            // Taking the device offline ends every running replay at once and no more frames go
            // out. The client's IsReplayRunning flag stays true, because this path does not clear
            // it.
            Device(false);
            Assert.Equal(0, module.RunningReplayClients);
            stoppedAt = Sent();
            Thread.Sleep(100);
            Assert.Equal(stoppedAt, Sent());
            Assert.True(replay.IsReplayRunning);
        }

        [Fact]
        public void ADeviceThatIsOfflineReportsCode8UntilItComesOnline()
        {
            Device(false);
            Replay replay = Add(RepeatType.RepeatNTimes, 1);
            bool started = true;
            // started begins true, so the following assertion proves the call returned false along
            // with reporting code 8 for the platform.
            Assert.Contains("71.530.8 Error OK [Platform1]", Host.Messages(() => started = module.StartReplayForClient(replay)));
            Assert.False(started);

            Device(true);
            Assert.True(module.StartReplayForClient(replay));
            // Once the device is online, the same client starts and a single pass sends all three
            // frames.
            Host.WaitFor(() => Sent() == 3);
        }

        [Fact]
        public void LogsThatCantBeReplayedReportCode10Or11()
        {
            Device(true);
            Replay replay = Add(RepeatType.RepeatNTimes, 1);
            // A LIN log gives code 11, which names both the log path and the platform.
            File.WriteAllText(log, "LIN\n0.000 1 21 Rx std 01\n");
            Assert.Contains("71.530.11 Error OK [" + log + ", Platform1]", Host.Messages(() => Assert.False(module.StartReplayForClient(replay))));

            // A header with no frames, an unknown direction "Up", a MOST header, and later a
            // missing file all give code 10.
            foreach (string content in new[] { "CAN\n", "CAN\n0.000 1 100 Up std 01\n", "MOST\n0.000 1 100 Rx std 01\n" })
            {
                File.WriteAllText(log, content);
                Assert.Contains("71.530.10 Error OK [" + log + ", Platform1]", Host.Messages(() => Assert.False(module.StartReplayForClient(replay))));
            }
            File.Delete(log);
            Assert.Contains("71.530.10 Error OK [" + log + ", Platform1]", Host.Messages(() => Assert.False(module.StartReplayForClient(replay))));
            // No frame was sent by any of the failed starts.
            Assert.Equal(0, Sent());
        }

        [Fact]
        public void ReplayClientsMustBeNamedAddedAndAddedOnce()
        {
            Replay replay = new Replay();
            // A module with no PlatformName reports "Unknown". A client that was never added gets
            // code 8 on start and code 9 on stop, and adding the same client twice gives code 6.
            Assert.Contains("71.530.6 Error OK [Unknown]", Host.Messages(() => Assert.False(new BusNavigatorMonitoringDAQ(platform).AddReplayClient(replay))));
            Assert.Contains("71.530.8 Error OK [Platform1]", Host.Messages(() => Assert.False(module.StartReplayForClient(replay))));
            Assert.Contains("71.530.9 Error OK [Platform1]", Host.Messages(() => Assert.False(module.StopReplayForClient(replay))));
            Assert.True(module.AddReplayClient(replay));
            Assert.Contains("71.530.6 Error OK [Platform1]", Host.Messages(() => Assert.False(module.AddReplayClient(replay))));
        }
    }
}
