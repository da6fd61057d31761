/*
 * Parses a server text log into timestamped entries, groups them into passes, and separately
 * writes assembly names to a log on a one-day timer. The path overload takes the day from the file
 * name into the static `_date`, opens the file and hands the reader to the core `Parse`. The core
 * `Parse` starts a new entry at each line that begins with a valid time, appends other lines to
 * the current entry's text, then cuts the entry list into `LogPass` objects wherever an entry
 * matches a tag. `_date` is shared static state: `SetDate` must precede `Parse`, and `Parse`
 * restores the default when it finishes. `VersionMemorizer` writes once on `Start`, then re-arms a
 * one-shot timer after each write until `Stop` clears its flag.
 */
namespace ALVITIA.Common.Log
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Globalization;
    using System.IO;
    using ALVITIA.Common.Log.Writer;

    /// <summary>
    /// Класс, реализующий парсинг логов сервера.
    /// </summary>
    public class LogPass
    {
        /// <summary>
        /// Entries of this pass in insertion order. Passes built by `Parse` always hold at least
        /// one entry, which `TimeBegin`, `TimeEnd` and `ToString` rely on; on an empty pass they
        /// throw.
        /// </summary>
        private List<LogPInfo> _trans = new List<LogPInfo>(15);
        #region Properties

        public List<LogPInfo> Transactions
        {
            // Returns a copy, so callers cannot alter the pass, but every read allocates a new
            // list.
            get { return new List<LogPInfo>(_trans); }
        }
        #endregion

        #region Methods

        public void Add(LogPInfo inLogInfo)
        {
            _trans.Add(inLogInfo);
        }

        #endregion

        #region Properties
        public string Info
        {
            get
            {
                if (_trans.Count > 0)
                {
                    foreach (var t in _trans)
                    {
                        // The first entry with state `StartNewPass` supplies the text; if there is
                        // none, the result is an empty string.
                        if (t.State == PInfoState.StartNewPass)
                        {
                            return t.AddInfo;
                        }
                    }
                }
                return string.Empty;
            }
        }
        public DateTime TimeBegin
        {
            get
            {
                return _trans[0].Time;
            }
        }
        public DateTime TimeEnd
        {
            get
            {
                return _trans[_trans.Count - 1].Time;
            }
        }
        public PStatus Status
        {
            get
            {
                // Works as a small state machine over the entries. For example, PassBegin then
                // PassEnd gives Attention then Valid. PassBegin, PassBegin, PassEnd gives Error.
                // Entries with neither state leave Unknown.
                PStatus res = PStatus.Unknown;
                foreach (var info in Transactions)
                {
                    if (info.State == PInfoState.PassBegin)
                    {
                        if (res == PStatus.Unknown)
                        {
                            res = PStatus.Attention;
                        }
                        else
                        {
                            // A second PassBegin, even after Valid, is an error.
                            res = PStatus.Error;
                        }
                    }
                    else if (info.State == PInfoState.PassEnd)
                    {
                        if (res == PStatus.Attention)
                        {
                            res = PStatus.Valid;
                        }
                        else
                        {
                            // A PassEnd without a preceding PassBegin gives Error, and once res is
                            // Error every later Begin or End keeps it there.
                            res = PStatus.Error;
                        }
                    }
                    else if (info.State == PInfoState.Exception)
                    {
                        res = PStatus.Error;
                    }
                }
                return res;
            }
        }
        #endregion

        #region Статические члены
        static int BUFFER_LEN = 1024;
        /// <summary>
        /// Default date, used when the file name yields no date; `Parse` resets to it afterwards.
        /// </summary>
        static DateTime _date = new DateTime(1999, 12, 31);
        /// <summary>
        /// Установить дату парсируемого транзакционного лога.
        /// </summary>
        /// <param name="inDate">Дата для парсинга.</param>
        public static void SetDate(DateTime inDate)
        {
            _date = inDate;
        }
        #endregion
        #region Преопределяемые члены

        public override string ToString()
        {
            return string.Format("{0}\t{1}", TimeBegin.ToString(LogPInfo.TIME_FORMAT, CultureInfo.InvariantCulture), Info);
        }
        #endregion

        #region Парсинг лога

        public static List<LogPass> Parse(TextReader inReader, List<LogParseTag> inTags)
        {
            DateTime logTime;
            LogPInfo logPInfo = null;
            // The buffer has exactly the length of the time format, so `ReadBlock` takes only the
            // prefix that could be a timestamp.
            char[] buffer = new char[LogPInfo.TIME_FORMAT.Length];
            StringBuilder sb = new StringBuilder(BUFFER_LEN);

            //
            // Парсинг файла в List<LogPInfo>
            //
            int readed;
            string line;
            var infos = new List<LogPInfo>(60000);
            do
            {
                // время ищется только в начале строки: короткая строка не захватывает начало следующей
                line = inReader.ReadLine();
                // At end of input `line` is null, so the empty reader gives `readed` = 0 and
                // control reaches the else branch that stores the last entry.
                var lineReader = new StringReader(line ?? string.Empty);
                readed = lineReader.ReadBlock(buffer, 0, buffer.Length);
                // Only lines at least as long as the time format can start a new entry.
                if (readed == buffer.Length)        // Если далее находится время в формате LogPInfo.TIME_FORMAT
                {
                    try
                    {
                        // Проверим - действительно-но это время...
                        logTime = DateTime.ParseExact(new string(buffer), LogPInfo.TIME_FORMAT, CultureInfo.InvariantCulture);
                        // ... действительно-но является. добавим переменную в список...
                        if (logPInfo != null)
                        {
                            // `sb` still holds the previous entry's text here, so that entry's
                            // type is parsed before it is stored.
                            logPInfo.ParseType(sb.ToString());
                            infos.Add(logPInfo);
                        }
                        // ... и создадим новый буфер
                        sb = new StringBuilder(BUFFER_LEN);
                        logPInfo = new LogPInfo();
                        // Only the time of day comes from the line; year, month and day come from
                        // `_date`.
                        logPInfo.Time = new DateTime(_date.Year, _date.Month, _date.Day, logTime.Hour, logTime.Minute, logTime.Second, logTime.Millisecond);
                    }
                    catch       // Если не легитимное время.
                    {
                        // A prefix that is not a valid time is kept as ordinary text. Text read
                        // before the first timestamp is discarded when the first entry replaces
                        // `sb`.
                        sb.Append(buffer);
                    }
                }
                else         // Если находится продолжение текущей строки
                {
                    // Запишем в буфер
                    sb.Append(buffer, 0, readed);
                    // Если конец файла, то класс сразу запишем в список транзакционных логов.
                    if (line == null && logPInfo != null)
                    {
                        // Stores the final entry; if no timestamp was ever found, nothing is
                        // added.
                        logPInfo.ParseType(sb.ToString());
                        infos.Add(logPInfo);
                    }
                }
                // The rest of the line is appended with no separator, so continuation lines join
                // the entry's text without line breaks.
                sb.Append(lineReader.ReadToEnd());
            } while (line != null);


            //
            // В зависимости от наличия определенных тегов в логе составляем List<LogPass>
            //
            var res = new List<LogPass>(8000);
            LogPass newPass = new LogPass();
            for (int i = 0; i < infos.Count; i++)
            {
                // An entry opens a new pass when any tag has the same Type and its `TextContains`
                // occurs in `Info`. An empty `TextContains` always matches, so for the
                // `OnStateChanged` tag the type alone decides.
                if (inTags.Exists(inTag => inTag.Tag == infos[i].Type && infos[i].Info.Contains(inTag.TextContains)))
                {
                    newPass = new LogPass();
                    res.Add(newPass);
                }
                // Entries before the first matching tag go into a leading pass, so none are
                // dropped.
                if (res.Count == 0)
                {
                    newPass = new LogPass();
                    res.Add(newPass);
                }
                newPass.Add(infos[i]);
            }
            // Resets the shared date, so a later file without a date in its name does not inherit
            // this one's.
            _date = new DateTime(1999, 12, 31);
            return res;
        }

        /// <summary>
        /// Теги для вырезания из лога сервера.
        /// </summary>
        public static List<LogParseTag> DefaultTags
        {
            get
            {
                return new List<LogParseTag>()
                {
                    new LogParseTag(PInfoType.GetClient, "Card seek"),
                    new LogParseTag(PInfoType.OnStateChanged, string.Empty)
                };
            }
        }
        public static List<LogPass> Parse(string inPath)
        {
            return Parse(inPath, DefaultTags);
        }
        public static List<LogPass> Parse(string inPath, List<LogParseTag> inTags)
        {
            if (!File.Exists(inPath))
            {
                throw new ArgumentException(string.Format("Файл не найден: '{0}'", inPath));
            }
            try
            {
                // Expects the name to end in a `dd.MM.yyyy` date followed by four characters such
                // as `.log`. A shorter name or a non-date throws; the exception is swallowed, and
                // `_date` keeps its previous value.
                string date = inPath.Substring(inPath.Length - 14, 10);
                SetDate(DateTime.ParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture));
            }
            catch
            { }
            using (var reader = new StreamReader(inPath, Encoding.GetEncoding(StreamsHolder.FileEncoding)))
            {
                return Parse(reader, inTags);
            }
        }
        #endregion
    }

    public class VersionMemorizer
    {
        private const string VER_FILE_NAME = "versions";
        /// <summary>
        /// 1000·60·60·24 = 86,400,000 ms, one day.
        /// </summary>
        private const int VER_TIMER_INTERVAL = 1000 * 60 * 60 * 24;     //raz v sutki

        private SimpleLogger _logger;


        /// <summary>
        /// With `AutoReset` off, the timer fires once per `Start` call. `WriteVersions` re-arms it
        /// in `finally`, so the next write comes one interval after the previous one ends.
        /// </summary>
        private readonly System.Timers.Timer _timer;
        /// <summary>
        /// Признак запущенности класса.
        /// </summary>
        private bool _started;
        private readonly List<System.Reflection.Assembly> _assemblies = new List<System.Reflection.Assembly>(1);
        private bool _binarylog;


        public VersionMemorizer(SimpleLogger inLogger, List<System.Reflection.Assembly> inAssemblies)
        {
            if (inLogger == null)
            {
                throw new ArgumentNullException("inLogger");
            }
            if (inAssemblies == null)
            {
                throw new ArgumentNullException("inAssemblies");
            }
            _logger = inLogger;
            if (_logger is Logger)
            {
                // Binary records are possible only when the logger is a `Logger`; the choice is
                // fixed at construction.
                _binarylog = true;
            }
            _assemblies.AddRange(inAssemblies);

            _timer = new System.Timers.Timer(VER_TIMER_INTERVAL);
            _timer.Elapsed += WriteVersions;
            _timer.AutoReset = false;
            _started = false;
        }

        public void Start()
        {
            _started = true;
            // Writes immediately; the `finally` in `WriteVersions` then starts the timer.
            WriteVersions(this, null);
        }

        public void Stop()
        {
            // The timer keeps running until its next tick, where `WriteVersions` returns early
            // without re-arming, which ends the cycle.
            _started = false;
        }

        private void WriteVersions(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!_started)
            {
                return;
            }
            try
            {
                if (_binarylog)
                {
                    WriteVersionsBinary();
                }
                else
                {
                    WriteVersionsConsole();
                }
            }
            catch (Exception ex)
            {
                // Failures are logged as text under the same file name, and the timer is still
                // re-armed.
                _logger.ToLog(VER_FILE_NAME, "WriteVersions", ex.Message);
            }
            finally
            {
                _timer.Start();
            }
        }

        private void WriteVersionsBinary()
        {
            Logger realLogger = (_logger as Logger);
            foreach (var assembly in _assemblies)
            {
                var data = GetDataToWrite(assembly);
                realLogger.ToLogBinary(VER_FILE_NAME, RecordType.AssemblyVersion, data);
            }
        }

        public static byte[] GetDataToWrite(System.Reflection.Assembly inAssembly)
        {
            var s = inAssembly.FullName;
            byte[] data = new byte[s.Length];
            for (int i = 0; i < data.Length; i++)
            {
                // Each char is cast to one byte, keeping only its low 8 bits, so the array length
                // equals the string length.
                data[i] = (byte)s[i];
            }
            return data;
        }

        public void WriteVersionsConsole()
        {
            foreach (var assembly in _assemblies)
            {
                _logger.ToLog(VER_FILE_NAME, "WriteVersionsConsole", assembly.FullName);
            }
        }
    }
}
