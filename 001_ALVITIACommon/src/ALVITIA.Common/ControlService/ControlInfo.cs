/*
 * Defines read-only serializable status records carried in control messages. A base record holds
 * event time, status and text, and a monitor variant adds reader ID, card code and event type.
 */
using System;

namespace ALVITIA.Common.ControlService
{
    [Serializable]
    public class ControlInfo
    {
        public ControlInfo(DateTime inEventTime, ControlStatus inStatus, string inInfo)
        {
            EventTime = inEventTime;
            Status = inStatus;
            Info = inInfo;
        }

        public DateTime EventTime
        {
            get;
            private set;
        }

        public ControlStatus Status
        {
            get;
            private set;
        }

        public string Info
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns only the info text, so time and status are left out whenever the object is
        /// formatted.
        /// </summary>
        public override string ToString()
        {
            return Info;
        }
    }

    /// <summary>
    /// SerializableAttribute is not inherited, so the subclass repeats it to be serializable
    /// itself.
    /// </summary>
    [Serializable]
    public class MonitorInfo : ControlInfo
    {
        public MonitorInfo(DateTime inEventTime, ControlStatus inStatus, int inReaderID, string inSource, string inInfo, string inCardCode, EventType inCurrentEventType)
            : base(inEventTime, inStatus, inInfo)
        {
            ReaderID = inReaderID;
            CardCode = inCardCode;
            CurrentEventType = inCurrentEventType;
        }

        public int ReaderID
        {
            get;
            private set;
        }

        public string CardCode //типа карта
        {
            get;
            private set;
        }

        public EventType CurrentEventType
        {
            get;
            private set;
        }
    }
}
