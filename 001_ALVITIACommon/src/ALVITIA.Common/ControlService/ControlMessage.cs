/*
 * Holds an ID, a source name, its creation time and a list of ControlInfo entries, and ToString
 * renders them as one text line.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace ALVITIA.Common.ControlService
{
    /// <summary>
    /// KnownType lets a data contract serializer accept MonitorInfo entries in Infos as well as
    /// plain ControlInfo.
    /// </summary>
    [Serializable]
    [KnownType(typeof(MonitorInfo))]
    [KnownType(typeof(ControlInfo))]
    public class ControlMessage
    {
        private StringBuilder _stringBuilder;

        public static readonly String FORMAT = "Time: {0}; Source: {1}; Infos: ";

        /// <summary>
        /// Only the reference is readonly, so callers can add entries after construction.
        /// </summary>
        public readonly List<ControlInfo> Infos = new List<ControlInfo>(1);

        public ControlMessage(int inID, string inSource)
        {
            ID = inID;
            Source = inSource;
            BornTime = DateTime.Now;
        }

        public override string ToString()
        {
            try {
                // Текст собирается заново: в Infos могли добавить новые записи
                _stringBuilder = new StringBuilder(Infos.Count * 100);
                _stringBuilder.AppendFormat(FORMAT, BornTime, Source);
                // Each entry is followed by "; ", so the text always ends with that separator.
                Infos.ForEach(i => _stringBuilder.Append(i.ToString() + "; "));
                return _stringBuilder.ToString();
            } catch (Exception) { }
            // Reached when building the text throws, for example from a null entry, and gives the
            // type name instead.
            return base.ToString();
        }

        public DateTime BornTime
        {
            get;
            private set;
        }

        public string Source
        {
            get;
            private set;
        }

        public int ID
        {
            get;
            private set;
        }
    }
}
