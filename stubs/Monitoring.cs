// Stands in for the host's monitoring library, which is not available here: the frame and
// filter interfaces, the time-sorted list and the monitoring events.
using System;
using System.Collections;
using System.Collections.Generic;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Monitoring.DataService.Data;

namespace torneTec.BusNavigator.Monitoring
{
    public interface ITimeStamp
    {
        double TimeStamp { get; }
        object Item { get; }
    }

    public interface IMonitoringFrame : ITimeStamp
    {
        object AsDatagram { get; }
        double OnlineTimestamp { get; set; }
        double ApplicationTimestamp { get; }
        UInt32 BusID { get; }
        UInt16 DLC { get; }
        double DeltaTime { get; set; }
        Direction Direction { get; }
        int FrameID { get; }
        bool passesFilters(List<IBusFrameFilter> passFilters, List<IBusFrameFilter> blockFilters);
        byte[] Payload { get; }
        string UniqueID { get; }
    }

    public interface ICanMonitoringFrame : IMonitoringFrame
    {
    }

    public interface ILinMonitoringFrame : IMonitoringFrame
    {
    }

    public interface IBusFrameFilter
    {
        bool matchesFilter(IMonitoringFrame frame);
    }

    public interface ITimeSortedLinkedList : IEnumerable<ITimeStamp>
    {
        int Count { get; }
    }

    /// <summary>
    /// Items kept in TimeStamp order; items with equal stamps keep the order they were added in.
    /// </summary>
    public class TimeSortedLinkedList : ITimeSortedLinkedList
    {
        private readonly LinkedList<ITimeStamp> items = new LinkedList<ITimeStamp>();

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(ITimeStamp item)
        {
            LinkedListNode<ITimeStamp> node = items.Last;
            while (node != null && node.Value.TimeStamp > item.TimeStamp)
                node = node.Previous;
            if (node == null)
                items.AddFirst(item);
            else
                items.AddAfter(node, item);
        }

        /// <summary>
        /// Takes out the items stamped at or before timeStamp and returns them in order.
        /// </summary>
        public ITimeSortedLinkedList Remove(double timeStamp)
        {
            TimeSortedLinkedList removed = new TimeSortedLinkedList();
            while (items.First != null && items.First.Value.TimeStamp <= timeStamp)
            {
                removed.items.AddLast(items.First.Value);
                items.RemoveFirst();
            }
            return removed;
        }

        public void Clear()
        {
            items.Clear();
        }

        public IEnumerator<ITimeStamp> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The start and stop of one monitoring run, each returned once, as soon as the conversions
    /// show its tick, stamped in seconds on the online clock.
    /// </summary>
    public class MonitoringEvents : IMonitoringEvents
    {
        private readonly List<IMonitoringEvent> events = new List<IMonitoringEvent>();

        public List<IMonitoringEvent> TryAddEvents(IMonitoringTimestampConversions timestampConversions)
        {
            List<IMonitoringEvent> newEvents = new List<IMonitoringEvent>();
            TryAddEvent(newEvents, MonitoringEventType.RealTimeStarted, timestampConversions.MonitoringStart_PerfT, timestampConversions);
            TryAddEvent(newEvents, MonitoringEventType.RealTimeStopped, timestampConversions.MonitoringStop_PerfT, timestampConversions);
            return newEvents;
        }

        private void TryAddEvent(List<IMonitoringEvent> newEvents, MonitoringEventType eventType, Int64 perfT, IMonitoringTimestampConversions timestampConversions)
        {
            if (perfT < 0 || IncludesEvent(eventType) != null)
                return;
            MonitoringEvent monitoringEvent = new MonitoringEvent(eventType,
                timestampConversions.TSecFromI64(timestampConversions.PCOnlineTSFromPerfT(perfT)));
            events.Add(monitoringEvent);
            newEvents.Add(monitoringEvent);
        }

        public IMonitoringEvent IncludesEvent(MonitoringEventType eventType)
        {
            return events.Find(e => e.EventType == eventType);
        }

        private class MonitoringEvent : IMonitoringEvent
        {
            public MonitoringEvent(MonitoringEventType eventType, double onlineTimestamp)
            {
                EventType = eventType;
                OnlineTimestamp = onlineTimestamp;
            }

            public MonitoringEventType EventType { get; private set; }
            public double OnlineTimestamp { get; private set; }

            public double TimeStamp
            {
                get { return OnlineTimestamp; }
            }

            public object Item
            {
                get { return this; }
            }
        }
    }
}
