/*
 * Base for bus-specific monitoring frames, forwarding common fields from a wrapped bus frame and
 * holding an online timestamp set at construction. It also decides whether a frame passes a set of
 * pass and block filters, and it exposes OnlineTimestamp as the ITimeStamp value. Derived classes
 * add a typed datagram by re-implementing IMonitoringFrame.AsDatagram.
 */
using System;
using System.Collections.Generic;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Monitoring.DataService.Data;
using torneTec.BusNavigator.BusNavigatorCommonTypes;
using CmnDSValueAccessCore;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    public abstract class MonitoringFrame : IMonitoringFrame, ITimeStamp
    {
        private IBusFrame frame;

        /// <summary>
        /// The -1.0 initializer is always overwritten by the constructor.
        /// </summary>
        private double onlineTimestamp = -1.0;

        public MonitoringFrame(IBusFrame frame, double onlineTimestamp)
        {
            this.frame = frame;
            this.onlineTimestamp = onlineTimestamp;
        }

        /// <summary>
        /// Reached only through a MonitoringFrame-typed reference. Subclasses such as the CAN and
        /// FlexRay frames supply working datagrams through the interface instead.
        /// </summary>
        public object AsDatagram
        {
            get { throw new System.NotSupportedException(); }
        }

        public double OnlineTimestamp
        {
            get { return onlineTimestamp; }
            set { onlineTimestamp = value; }
        }

        public double ApplicationTimestamp
        {
            get { return frame.ApplicationTimestamp; }
        }

        public UInt32 BusID
        {
            get { return frame.BusID; }
        }

        public UInt16 DLC
        {
            get { return frame.DLC; }
        }

        /// <summary>
        /// The setter writes through to the wrapped bus frame, so a DeltaTime assigned during
        /// collection is stored on that object.
        /// </summary>
        public double DeltaTime
        {
            get { return frame.DeltaTime; }
            set { frame.DeltaTime = value; }
        }

        /// <summary>
        /// Translates the bus direction enum; any value other than Rx, Tx or TxRq becomes
        /// NotAssigned.
        /// </summary>
        public torneTec.BusNavigator.Monitoring.DataService.Data.Direction Direction
        {
            get
            {
                switch (frame.Direction)
                {
                    case eDirection.DirRx:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.Direction.Rx;
                    case eDirection.DirTx:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.Direction.Tx;
                    case eDirection.DirTxRq:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.Direction.TxRq;
                    default:
                        return torneTec.BusNavigator.Monitoring.DataService.Data.Direction.NotAssigned;
                }
            }
        }

        public int FrameID
        {
            get { return frame.FrameID; }
        }

        /// <summary>
        /// A frame must match at least one pass filter and no block filter. Because of
        /// short-circuit evaluation, block filters are not checked once the pass test fails.
        /// </summary>
        public bool passesFilters(List<IBusFrameFilter> passFilters, List<IBusFrameFilter> blockFilters)
        {
            return passesPassFilters(passFilters) && passesBlockFilters(blockFilters);
        }

        /// <summary>
        /// An empty list passes every frame; otherwise the first matching filter ends the search
        /// with true.
        /// </summary>
        private bool passesPassFilters(List<IBusFrameFilter> passFilters)
        {
            bool result = false;

            if (passFilters.Count == 0)
            {
                result = true;
            }
            else
            {
                foreach (IBusFrameFilter filter in passFilters)
                {
                    if (filter.matchesFilter(this))
                    {
                        result = true;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// An empty list blocks nothing; otherwise the first matching filter ends the search with
        /// false.
        /// </summary>
        private bool passesBlockFilters(List<IBusFrameFilter> blockFilters)
        {
            bool result = true;

            if (blockFilters.Count == 0)
            {
                result = true;
            }
            else
            {
                foreach (IBusFrameFilter filter in blockFilters)
                {
                    if (filter.matchesFilter(this))
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        public byte[] Payload
        {
            get { return frame.Payload; }
        }

        public string UniqueID
        {
            get { return frame.UniqueID; }
        }

        /// <summary>
        /// The ITimeStamp value is the online timestamp given at construction or set later, not the
        /// frame's ApplicationTimestamp.
        /// </summary>
        public double TimeStamp
        {
            get 
            {
                return OnlineTimestamp;
            }
        }

        /// <summary>
        /// Returns the frame itself as the item paired with its timestamp.
        /// </summary>
        public object Item
        {
            get { return this; }
        }
    }
}
