/*
 * Writes text log lines to a file and can collapse repeats. With shortening on, WriteLine buffers
 * lines in blocks of PATTERN_SIZE and compares each full block to the block before it, ignoring
 * the first SkippingCharsCount characters of each line. It writes either the block or one "..."
 * line for a run of matching blocks. Close writes any partial block still buffered before flushing
 * and closing the stream.
 */
namespace ALVITIA.Common.Log.Writer
{
    using System.IO;
    using System.Text;
    using System.Collections.Generic;
    using System.Security.AccessControl;

    /// <summary>
    /// Класс записи в текстовый файл
    /// </summary>
    public class SimpleWriter : BaseWriter
    {
        private readonly StreamWriter _stream;
        /// <summary>
        /// Set once "..." has been written for the current run of repeated blocks, so a run of any
        /// length gives one marker; cleared when a differing block is written.
        /// </summary>
        private bool _is_dots_written;
        public int SkippingCharsCount { get; private set; }

        private const int PATTERN_SIZE = 4;
        private readonly List<string> _current = new List<string>();
        /// <summary>
        /// Holds the last block written; seeded with PATTERN_SIZE empty strings so the first full
        /// block has a same-sized block to compare against.
        /// </summary>
        private readonly List<string> _previous = new List<string>();
        private readonly string DOTS = "...\n";

        public bool IsShortEnabled { get; set; }

        public SimpleWriter(string InFilePath, bool InIsAppend, Encoding InEncoding, int InSkippingChars, bool InIsShortEnabled)
        {
            //For appendmode, should pass FileMode: Append, Access: Write
            var fileStream = new FileStream(InFilePath, InIsAppend ? FileMode.Append : FileMode.Create, FileSystemRights.Write, FileShare.Read, 512, FileOptions.None);
            _stream = new StreamWriter(fileStream, InEncoding);

            IsShortEnabled = InIsShortEnabled;

            for (int i = 0; i < PATTERN_SIZE; i++)
            {
                _previous.Insert(i, string.Empty);
            }
            // Zero or negative values leave SkippingCharsCount at 0, so lines are compared whole.
            if (InSkippingChars > 0)
            {
                this.SkippingCharsCount = InSkippingChars;
            }
        }

        public SimpleWriter(string InFilePath, bool InIsAppend, Encoding InEncoding, bool InIsShortEnabled)
            : this(InFilePath, InIsAppend, InEncoding, BaseWriter.TIME_FORMAT.Length, InIsShortEnabled)
        { }

        /// <summary>
        /// Записывает строку в лог; при включённом сокращении повторяющиеся группы строк заменяются многоточием.
        /// </summary>
        /// <param name="InValue"></param>
        public void WriteLine(string InValue)
        {
            if (!IsShortEnabled)
            {
                lock (_stream)
                {
                    _stream.WriteLine(InValue);
                }
                return;
            }
            // Nothing is written until PATTERN_SIZE lines have been buffered.
            if (_current.Count < _previous.Count)
            {
                _current.Add(InValue);
            }
            if (_current.Count == _previous.Count)
            {
                // Example: blocks A,B,C,D then A,B,C,D again: the second block is dropped and
                // "..." written; a third equal block is dropped silently.
                if (IsStringEqual())
                {
                    _current.Clear();
                    if (!_is_dots_written)
                    {
                        _stream.Write(DOTS);
                        _is_dots_written = true;
                    }
                }
                else
                {
                    WriteCurrentList();
                    _previous.Clear();
                    //заполняем _previous текущими строками
                    _previous.InsertRange(0, _current);
                    _current.Clear();
                    _is_dots_written = false;
                }
            }
        }

        public override void Close()
        {
            // Writes the 0 to 3 lines of an unfinished block.
            WriteCurrentList();
            Flush();
            _stream.Close();
        }

        private bool IsStringEqual()
        {
            if (_current.Count != _previous.Count)
            {
                return false;
            }
            for (int i = 0; i < PATTERN_SIZE; i++)
            {
                // With 3 characters skipped, "001 ok" and "002 ok" match; a line of 3 or fewer
                // characters must match exactly.
                if (_current[i].Length > SkippingCharsCount && _previous[i].Length > SkippingCharsCount)
                {
                    if (_current[i].Substring(SkippingCharsCount) != _previous[i].Substring(SkippingCharsCount))
                    {
                        return false;
                    }
                }
                else
                if (_current[i] != _previous[i])
                {
                    return false;
                }
            }
            return true;
        }

        private void WriteCurrentList()
        {
            for (int i = 0; i < _current.Count; i++)
            {
                _stream.WriteLine(_current[i]);
            }
        }

        protected override void WriteText(string inString)
        {
            // Base-writer text goes through the same shortening.
            WriteLine(inString);
        }

        public override void WriteBinary(RecordType inDirection, byte[] inBuffer)
        {
            throw new System.NotSupportedException();
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override void Dispose()
        {
            try
            {
                // Close has already disposed the stream when Dispose follows it, so that exception
                // is ignored.
                _stream.Dispose();
            }
            catch (System.ObjectDisposedException)
            { }
        }

        public static string GetKey(object inSender)
        {
            return string.Format("{0}.log", GetFilePath(inSender, System.DateTime.Now));
        }
    }
}
