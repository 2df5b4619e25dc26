// Stands in for the host's log file reader, whose format is not available here: a plain stand-in
// that reads the plain text log described in README.md (a bus line, then one frame a line).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace torneTec.BusNavigator.BusNavigatorCommonTypes
{
    public enum LogFileBusType
    {
        CAN,
        LIN
    }

    public class LogFileSectionInfo
    {
        public uint NumFrames { get; internal set; }
    }

    public class LogFileCookie
    {
        public enum LogFileCookieStateEnum
        {
            OK,
            ERROR
        }

        internal List<CanLinLogFileLine> Lines = new List<CanLinLogFileLine>();

        public LogFileCookieStateEnum State { get; internal set; }
        public LogFileBusType BusType { get; internal set; }

        /// <summary>
        /// One section holding all frames, or none for a file without frames.
        /// </summary>
        public LogFileSectionInfo[] SectionInfos { get; internal set; }

        public int NumSections
        {
            get { return SectionInfos.Length; }
        }
    }

    public interface IGenericLogFileLineContainer
    {
        CanLinLogFileLine CanLinContainer { get; }
    }

    /// <summary>
    /// One CAN or LIN frame of a log file.
    /// </summary>
    public class CanLinLogFileLine : IGenericLogFileLineContainer
    {
        public double ApplicationTime { get; internal set; }
        public double DeltaTime { get; internal set; }
        public uint CANUniqueID { get; internal set; }
        public int FrameID { get; internal set; }
        public bool DirectionRx { get; internal set; }
        public bool ExtendedID { get; internal set; }
        public ushort DataLength { get; internal set; }
        public byte[] Payload { get; internal set; }

        public CanLinLogFileLine CanLinContainer
        {
            get { return this; }
        }
    }

    public static class LogFileHelper
    {
        /// <summary>
        /// Frame ids of bus status and error frames, outside the 29 bit CAN id range.
        /// </summary>
        public const int MagicFrameIdForCANBusStatusFrame = 0x20000000;
        public const int MagicFrameIdForCANErrorFrame = 0x20000001;

        /// <summary>
        /// A missing or unreadable file gives State ERROR.
        /// </summary>
        public static LogFileCookie CreateReadCookie(string logFilePath)
        {
            LogFileCookie cookie = new LogFileCookie();
            cookie.SectionInfos = new LogFileSectionInfo[0];
            try
            {
                string[] lines = File.ReadAllLines(logFilePath).Where(l => l.Trim().Length > 0).ToArray();
                cookie.BusType = (LogFileBusType)Enum.Parse(typeof(LogFileBusType), lines[0].Trim());
                double previousTime = 0.0;
                foreach (string line in lines.Skip(1))
                {
                    CanLinLogFileLine frame = ParseFrame(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                    frame.DeltaTime = cookie.Lines.Count == 0 ? 0.0 : frame.ApplicationTime - previousTime;
                    previousTime = frame.ApplicationTime;
                    cookie.Lines.Add(frame);
                }
                if (cookie.Lines.Count > 0)
                    cookie.SectionInfos = new[] { new LogFileSectionInfo { NumFrames = (uint)cookie.Lines.Count } };
            }
            catch (Exception)
            {
                cookie.State = LogFileCookie.LogFileCookieStateEnum.ERROR;
            }
            return cookie;
        }

        /// <summary>
        /// time, bus id, frame id (hex), Rx or Tx, std or ext, data bytes (hex).
        /// </summary>
        private static CanLinLogFileLine ParseFrame(string[] fields)
        {
            if (fields.Length < 5 || (fields[3] != "Rx" && fields[3] != "Tx") || (fields[4] != "std" && fields[4] != "ext"))
                throw new FormatException("Not a frame line.");
            CanLinLogFileLine frame = new CanLinLogFileLine();
            frame.ApplicationTime = double.Parse(fields[0], CultureInfo.InvariantCulture);
            frame.CANUniqueID = uint.Parse(fields[1], CultureInfo.InvariantCulture);
            frame.FrameID = int.Parse(fields[2], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
            frame.DirectionRx = fields[3] == "Rx";
            frame.ExtendedID = fields[4] == "ext";
            frame.Payload = fields.Skip(5).Select(b => byte.Parse(b, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture)).ToArray();
            frame.DataLength = (ushort)frame.Payload.Length;
            return frame;
        }

        /// <summary>
        /// The frames of a section from startTime on.
        /// </summary>
        public static IEnumerable<IGenericLogFileLineContainer> LineIterator(LogFileCookie cookie, int sectionIdx, double startTime)
        {
            if (sectionIdx < 0 || sectionIdx >= cookie.NumSections)
                throw new ArgumentOutOfRangeException("sectionIdx");
            return cookie.Lines.Where(l => l.ApplicationTime >= startTime).Cast<IGenericLogFileLineContainer>();
        }
    }
}
