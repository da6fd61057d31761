/*
 * Keeps one process-wide dictionary of log writers, keyed by file path or fixed name, each wrapped
 * so that calls are serialized on the inner writer. GetWriter creates a writer and caches it on
 * first request. StreamsHolder instances only count references: the first one starts a timer that
 * flushes every writer every two seconds, and another that every thirty minutes closes writers
 * whose files have had no write for fifteen minutes. Disposing the last instance stops both timers
 * and closes everything.
 */
namespace ALVITIA.Common.Log.Writer
{
    using System;
    using System.Text;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Хранит коллекцию открытых потоков записи - <see cref="SimpleWriter"/> и <see cref="ComplexWriter"/>.
    /// Отвечает за очистку этой коллекции.
    /// </summary>
    internal class StreamsHolder : IDisposable
    {
        /// <summary>
        /// Shared by all instances and both timers. Every access goes through lock (_streams),
        /// which also serializes the creation and removal of writers.
        /// </summary>
        private static readonly Dictionary<string, BaseWriter> _streams = new Dictionary<string, BaseWriter>();
        private const string Name = "Logger";
        /// <summary>
        /// The code page number passed to Encoding.GetEncoding for the text log files created by
        /// GetWriter.
        /// </summary>
        internal const int FileEncoding = 1251;
        private const int LOG_CLOSE_INTERVAL = 60 * 30 * 1000;        // 30 минут
        private const int LOG_CLOSE_ACTIVE_INTERVAL = 60 * 15 * 1000; // 15 минут
        /// <summary>
        /// The limit is in megabytes. IsMaxSize multiplies it by 1048576, giving 209,715,200 bytes.
        /// </summary>
        private const int LOG_MAXSIZE = 200; //200 MB
        private const int LOG_FLUSH_INTERVAL = 2 * 1000;              // 2 секунды
        /// <summary>
        /// The number of live StreamsHolder instances. The timers exist only while it is above
        /// zero.
        /// </summary>
        private static int _counter;
        private static System.Threading.Timer _flushTimer, _closeTimer;

        public StreamsHolder()
        {
            lock (_streams)
            {
                // Post-increment: only the instance that moves the count from 0 to 1 creates the
                // timers, and later instances share them.
                if (_counter++ == 0)
                {
                    // Both timers first fire one period after creation and then repeat at that
                    // period on thread-pool threads.
                    _flushTimer = new System.Threading.Timer(state => FlushAllStreams(), null, LOG_FLUSH_INTERVAL, LOG_FLUSH_INTERVAL);
                    _closeTimer = new System.Threading.Timer(state => CloseInactiveStreams(), null, LOG_CLOSE_INTERVAL, LOG_CLOSE_INTERVAL);
                }
            }
        }

        public void Dispose()
        {
            lock (_streams)
            {
                _counter--;
                // The last holder disposes the timers and closes everything. CloseStreams(true)
                // removes each writer it closed or found disposed, so the loop below reaches only
                // writers whose Flush threw some other exception.
                if (_counter == 0)
                {
                    _flushTimer.Dispose();
                    _closeTimer.Dispose();
                    CloseStreams(true);
                    foreach (KeyValuePair<string, BaseWriter> kvp in _streams)
                    {
                        kvp.Value.Dispose();
                    }
                }
                else
                {
                    // Other holders remain, so only writers with inactive files are closed.
                    CloseStreams(false);
                }
            }
        }
        private static bool IsStreamActive(string inFilePath)
        {
            // Activity is judged by the file's last write time, not by calls to the writer. A file
            // written 10 minutes ago is active; one written 20 minutes ago is not. A key with no
            // file behind it reports a last write time far in the past, so it counts as inactive.
            return (System.DateTime.Now - new System.IO.FileInfo(inFilePath).LastWriteTime).TotalMilliseconds < LOG_CLOSE_ACTIVE_INTERVAL;
        }
        public static void CloseInactiveStreams()
        {
            CloseStreams(false);
        }

        public static void CloseStreams(bool inIsCloseAll)
        {
            // Keys are collected here and removed after the loop, because a Dictionary cannot be
            // changed while it is enumerated.
            List<string> closedStreams = new List<string>();
            lock (_streams)
            {
                foreach (KeyValuePair<string, BaseWriter> kvp in _streams)
                {
                    try
                    {
                        // Every writer is flushed, including those that stay open.
                        kvp.Value.Flush();
                        if (inIsCloseAll || !IsStreamActive(kvp.Key))
                        {
                            // The key is recorded before Close, so the writer leaves the
                            // dictionary even if Close throws.
                            closedStreams.Add(kvp.Key);
                            kvp.Value.Close();
                        }
                    }
                    catch (System.ObjectDisposedException)
                    {
                        // An already disposed writer is dropped. Any other failure is swallowed
                        // and the writer stays in the dictionary.
                        closedStreams.Add(kvp.Key);
                    }
                    catch
                    { }
                }
                for (int i = 0; i < closedStreams.Count; i++)
                {
                    _streams.Remove(closedStreams[i]);
                }
            }
        }

        private static bool IsMaxSize(string inFilepath)
        {
            try
            {
                // Any error reading the file, such as a missing file, yields false.
                return new System.IO.FileInfo(inFilepath).Length >= LOG_MAXSIZE * 1048576;
            }
            catch (Exception)
            { }
            return false;
        }

        /// <summary>
        /// Returns true as soon as one cached key names an existing file at or above the size
        /// limit. Keys without a file are skipped.
        /// </summary>
        internal static bool CheckForMaxSize()
        {
            lock (_streams)
            {
                foreach (KeyValuePair<string, BaseWriter> file in _streams)
                {
                    if (System.IO.File.Exists(file.Key) && IsMaxSize(file.Key))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void FlushAllStreams()
        {
            lock (_streams)
            {
                // по копии: запись ошибки в журнал может добавить в словарь новый поток
                foreach (var kvp in new List<KeyValuePair<string, BaseWriter>>(_streams))
                {
                    try
                    {
                        kvp.Value.Flush();
                    }
                    catch (Exception ex)
                    {
                        // The failure is logged under the name Logger. That call takes the lock
                        // again on the same thread, which Monitor allows.
                        WriteToFileStream(Name, "FlushAllStreams", ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a text line to the SimpleWriter chosen by SimpleWriter.GetKey for the sender,
        /// creating the writer on first use. Every exception is swallowed here.
        /// </summary>
        internal static void WriteToFileStream(object inSender, string inMethodName, string inData)
        {
            try
            {
                var key = SimpleWriter.GetKey(inSender);
                GetWriter(typeof(SimpleWriter), key).WriteText(inSender, inMethodName, inData);
            }
            catch
            { }
        }

        internal static BaseWriter GetWriter(Type writerType, string key)
        {
            BaseWriter writer;
            lock (_streams)
            {
                // A cached writer is returned as it is, whatever writerType asks for, so each key
                // maps to one writer while its entry lives.
                if (_streams.TryGetValue(key, out writer))
                {
                    return writer;
                }

                if (writerType == typeof(SimpleWriter))
                {
                    // The key is passed to the constructor as its first argument, together with
                    // the code page above.
                    writer = new SimpleWriter(key, true, Encoding.GetEncoding(FileEncoding), false);
                }
                else
                if (writerType == typeof(ComplexWriter))
                {
                    // For binary logs the key is the file path, which is opened for appending.
                    writer = new ComplexWriter(key);
                }
                else
                if (writerType == typeof(SystemLogWriter))
                {
                    writer = new SystemLogWriter();
                }
                else
                if (writerType == typeof(ConsoleWriter))
                {
                    writer = new ConsoleWriter();
                }
                else
                {
                    // Any other type is rejected before anything is added to the dictionary.
                    throw new ArgumentException("Unknown writer of type " + writerType.FullName);
                }
                // Every new writer is wrapped before it is cached, so all callers get the
                // serializing wrapper.
                writer = new SyncronizedWriter(writer);
                _streams.Add(key, writer);
            }
            return writer;
        }
    }

    /// <summary>
    /// Forwards each call to the wrapped writer while holding a lock on that writer, so calls made
    /// through the wrapper from different threads never interleave on it.
    /// </summary>
    internal class SyncronizedWriter : BaseWriter
    {
        private BaseWriter _writer;

        public SyncronizedWriter(BaseWriter writer)
        {
            this._writer = writer;
        }

        /// <summary>
        /// The whole public call is forwarded, so the inner writer does its own formatting.
        /// </summary>
        public override void WriteText(object inSource, string inMethodName, string inInfo)
        {
            lock (_writer)
            {
                _writer.WriteText(inSource, inMethodName, inInfo);
            }
        }

        protected override void WriteText(string InString)
        {
            // тут мы не попадем никогда
        }

        public override void WriteBinary(RecordType InOperationType, byte[] InBuffer)
        {
            lock (_writer)
            {
                _writer.WriteBinary(InOperationType, InBuffer);
            }
        }

        public override void Flush()
        {
            lock (_writer)
            {
                _writer.Flush();
            }
        }

        public override void Close()
        {
            lock (_writer)
            {
                _writer.Close();
            }
        }

        public override void Dispose()
        {
            lock (_writer)
            {
                _writer.Dispose();
            }
        }
    }

    /// <summary>
    /// Writes each message to the Windows event log, using the sender's ToString() as the event
    /// source and registering that source under Logger.SystemEventLogName on first use. Binary and
    /// raw text writes are rejected, and there is nothing to flush or close.
    /// </summary>
    public class SystemLogWriter : BaseWriter
    {
        public override void WriteText(object Sender, string InMethodName, string InString)
        {
            if (!System.Diagnostics.EventLog.SourceExists(Sender.ToString()))
            {
                System.Diagnostics.EventLog.CreateEventSource(Sender.ToString(), Logger.SystemEventLogName);
            }
            // The entry text joins the method name and the message as "method: message".
            System.Diagnostics.EventLog.WriteEntry(Sender.ToString(), string.Format("{0}: {1}", InMethodName, InString));
        }

        protected override void WriteText(string InString)
        {
            throw new System.NotSupportedException();
        }

        public override void WriteBinary(RecordType InDirection, byte[] InBuffer)
        {
            throw new System.NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// A fixed key, so all system-log writing shares one cached writer.
        /// </summary>
        public static string GetKey()
        {
            return "SystemLog";
        }

        public override void Dispose()
        {
        }
    }
}
