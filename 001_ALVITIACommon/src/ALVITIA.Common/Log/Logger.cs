using System;
using System.IO;
using ALVITIA.Common.Log.Writer;

namespace ALVITIA.Common.Log
{
    /// <summary>
    /// Тип двоичной записи <see cref="ComplexWriter"/>
    /// </summary>
    public enum RecordType : byte
    {
        AssemblyVersion
    }

    /// <summary>
    /// Журнал приложения: к текстовым записям <see cref="SimpleLogger"/> добавляет двоичные
    /// </summary>
    public class Logger : SimpleLogger
    {
        /// <summary>
        /// Папка журналов рядом с приложением
        /// </summary>
        public static string LogFolderName = "Log" + Path.DirectorySeparatorChar;

        /// <summary>
        /// Имя системного журнала событий
        /// </summary>
        public static string SystemEventLogName = "ALVITIA";

        public Logger(Priority inPriority)
            : base(inPriority)
        {
        }

        public void ToLogBinary(object inSource, RecordType inType, byte[] inData)
        {
            StreamsHolder.GetWriter(typeof(ComplexWriter), ComplexWriter.GetKey(inSource, DateTime.Now)).WriteBinary(inType, inData);
        }
    }
}
