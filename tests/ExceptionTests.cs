/*
 * Checks the error-report classes: ErrorMessageReporter.GetReport with a custom source and
 * built-in ones, ExceptionReporter saving to a given file or beside the executable, and
 * UnhandledExceptionsReporter's list of ignored exception types and its reaction to thread
 * exceptions. The ignored-type list and the handler flag are static, so tests that change them
 * undo it in finally.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ALVITIA.Common.Exceptions;
using Xunit;

namespace ALVITIA.Tests
{
    public class ExceptionTests
    {
        /// <summary>
        /// A source whose part comes from a delegate, so a test can make it return text or throw.
        /// </summary>
        private class Source : IReportPartSource
        {
            public Func<string> Part;
            public string GetReportPart() { return Part(); }
            public string ReportPartSourceName { get { return "Custom"; } }
        }

        private class IgnoredException : Exception
        {
        }

        /// <summary>
        /// Derived type used to show that ignoring a type also covers its subclasses.
        /// </summary>
        private class IgnoredSubException : IgnoredException
        {
        }

        [Fact]
        public void ReportHasHatMessageAndOnePartEachSource()
        {
            var report = ErrorMessageReporter.GetReport("Сообщение", new[] { new Source { Part = () => "своя часть" } }, true, true);
            Assert.StartsWith("***** Отчет об ошибке", report);
            Assert.Contains("Программа: ", report);
            Assert.Contains("Сообщение", report);
            // Four is the custom source plus the OS, Application and Net parts checked below.
            Assert.Contains("Об окружении (4 отчётов)", report);
            foreach (var name in new[] { "Custom", "OS", "Application", "Net" })
            {
                // Each source must head exactly one numbered section.
                Assert.Single(report.Split('\n'), l => l.StartsWith("--- Отчёт #") && l.Contains(" от " + name + " ---"));
            }
            Assert.Contains("своя часть", report);
            Assert.EndsWith("***** Конец отчёта *****" + Environment.NewLine, report);
        }

        [Fact]
        public void FailingSourceGivesExceptionDescription()
        {
            // The throwing source must not break the report; its exception becomes that section's
            // text.
            var report = ErrorMessageReporter.GetReport("Сообщение", new[] { new Source { Part = () => throw new FormatException("плохие данные") } }, false, false);
            Assert.Contains("Ошибка при получении данных от источника.", report);
            Assert.Contains("Исключение: System.FormatException", report);
            Assert.Contains("Сообщение: плохие данные", report);
            // Finding this method's name shows the description records where the exception was
            // thrown.
            Assert.Contains(nameof(FailingSourceGivesExceptionDescription), report);
        }

        [Fact]
        public void SaveWritesTheReportOnce()
        {
            var reporter = new ExceptionReporter(new ExceptionDescription(this, new Exception("внешнее", new ArgumentException("внутреннее")), true, true), false);
            var file = Path.GetTempFileName();
            reporter.Save(file);
            // Saving twice must leave the file equal to Report, not holding it twice.
            reporter.Save(file);
            Assert.True(reporter.Saved);
            Assert.Equal(reporter.Report, File.ReadAllText(file));
            Assert.Contains("Сообщение: внутреннее", reporter.Report);
            Assert.Contains("Завершение работы: да", reporter.Report);

            var beside = new ExceptionReporter(new ExceptionDescription(new Exception("x")), false);
            // With no path the report goes next to the executable with .errorlog appended, and
            // Save returns that path.
            var path = beside.Save();
            try
            {
                Assert.Equal(Application.ExecutablePath + ".errorlog", path);
                Assert.Equal(beside.Report, File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void IgnoredTypesIncludeSubclassesAndRefuseNonExceptions()
        {
            // A null handler registers the type with no callback.
            UnhandledExceptionsReporter.AddIgnoredException<IgnoredException>(null);
            try
            {
                Assert.True(UnhandledExceptionsReporter.IsIgnored<IgnoredException>());
                Assert.True(UnhandledExceptionsReporter.IsIgnored<IgnoredSubException>());
                Assert.False(UnhandledExceptionsReporter.IsIgnored<FormatException>());
                // A type that is not an Exception is refused with ArgumentException.
                Assert.Throws<ArgumentException>(() => UnhandledExceptionsReporter.IsIgnored(typeof(string)));
            }
            finally
            {
                UnhandledExceptionsReporter.RemoveIgnoredException<IgnoredException>();
            }
        }

        [Fact]
        public void UnhandledExceptionShowsReportUnlessItsHandlerTakesIt()
        {
            ExceptionDescription handled = null;
            string shown = null;
            // The handler returns true for the exception it took, and no dialog is expected.
            UnhandledExceptionsReporter.AddIgnoredException<IgnoredException>(exd => { handled = exd; return true; });
            UnhandledExceptionsReporter.ExceptionHandlersRegistred = true;
            try
            {
                // OnThreadException raises the ThreadException event directly, so no real failing
                // thread is needed.
                Application.OnThreadException(new IgnoredSubException());
                Assert.IsType<IgnoredSubException>(handled.ExceptionObject);
                Assert.Null(shown);

                // Closes the report dialog whenever it appears and records its controls' texts, so
                // a dialog cannot block the test.
                var timer = Helpers.CloseWhenShown<ExceptionReportDialog>(texts => shown = texts);
                // an ignored type with no handler shows no dialog either
                UnhandledExceptionsReporter.AddIgnoredException<IgnoredException>(null);
                Application.OnThreadException(new IgnoredSubException());
                Assert.Null(shown);
                // A type that is not ignored gets the full path: report built, saved beside the
                // executable and shown.
                Application.OnThreadException(new InvalidOperationException("необработанное"));
                timer.Stop();
                Assert.Contains("Сообщение: необработанное", shown);
                Assert.Contains("Необработанное: да", shown);
                Assert.Contains("Отчет сохранен в файл: " + Application.ExecutablePath + ".errorlog", shown);
            }
            finally
            {
                UnhandledExceptionsReporter.ExceptionHandlersRegistred = false;
                UnhandledExceptionsReporter.RemoveIgnoredException<IgnoredException>();
                // Removes the report file the unhandled exception saved.
                File.Delete(Application.ExecutablePath + ".errorlog");
            }
        }
    }
}
