/*
 * Writes a day log for a made-up server source through Logger, then parses it with LogPass.Parse
 * and checks the passes it finds. A unique source name keeps other runs' lines out of the file.
 * The culture is set to ru-RU while writing and restored in finally, and the file name is then
 * expected to end with the date in dd.MM.yyyy form.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ALVITIA.Common.Log;
using ALVITIA.Common.Log.Writer;
using Xunit;

namespace ALVITIA.Tests
{
    public class LogParserTests
    {
        [Fact]
        public void ParseGivesPassesFromServerDayFile()
        {
            var source = "server" + Guid.NewGuid().ToString("N");
            var saved = Thread.CurrentThread.CurrentCulture;
            string path;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                using (var logger = new Logger(Priority.File))
                {
                    // First pass: a card seek, an empty entry, pass begin and pass end, plus the
                    // multi-line entry below, five in all.
                    logger.ToLog(source, PInfoType.GetClient.ToString(), "Card seek '12345'");
                    logger.ToLog(source, PInfoType.TryAccess.ToString(), "");
                    logger.ToLog(source, PInfoType.TryAccess.ToString(), "Pass begin");
                    logger.ToLog(source, PInfoType.TryAccess.ToString(), "Pass end");
                    // a blank line before the next timestamped line
                    logger.ToLog(source, PInfoType.RunWorkflow.ToString(), "шаг\n");
                    // A new card seek starts the second pass, which begins but never ends.
                    logger.ToLog(source, PInfoType.GetClient.ToString(), "Card seek '777'");
                    logger.ToLog(source, PInfoType.TryAccess.ToString(), "Pass begin");
                    // The third pass starts at a state change and ends with an exception.
                    logger.ToLog(source, PInfoType.OnStateChanged.ToString(), "Турникет");
                    logger.ToLog(source, PInfoType.TryAccess.ToString(), new TimeoutException("обрыв"));
                }
                path = SimpleWriter.GetKey(source);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
            Assert.EndsWith("-" + DateTime.Now.ToString("dd.MM.yyyy") + ".log", path);

            var passes = LogPass.Parse(path);

            // Info is the card from "Card seek" for the first two passes and the state-change
            // text, with a leading space, for the third.
            Assert.Equal(new[] { "12345", "777", " Турникет" }, passes.Select(p => p.Info));
            // A completed pass is Valid, a begun but unfinished one Attention, and one ending in
            // an exception Error.
            Assert.Equal(new[] { PStatus.Valid, PStatus.Attention, PStatus.Error }, passes.Select(p => p.Status).ToArray());
            // The multi-line entry stays in the first pass, giving it five transactions.
            Assert.Equal(new[] { 5, 2, 2 }, passes.Select(p => p.Transactions.Count));
            Assert.All(passes, p => Assert.Equal(DateTime.Today, p.TimeBegin.Date));
            Assert.All(passes, p => Assert.True(p.TimeEnd >= p.TimeBegin));
            Assert.InRange(passes[0].TimeBegin, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void MissingFileIsRefused()
        {
            // A file that does not exist is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => LogPass.Parse(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + "-01.01.2026.log")));
        }
    }
}
