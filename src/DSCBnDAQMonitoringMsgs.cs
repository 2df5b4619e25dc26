/*
 * Collects monitoring frames and events into a time-sorted list, letting a frame in only if it
 * passes the current pass and block filters. Before filtering, each frame gets a DeltaTime: the
 * gap to the previous frame with the same UniqueID. That history is updated even for frames the
 * filters reject. Filter calls either replace both filter lists or append to one of them, and
 * MessageList hands stored entries on through the list's Remove.
 */
using System.Collections.Generic;
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.BusNavigatorCommonTypes;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public class DSCBnDAQMonitoringMsgs
    {
        /// <summary>
        /// Holds both accepted frames and events added with addEvent.
        /// </summary>
        private TimeSortedLinkedList messageList;
        /// <summary>
        /// Both lists are passed to the frame's passesFilters. An empty pass list lets every frame
        /// in, and an empty block list blocks none.
        /// </summary>
        private List<IBusFrameFilter> passFilters;
        private List<IBusFrameFilter> blockFilters;
        /// <summary>
        /// Maps a frame's UniqueID to the ApplicationTimestamp of the last frame seen with that ID.
        /// </summary>
        Dictionary<string, double> deltaTimeDict;

        public DSCBnDAQMonitoringMsgs(int initialSize)
        {
            passFilters = new List<IBusFrameFilter>(10);
            blockFilters = new List<IBusFrameFilter>(10);
            messageList = new TimeSortedLinkedList();
            deltaTimeDict = new Dictionary<string, double>(100);
        }

        /// <summary>
        /// Passes remainingTimeRange to the sorted list's Remove and returns its result.
        /// </summary>
        public ITimeSortedLinkedList MessageList(double remainingTimeRange)
        {
            return messageList.Remove(remainingTimeRange);
        }
        public int numMessages()
        {
            return messageList.Count;
        }

        public void clearMessages()
        {
            messageList.Clear();
        }

        public void clearFilters()
        {
            passFilters.Clear();
            blockFilters.Clear();
        }

        /// <summary>
        /// Clearing both lists is enough for a fully open filter, since empty lists pass every
        /// frame.
        /// </summary>
        public void oneFullOpenFilterOnly()
        {
            clearFilters();
        }

        /// <summary>
        /// Replaces all filters with one Rx pass filter whose bus ID range is that single ID, with
        /// int.MaxValue as both message ID bounds.
        /// </summary>
        public void oneBusIdPassFilterOnly(uint unsigned32UniqueID)
        {
            clearFilters();
            passFilters.Add(new DSCBNBusMessageFilter(
                Direction.Rx,
                unsigned32UniqueID,
                unsigned32UniqueID,
                int.MaxValue,
                int.MaxValue));
        }

        /// <summary>
        /// Same as the single pass filter, but the single filter goes into the block list instead.
        /// </summary>
        public void oneBusIdBlockFilterOnly(uint unsigned32UniqueID)
        {
            clearFilters();
            blockFilters.Add(new DSCBNBusMessageFilter(
                Direction.Rx,
                unsigned32UniqueID,
                unsigned32UniqueID,
                int.MaxValue,
                int.MaxValue));
        }

        /// <summary>
        /// Converts the automation direction to the data service direction; any unlisted value
        /// becomes NotAssigned.
        /// </summary>
        private Direction AutomationDir2DataDir(torneTec.BusNavigator.Automation.Direction direction)
        {
            switch (direction)
            {
                case torneTec.BusNavigator.Automation.Direction.Transmitted:
                    return Direction.Tx;
                case torneTec.BusNavigator.Automation.Direction.TransmitRequest:
                    return Direction.TxRq;
                case torneTec.BusNavigator.Automation.Direction.Received:
                    return Direction.Rx;
                default:
                    return Direction.NotAssigned;
            }
        }

        public void addPassFilter(torneTec.BusNavigator.Automation.Direction direction, uint busUniqueIDLower, uint busUniqueIDUpper, int messageIdLower, int messageIdUpper)
        {
            addPassFilter(AutomationDir2DataDir(direction), busUniqueIDLower, busUniqueIDUpper, messageIdLower, messageIdUpper);
        }

        public void addBlockFilter(torneTec.BusNavigator.Automation.Direction direction, uint busUniqueIDLower, uint busUniqueIDUpper, int messageIdLower, int messageIdUpper)
        {
            addBlockFilter(AutomationDir2DataDir(direction), busUniqueIDLower, busUniqueIDUpper, messageIdLower, messageIdUpper);
        }

        /// <summary>
        /// Appends without clearing, so filters build up until clearFilters or one of the "only"
        /// methods runs.
        /// </summary>
        public void addPassFilter(Direction direction, uint busUniqueIDLower, uint busUniqueIDUpper, int messageIdLower, int messageIdUpper)
        {
            passFilters.Add(new DSCBNBusMessageFilter(
                direction, busUniqueIDLower, busUniqueIDUpper, messageIdLower, messageIdUpper));
        }

        public void addBlockFilter(Direction direction, uint busUniqueIDLower, uint busUniqueIDUpper, int messageIdLower, int messageIdUpper)
        {
            blockFilters.Add(new DSCBNBusMessageFilter(
                direction, busUniqueIDLower, busUniqueIDUpper, messageIdLower, messageIdUpper));
        }

        /// <summary>
        /// After this, the next frame for each ID gets DeltaTime 0 again.
        /// </summary>
        public void clearTimeStampHistory()
        {
            deltaTimeDict.Clear();
        }

        public void addEvent(IMonitoringEvent monEvent)
        {
            messageList.Add(monEvent);
        }

        /// <summary>
        /// Example: frames with UniqueID "A" at application times 1.0 and then 1.5 get DeltaTime
        /// 0.0 and 0.5. The second frame's time then becomes the reference for the next one.
        /// </summary>
        public bool addFrame(IMonitoringFrame frame)
        {
            string idStr = frame.UniqueID;

            double preTime =0.0;

            if (this.deltaTimeDict.TryGetValue(idStr, out preTime))
            {
                frame.DeltaTime = frame.ApplicationTimestamp - preTime;
                this.deltaTimeDict[idStr] = frame.ApplicationTimestamp;
            }
            else
            {
                this.deltaTimeDict.Add(idStr, frame.ApplicationTimestamp);
                frame.DeltaTime = 0.0;
            }

            // Filtering runs after the delta update, so a rejected frame still becomes the
            // reference time for the next frame with its ID.
            bool addFrame = frame.passesFilters(passFilters, blockFilters);

            if (addFrame)
            {
                messageList.Add(frame);
            }
            // Returns whether the frame was stored.
            return addFrame;
        }
    }
}
