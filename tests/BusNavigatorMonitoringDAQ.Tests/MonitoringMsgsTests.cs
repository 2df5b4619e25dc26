/*
 * Tests DSCBnDAQMonitoringMsgs in three areas: pass and block filters, per-frame delta times, and
 * handing over frames up to a time cut. Frame wraps a Host.Can frame in a CanMonitoringFrame that
 * carries the same timestamp.
 */
using System.Linq;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Monitoring;
using Xunit;
using AutomationDirection = torneTec.BusNavigator.Automation.Direction;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ.Tests
{
    public class MonitoringMsgsTests
    {
        private static CanMonitoringFrame Frame(uint bus, int id, double time, eDirection direction = eDirection.DirRx)
        {
            return new CanMonitoringFrame(Host.Can(bus, id, time, direction), time);
        }

        [Fact]
        public void PassAndBlockFiltersCheckDirectionBusAndIdBounds()
        {
            DSCBnDAQMonitoringMsgs messages = new DSCBnDAQMonitoringMsgs(100);
            // With no filters set, any frame is accepted, even bus 7 transmitted.
            Assert.True(messages.addFrame(Frame(7, 0x7FF, 1.0, eDirection.DirTx)));

            // Once a pass filter exists, a frame must match its direction, the bus range 1..1 and
            // the inclusive id range 0x100..0x1FF, and the block filter then removes 0x180. So
            // 0x100 and 0x1FF pass, while a Tx frame, bus 2 and id 0x200 all fail.
            messages.addPassFilter(AutomationDirection.Received, 1, 1, 0x100, 0x1FF);
            messages.addBlockFilter(AutomationDirection.Received, 1, 1, 0x180, 0x180);
            Assert.True(messages.addFrame(Frame(1, 0x100, 1.0)));
            Assert.True(messages.addFrame(Frame(1, 0x1FF, 1.0)));
            Assert.False(messages.addFrame(Frame(1, 0x180, 1.0)));
            Assert.False(messages.addFrame(Frame(1, 0x150, 1.0, eDirection.DirTx)));
            Assert.False(messages.addFrame(Frame(2, 0x150, 1.0)));
            Assert.False(messages.addFrame(Frame(1, 0x200, 1.0)));

            // A second pass filter adds to the first, letting bus 2 transmit requests with any id
            // through.
            messages.addPassFilter(AutomationDirection.TransmitRequest, 2, 2, 0, 0x7FF);
            Assert.True(messages.addFrame(Frame(2, 0x150, 1.0, eDirection.DirTxRq)));

            // Accepts bus 3 with any id, up to the 29-bit maximum 0x1FFFFFFF, and rejects bus 4.
            messages.oneBusIdPassFilterOnly(3);
            Assert.True(messages.addFrame(Frame(3, 0x1FFFFFFF, 1.0)));
            Assert.False(messages.addFrame(Frame(4, 0x10, 1.0)));

            // Bus 4 passing here shows that the block-only call also drops the earlier pass
            // filters.
            messages.oneBusIdBlockFilterOnly(3);
            Assert.False(messages.addFrame(Frame(3, 0x10, 1.0)));
            Assert.True(messages.addFrame(Frame(4, 0x10, 1.0)));
        }

        [Fact]
        public void DeltaTimesArePerFrameIdAndCountFilteredFrames()
        {
            DSCBnDAQMonitoringMsgs messages = new DSCBnDAQMonitoringMsgs(100);
            // Trace: 0x10 at 1.0 is first, so 0; 0x20 at 1.1 is blocked but still first, so 0;
            // 0x10 at 1.25 gives 0.25; bus 2 0x10 is first on its bus, so 0; 0x20 at 1.5 gives 0.4
            // from the blocked 1.1. Blocked frames therefore still update the history, and it is
            // kept per bus as well as per id.
            messages.addBlockFilter(AutomationDirection.Received, 1, 1, 0x20, 0x20);
            CanMonitoringFrame[] frames = { Frame(1, 0x10, 1.0), Frame(1, 0x20, 1.1), Frame(1, 0x10, 1.25), Frame(2, 0x10, 1.3), Frame(1, 0x20, 1.5) };
            foreach (CanMonitoringFrame frame in frames)
                messages.addFrame(frame);
            // Rounding to nine places absorbs floating error such as 1.5 - 1.1.
            Assert.Equal(new[] { 0.0, 0.0, 0.25, 0.0, 0.4 }, frames.Select(f => System.Math.Round(f.DeltaTime, 9)));

            // After clearing, 0x10 at 2.0 counts as the first sighting, so its delta is 0 and not
            // 0.75.
            messages.clearTimeStampHistory();
            CanMonitoringFrame next = Frame(1, 0x10, 2.0);
            messages.addFrame(next);
            Assert.Equal(0.0, next.DeltaTime);
        }

        [Fact]
        public void MessageListHandsOverTheTimeSortedFramesUpToTheCut()
        {
            DSCBnDAQMonitoringMsgs messages = new DSCBnDAQMonitoringMsgs(100);
            // Frames are added out of time order to show that MessageList sorts them.
            foreach (double time in new[] { 3.0, 1.0, 2.5, 2.0, 5.0 })
                messages.addFrame(Frame(1, 0x10, time));

            // The cut takes every frame with a timestamp at or below it, in time order, and
            // removes those frames. That leaves 3.0 and 5.0, so a cut at 2.9 returns nothing and a
            // cut at 10 returns the rest.
            Assert.Equal(new[] { 1.0, 2.0, 2.5 }, messages.MessageList(2.5).Select(f => f.TimeStamp));
            Assert.Equal(2, messages.numMessages());
            Assert.Empty(messages.MessageList(2.9));
            Assert.Equal(new[] { 3.0, 5.0 }, messages.MessageList(10.0).Select(f => f.TimeStamp));
        }
    }
}
