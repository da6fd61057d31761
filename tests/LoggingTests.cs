/*
 * Exercises the logging library end to end. Logger and SimpleLogger write text lines through
 * SimpleWriter into day files in code page 1251, or to the console, and Logger writes binary
 * records through ComplexWriter. Each test uses a fresh source name so that lines from earlier
 * runs in the same day file cannot disturb it. Files are found by asking the writers' GetKey
 * methods for their paths and are read only after the logger is disposed, except where a timed
 * flush is under test. ReadRecords parses the binary format back so payloads can be compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ALVITIA.Common.Log;
using ALVITIA.Common.Log.Writer;
using Xunit;

namespace ALVITIA.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// Log files are decoded in Windows-1251; the Cyrillic assertions only match if the writer
        /// used the same code page.
        /// </summary>
        private static readonly Encoding Cp1251 = Encoding.GetEncoding(1251);
        /// <summary>
        /// Pattern for the leading hh:mm:ss.fff time stamp, with any padding spaces before the tab
        /// that starts the tag column.
        /// </summary>
        private const string Time = @"\d\d:\d\d:\d\d\.\d{3} *";

        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so the name is unique and valid in a
        /// file name.
        /// </summary>
        private static string NewSource()
        {
            return "src" + Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void LoggerWritesEachSourceIntoItsDayFileInCp1251()
        {
            string first = NewSource(), second = NewSource();
            using (var logger = new Logger(Priority.File))
            {
                logger.ToLog(first, "Start", "Привет {0}", 1);
                logger.ToLog(second, "Stop", "Пока");
                // An exception is logged as its text, so only the start of that line ("type:
                // message") is matched; there is no end anchor because a stack trace may follow.
                logger.ToLog(first, "Fail", new InvalidOperationException("сбой"));
            }

            var firstLines = File.ReadAllLines(SimpleWriter.GetKey(first), Cp1251);
            Assert.Matches("^" + Time + "\tStart\tПривет 1$", firstLines[0]);
            Assert.Matches("^" + Time + "\tFail\tSystem.InvalidOperationException: сбой", firstLines[1]);
            // Column 2 of a tab-split line is the message; the second source's file must hold
            // exactly that one entry.
            Assert.Equal(new[] { "Пока" }, File.ReadAllLines(SimpleWriter.GetKey(second), Cp1251).Select(l => l.Split('\t')[2]));
        }

        [Fact]
        public void OpenLoggerFlushesItsLinesWithinSeconds()
        {
            var source = NewSource();
            using (var logger = new Logger(Priority.File))
            {
                logger.ToLog(source, "Run", "ещё открыт");
                // The logger stays open for 4 seconds, so the line can only be in the file if it
                // was flushed on a timer rather than on disposal.
                System.Threading.Thread.Sleep(4000);
                // FileShare.ReadWrite is needed because the open logger still holds the file for
                // writing.
                using (var reader = new StreamReader(new FileStream(SimpleWriter.GetKey(source), FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Cp1251))
                {
                    Assert.Matches("^" + Time + "\tRun\tещё открыт\r?\n$", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void ConsolePriorityPrintsTheSameLineFormat()
        {
            var output = new StringWriter();
            var saved = Console.Out;
            // Console output is captured in a StringWriter; the finally block restores the real
            // console even if logging throws.
            Console.SetOut(output);
            try
            {
                using (var logger = new SimpleLogger(Priority.Console))
                {
                    logger.ToLog(NewSource(), "Run", "строка\rвторая");
                }
            }
            finally
            {
                Console.SetOut(saved);
            }
            // The carriage return inside the message must come out as a middle dot, so one entry
            // stays on one line.
            Assert.Matches("^" + Time + "\tRun\tстрока·вторая\r?\n$", output.ToString());
        }

        [Fact]
        public void ToLogBinaryWritesComplexWriterRecords()
        {
            var source = NewSource();
            using (var logger = new Logger(Priority.File))
            {
                logger.ToLogBinary(source, RecordType.AssemblyVersion, new byte[] { 1, 2, 3 });
                logger.ToLogBinary(source, RecordType.AssemblyVersion, Encoding.ASCII.GetBytes("ab"));
            }

            // Binary files are keyed by source and date, so the date used here must be the day the
            // records were written.
            var records = ReadRecords(File.ReadAllBytes(ComplexWriter.GetKey(source, DateTime.Now)));
            Assert.Equal(2, records.Length);
            Assert.All(records, r => Assert.Equal((byte)RecordType.AssemblyVersion, r.Type));
            // Each record's stamp is milliseconds since midnight and must fall within the last
            // minute.
            Assert.All(records, r => Assert.InRange(r.Ms, DateTime.Now.TimeOfDay.TotalMilliseconds - 60000, DateTime.Now.TimeOfDay.TotalMilliseconds));
            Assert.Equal(new byte[] { 1, 2, 3 }, records[0].Data);
            Assert.Equal("ab", Encoding.ASCII.GetString(records[1].Data));
        }

        [Fact]
        public void VersionMemorizerWritesBinaryWithLoggerAndTextWithSimpleLogger()
        {
            var assemblies = new[] { typeof(Logger).Assembly, typeof(LoggingTests).Assembly }.ToList();
            // The "versions" source is fixed rather than fresh, so files left by earlier runs are
            // deleted first.
            var binFile = ComplexWriter.GetKey("versions", DateTime.Now);
            var logFile = SimpleWriter.GetKey("versions");
            File.Delete(binFile);
            File.Delete(logFile);

            using (var logger = new Logger(Priority.File))
            {
                new VersionMemorizer(logger, assemblies).Start();
            }
            using (var logger = new SimpleLogger(Priority.File))
            {
                new VersionMemorizer(logger, assemblies).Start();
            }

            var names = assemblies.Select(a => a.FullName).ToArray();
            // With Logger, each assembly becomes one binary record whose payload is its ASCII full
            // name, in list order.
            Assert.Equal(names, ReadRecords(File.ReadAllBytes(binFile)).Select(r => Encoding.ASCII.GetString(r.Data)));
            Assert.Equal(names, File.ReadAllLines(logFile, Cp1251).Select(l => l.Split('\t')[2]));
            // With SimpleLogger, each name becomes a text line tagged WriteVersionsConsole.
            Assert.All(File.ReadAllLines(logFile, Cp1251), l => Assert.Equal("WriteVersionsConsole", l.Split('\t')[1]));
        }

        [Fact]
        public void SimpleWriterShortModeCollapsesRepeatedGroupsSkippingTheTime()
        {
            var path = Path.GetTempFileName();
            var group = new[] { "a", "b", "c", "d" };
            // The last argument turns on short mode, in which repeated groups are collapsed.
            using (var writer = new SimpleWriter(path, false, Cp1251, true))
            {
                for (var i = 0; i < 3; i++)
                {
                    foreach (var line in group)
                    {
                        // Each line is a 12-character time stamp followed by the letter. The three
                        // passes differ only in the time, so the comparison must skip it.
                        writer.WriteLine(string.Format("10:00:0{0}.000{1}", i, line));
                    }
                }
                writer.WriteLine("10:00:09.000e");
                writer.Close();
            }
            // The first group is kept as written, the two repeats become one "..." line, and the
            // different line e ends the run.
            Assert.Equal(new[] { "10:00:00.000a", "10:00:00.000b", "10:00:00.000c", "10:00:00.000d", "...", "10:00:09.000e" },
                File.ReadAllLines(path, Cp1251));
        }

        [Fact]
        public void ValidFileNameHasNoInvalidCharacters()
        {
            var name = SimpleLogger.GetValidFileName("source-12/10/2026\0");
            // Each slash and the trailing null character become dots: "source-12/10/2026\0" gives
            // "source-12.10.2026.".
            Assert.Equal("source-12.10.2026.", name);
            Assert.Equal(-1, name.IndexOfAny(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// One parsed binary record: the millisecond stamp, the record type byte and the payload.
        /// </summary>
        private class Record
        {
            public int Ms;
            public byte Type;
            public byte[] Data;
        }

        /// <summary>
        /// Each record starts with a two-byte big-endian length that counts the 4-byte stamp, the
        /// type byte and the data. For the payload {1,2,3} the length is 8, so the data is length −
        /// 5 = 3 bytes and the next record starts 2 + 8 = 10 bytes later.
        /// </summary>
        private static Record[] ReadRecords(byte[] bytes)
        {
            var list = new System.Collections.Generic.List<Record>();
            for (var pos = 0; pos < bytes.Length;)
            {
                var length = bytes[pos] << 8 | bytes[pos + 1];
                var ms = bytes[pos + 2] << 24 | bytes[pos + 3] << 16 | bytes[pos + 4] << 8 | bytes[pos + 5];
                list.Add(new Record { Ms = ms, Type = bytes[pos + 6], Data = bytes.Skip(pos + 7).Take(length - 5).ToArray() });
                pos += 2 + length;
            }
            return list.ToArray();
        }
    }
}
