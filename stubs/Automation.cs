// Stands in for the host's automation interfaces library, which is not available here.
namespace torneTec.BusNavigator.Automation
{
    public enum BusType
    {
        CAN,
        LIN,
        FlexRay
    }

    public enum Direction
    {
        Received,
        Transmitted,
        TransmitRequest
    }

    public enum RepeatType
    {
        RepeatNTimes,
        RepeatForDuration,
        RepeatIndefinitely
    }
}

namespace torneTec.BusNavigator.Automation.Internal
{
    public enum ReplayClientUpdateType
    {
        Messages,
        Timings
    }

    /// <summary>
    /// A replay as the host configures it; the host implements it.
    /// </summary>
    public interface IBnReplay
    {
        string ReplayLogFileFullPath { get; }
        RepeatType RepeatType { get; }
        int NumberOfPasses { get; }
        double Duration { get; }
        bool IsReplayRunning { get; set; }
    }
}
