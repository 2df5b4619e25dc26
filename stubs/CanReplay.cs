// Stands in for the CAN device driver's replay engine, which is not available here: a plain
// stand-in that sends the frames of its ring buffer, spaced by their timestamps, and records
// what it sent for the device it went online on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CmnDSValueAccessCore;

namespace torneTec.CmnDSValueAccess
{
    public interface ICanReplay
    {
        DSCReplayRingBuffer ReplayRingBuffer { get; }
        void clearFilters();
        void addPassFilter(eDirection direction, uint busIDLower, uint busIDUpper, int frameIDLower, int frameIDUpper);
        void addBlockFilter(eDirection direction, uint busIDLower, uint busIDUpper, int frameIDLower, int frameIDUpper);
        void GoOnline(string vendorName, string interfaceName, uint serialNumber, uint baudrate, uint controllerIndex);
        void GoOffline();
        bool StartReplay(int numberOfPasses, double duration, IBusNavNotification notification);
        void StopReplay();
    }

    /// <summary>
    /// The frames to replay, oldest first; each enqueued frame is copied.
    /// </summary>
    public class DSCReplayRingBuffer
    {
        private readonly Queue<DSCCanFrame> frames = new Queue<DSCCanFrame>();
        private int capacity;

        public bool AllowOverwrite { get; set; }

        /// <summary>
        /// The frames are sent by their ApplicationTimestamp; their DeltaTime is kept as enqueued.
        /// </summary>
        public bool CalcDeltaTime { get; set; }

        public void Setup(int capacity, bool allowOverwrite)
        {
            frames.Clear();
            this.capacity = capacity;
            AllowOverwrite = allowOverwrite;
        }

        public void Grow(int slots)
        {
            capacity += slots;
        }

        public bool NextEnqueueOverwrites
        {
            get { return frames.Count >= capacity; }
        }

        public void EnqueueBusFrame(ICanFrame frame)
        {
            if (NextEnqueueOverwrites)
            {
                if (!AllowOverwrite || frames.Count == 0)
                    throw new InvalidOperationException("Replay ring buffer full.");
                frames.Dequeue();
            }
            DSCCanFrame copy = new DSCCanFrame(frame.Payload.Length);
            copy.ApplicationTimestamp = frame.ApplicationTimestamp;
            copy.DeltaTime = frame.DeltaTime;
            copy.BusID = frame.BusID;
            copy.FrameID = frame.FrameID;
            copy.Direction = frame.Direction;
            copy.DLC = frame.DLC;
            copy.FrameType = frame.FrameType;
            copy.CANBusStatus = frame.CANBusStatus;
            Array.Copy(frame.Payload, copy.Payload, frame.Payload.Length);
            frames.Enqueue(copy);
        }

        internal DSCCanFrame[] ToArray()
        {
            return frames.ToArray();
        }
    }

    public class DSCCanReplay : ICanReplay
    {
        private static readonly Dictionary<uint, List<DSCCanFrame>> sentFrames = new Dictionary<uint, List<DSCCanFrame>>();

        private readonly object myLock = new object();
        private readonly DSCReplayRingBuffer ringBuffer = new DSCReplayRingBuffer();
        private readonly List<ReplayFilter> passFilters = new List<ReplayFilter>();
        private readonly List<ReplayFilter> blockFilters = new List<ReplayFilter>();
        private bool online;
        private uint serialNumber;
        /// <summary>
        /// Set while a replay runs; its own event, so that a stopped run sends nothing more.
        /// </summary>
        private ManualResetEvent runningReplay;

        /// <summary>
        /// The frames sent so far by the device with this serial number, in the order sent.
        /// </summary>
        public static List<DSCCanFrame> SentFrames(uint serialNumber)
        {
            lock (sentFrames)
            {
                List<DSCCanFrame> sent;
                return sentFrames.TryGetValue(serialNumber, out sent) ? new List<DSCCanFrame>(sent) : new List<DSCCanFrame>();
            }
        }

        public DSCReplayRingBuffer ReplayRingBuffer
        {
            get { return ringBuffer; }
        }

        public void clearFilters()
        {
            lock (myLock)
            {
                passFilters.Clear();
                blockFilters.Clear();
            }
        }

        public void addPassFilter(eDirection direction, uint busIDLower, uint busIDUpper, int frameIDLower, int frameIDUpper)
        {
            lock (myLock)
                passFilters.Add(new ReplayFilter(direction, busIDLower, busIDUpper, frameIDLower, frameIDUpper));
        }

        public void addBlockFilter(eDirection direction, uint busIDLower, uint busIDUpper, int frameIDLower, int frameIDUpper)
        {
            lock (myLock)
                blockFilters.Add(new ReplayFilter(direction, busIDLower, busIDUpper, frameIDLower, frameIDUpper));
        }

        public void GoOnline(string vendorName, string interfaceName, uint serialNumber, uint baudrate, uint controllerIndex)
        {
            lock (myLock)
            {
                online = true;
                this.serialNumber = serialNumber;
            }
        }

        public void GoOffline()
        {
            lock (myLock)
            {
                StopReplay();
                online = false;
            }
        }

        /// <summary>
        /// False when offline or already running; else sends the buffered frames on a thread.
        /// </summary>
        public bool StartReplay(int numberOfPasses, double duration, IBusNavNotification notification)
        {
            lock (myLock)
            {
                if (!online || runningReplay != null)
                    return false;
                ManualResetEvent replay = new ManualResetEvent(false);
                runningReplay = replay;
                DSCCanFrame[] frames = ringBuffer.ToArray();
                Thread sender = new Thread(() => Send(frames, numberOfPasses, duration, notification, replay));
                sender.IsBackground = true;
                sender.Start();
                return true;
            }
        }

        public void StopReplay()
        {
            lock (myLock)
            {
                if (runningReplay != null)
                    runningReplay.Set();
                runningReplay = null;
            }
        }

        private void Send(DSCCanFrame[] frames, int numberOfPasses, double duration, IBusNavNotification notification, ManualResetEvent replay)
        {
            try
            {
                Stopwatch elapsed = Stopwatch.StartNew();
                for (int pass = 0; pass < numberOfPasses && frames.Length > 0; pass++)
                {
                    for (int i = 0; i < frames.Length; i++)
                    {
                        double wait = i == 0 ? 0.0 : frames[i].ApplicationTimestamp - frames[i - 1].ApplicationTimestamp;
                        if (replay.WaitOne(TimeSpan.FromSeconds(Math.Max(wait, 0.0))))
                            return;
                        if (elapsed.Elapsed.TotalSeconds >= duration)
                            break;
                        lock (myLock)
                        {
                            if (runningReplay != replay)
                                return;
                            if (Passes(frames[i]))
                                RecordSent(serialNumber, frames[i]);
                        }
                    }
                    if (elapsed.Elapsed.TotalSeconds >= duration)
                        break;
                }
            }
            catch (Exception)
            {
                if (EndRun(replay))
                    notification.InternalErrorOccured();
                return;
            }
            if (EndRun(replay))
                notification.ReplayFinished();
        }

        private bool EndRun(ManualResetEvent replay)
        {
            lock (myLock)
            {
                if (runningReplay != replay)
                    return false;
                runningReplay = null;
                return true;
            }
        }

        private static void RecordSent(uint serialNumber, DSCCanFrame frame)
        {
            lock (sentFrames)
            {
                List<DSCCanFrame> sent;
                if (!sentFrames.TryGetValue(serialNumber, out sent))
                {
                    sent = new List<DSCCanFrame>();
                    sentFrames.Add(serialNumber, sent);
                }
                sent.Add(frame);
            }
        }

        private bool Passes(DSCCanFrame frame)
        {
            return (passFilters.Count == 0 || passFilters.Exists(f => f.Matches(frame)))
                && !blockFilters.Exists(f => f.Matches(frame));
        }

        private class ReplayFilter
        {
            private readonly eDirection direction;
            private readonly uint busIDLower;
            private readonly uint busIDUpper;
            private readonly int frameIDLower;
            private readonly int frameIDUpper;

            public ReplayFilter(eDirection direction, uint busIDLower, uint busIDUpper, int frameIDLower, int frameIDUpper)
            {
                this.direction = direction;
                this.busIDLower = busIDLower;
                this.busIDUpper = busIDUpper;
                this.frameIDLower = frameIDLower;
                this.frameIDUpper = frameIDUpper;
            }

            public bool Matches(DSCCanFrame frame)
            {
                return (direction == eDirection.BOTH || direction == frame.Direction)
                    && frame.BusID >= busIDLower && frame.BusID <= busIDUpper
                    && frame.FrameID >= frameIDLower && frame.FrameID <= frameIDUpper;
            }
        }
    }
}
