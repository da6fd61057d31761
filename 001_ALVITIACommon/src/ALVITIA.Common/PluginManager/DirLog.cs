using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace ALVITIA.Common.PluginManager
{
    /// <summary>
    /// Клсс для ведения простых журналов для отдельных директорий
    /// </summary>
    public class DirLog
    {
        #region Статические поля и методы
        private static Dictionary<string, WeakReference> _logs = new Dictionary<string, WeakReference>();

        /// <summary>
        /// Возвращает единственный объект DirLog для заданного пути к файлу журнала. Этот метод кеширует все созданные объекты в соответствии с путём.
        /// При запросе объекта, если ещё жив объект с таким путём, возвращается он.
        /// </summary>
        /// <param name="path">Путь к файлу журнала, в который идёт запись</param>
        /// <param name="Append">Дозаписи данных в файл или перезаписи данных файла</param>
        /// <returns>Объект типа DirLog записывающий данные в файл path</returns>
        public static DirLog GetInstance4Dir(string path, bool Append)
        {
            if(_logs.ContainsKey(path))
            {
                WeakReference wr = _logs[path];
                DirLog log = (DirLog) wr.Target;
                if(log != null)
                    return  log;
                else
                    return  CreateLogInternal(path, Append);
            }
            else
                return CreateLogInternal(path, Append);
        }

        private static DirLog CreateLogInternal(string path, bool Append)
        {
            DirLog curLog = new DirLog(path, Append);
            _logs[path] = new WeakReference(curLog);
            return curLog;
        }

        #endregion

        #region Поля

        StreamWriter _trace;
        bool _needTimeStamp;
        string _timeStampFormat;

        #endregion Поля

        #region Свойства

        public string TimeStampFormat
        {
            get { return _timeStampFormat; }
            set { _timeStampFormat = value; }
        }

        public bool TimeStamp
        {
            get { return _needTimeStamp; }
            set { _needTimeStamp = value; }
        }

        #endregion

        #region Конструкторы

        private DirLog(string LogFilePath, bool Append)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
            // Файл открыт и для других записывающих: писатель потерянного объекта закрывается лишь при сборке мусора
            _trace = new StreamWriter(new FileStream(LogFilePath, Append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite));
        }

        #endregion

        #region Методы

        /// <summary>
        /// Записывает символ новой строки в журнальный файл
        /// </summary>
        public void WriteLine()
        {
            _trace.WriteLine();
            _trace.Flush();
        }
        /// <summary>
        /// Записывает строку в журнальный файл
        /// </summary>
        /// <param name="value">Записываемая строка</param>
        public void WriteLine(string value)
        {
            _trace.WriteLine(formatMessage(value));
            _trace.Flush();
        }

        public void WriteLine(string format, object arg0)
        {
            _trace.WriteLine(formatMessage(string.Format(format, arg0)));
            _trace.Flush();
        }
        /// <summary>
        /// Записывает строку в журнальный файл
        /// </summary>
        /// <param name="format">Формат записываемой строки</param>
        /// <param name="arg0">Первый аргумент</param>
        /// <param name="arg1">Второй аргумент</param>
        public void WriteLine(string format, object arg0, object arg1)
        {
            _trace.WriteLine(formatMessage(string.Format(format, arg0, arg1)));
            _trace.Flush();
        }
        /// <summary>
        /// Записывает строку в журнальный файл
        /// </summary>
        /// <param name="format">Формат записываемой строки</param>
        /// <param name="args">Аргументы для записи</param>
        public void WriteLine(string format, params object[] args)
        {
            _trace.WriteLine(formatMessage(string.Format(format, args)));
            _trace.Flush();
        }

        private string formatMessage(string Value)
        {
            string message = "";
            if (_needTimeStamp)
                message += String.Format("Trd_{2:00} {0}: {1}", DateTime.Now.ToString(_timeStampFormat), Value, Thread.CurrentThread.ManagedThreadId);
            else
                message += Value;
            return message;
        }

        #endregion
    }

}
