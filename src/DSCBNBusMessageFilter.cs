/*
 * Decides whether one monitoring frame passes a filter made of a direction plus a bus ID range and
 * a frame ID range. A bound equal to its type's MaxValue is not checked, and ANY on either the
 * filter or the frame matches every direction, so the default constructor gives a filter that lets
 * every frame through.
 */
using System;
using torneTec.BusNavigator.Monitoring;
using torneTec.BusNavigator.Monitoring.DataService.Data;

namespace torneTec.BusNavigator.BusNavigatorMonitoringDAQ
{
    /// <remarks>
    /// <para><i>Internal use only.</i></para>
    ///  Class to define a bus messages filter (used by filter management).
    /// </remarks>
    public class DSCBNBusMessageFilter: IBusFrameFilter
    {
        private torneTec.BusNavigator.Monitoring.DataService.Data.Direction direction;
        private UInt32 busIDLower;
        private UInt32 busIDUpper;
        private int frameIDLower;
        private int frameIDUpper;

        /// <summary>
        /// Every bound starts at MaxValue, which means no bound, and the direction starts at ANY,
        /// so this filter matches all frames until a property is set.
        /// </summary>
        public DSCBNBusMessageFilter()
        {
            this.direction = torneTec.BusNavigator.Monitoring.DataService.Data.Direction.ANY;
            this.busIDLower = UInt32.MaxValue;
            this.busIDUpper = UInt32.MaxValue;
            this.frameIDLower = int.MaxValue;
            this.frameIDUpper = int.MaxValue;
        }

        public DSCBNBusMessageFilter(Direction direction, UInt32 busIDLower, UInt32 busIDUpper, int messageIDLower, int messageIDUpper)
        {
            this.direction = direction;
            this.busIDLower = busIDLower;
            this.busIDUpper = busIDUpper;
            this.frameIDLower = messageIDLower;
            this.frameIDUpper = messageIDUpper;
        }

        /// <summary>
        /// All five tests are combined with AND. For example, with bus IDs 2 to 5 and frame IDs
        /// MaxValue to 0x100, a frame on bus 7 fails the bus upper test, while a frame on bus 3
        /// with ID 0x80 passes because the unset lower frame bound is skipped.
        /// </summary>
        public bool matchesFilter(IMonitoringFrame frame)
        {
            Boolean ret = false;
            // The filter and the frame are compared directly only when neither of them is ANY.
            ret =
                Direction.ANY == frame.Direction ||
                Direction.ANY == direction ||
                frame.Direction == direction;

            // Because MaxValue means no bound, a bound set to MaxValue cannot limit the range to
            // that one value. If the lower bound is above the upper bound, no frame matches unless
            // one of them is MaxValue.
            ret &=
                frame.BusID >= busIDLower || UInt32.MaxValue == busIDLower;
            ret &=
                frame.BusID <= busIDUpper || UInt32.MaxValue == busIDUpper;
            ret &=
                frame.FrameID >= frameIDLower || int.MaxValue == frameIDLower;
            ret &=
                frame.FrameID <= frameIDUpper || int.MaxValue == frameIDUpper;
            return ret;

        }

        public Direction Direction
        {
            get
            {
                return direction;
            }

            set
            {
                direction = value;
            }
        }


        public UInt32 BusIDLower
        {
            get
            {
                return busIDLower;
            }

            set
            {
                busIDLower = value;
            }
        }

        public UInt32 BusIDUpper
        {
            get
            {
                return busIDUpper;
            }

            set
            {
                busIDUpper = value;
            }
        }

        public int FrameIDLower
        {
            get
            {
                return frameIDLower;
            }

            set
            {
                frameIDLower = value;
            }
        }

        public int FrameIDUpper
        {
            get
            {
                return frameIDUpper;
            }

            set
            {
                frameIDUpper = value;
            }
        }
    }
}
