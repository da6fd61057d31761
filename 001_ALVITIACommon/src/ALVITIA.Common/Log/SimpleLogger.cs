using System;
using System.IO;
using ALVITIA.Common.Log.Writer;

namespace ALVITIA.Common.Log
{
    /// <summary>
    /// Журнал: передаёт строки писателям из <see cref="StreamsHolder"/> - в консоль, в файл дня источника
    /// и в системный журнал, как велит <see cref="Priority"/>
    /// </summary>
    public class SimpleLogger : IDisposable
    {
        private readonly StreamsHolder _streams = new StreamsHolder();
        private readonly Priority _priority;

        public SimpleLogger(Priority inPriority)
        {
            _priority = inPriority;
        }

        public void ToLog(object inSource, string inMethodName, string inMessage)
        {
            if ((_priority & Priority.Console) == Priority.Console)
            {
                StreamsHolder.GetWriter(typeof(ConsoleWriter), ConsoleWriter.GetKey()).WriteText(inSource, inMethodName, inMessage);
            }
            if ((_priority & Priority.File) == Priority.File)
            {
                StreamsHolder.WriteToFileStream(inSource, inMethodName, inMessage);
            }
            if ((_priority & Priority.EventLog) == Priority.EventLog)
            {
                StreamsHolder.GetWriter(typeof(SystemLogWriter), SystemLogWriter.GetKey()).WriteText(inSource, inMethodName, inMessage);
            }
        }

        public void ToLog(object inSource, string inMethodName, string inFormat, params object[] inArgs)
        {
            ToLog(inSource, inMethodName, string.Format(inFormat, inArgs));
        }

        public void ToLog(object inSource, string inMethodName, Exception inException)
        {
            ToLog(inSource, inMethodName, inException.ToString());
        }

        /// <summary>
        /// Заменяет недопустимые в имени файла символы точкой
        /// </summary>
        public static string GetValidFileName(string inName)
        {
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                inName = inName.Replace(c, '.');
            }
            return inName;
        }

        public void Dispose()
        {
            _streams.Dispose();
        }
    }
}
