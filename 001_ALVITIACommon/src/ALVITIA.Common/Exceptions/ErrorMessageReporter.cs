/*
 * Builds plain-text error reports from a message plus sections gathered from report part sources,
 * and saves them to a file or sends them by mail. Three internal sources describe the operating
 * system, the running Windows Forms application and the network, and the static constructor
 * registers them in a collection shared by all reports. GetReport writes an optional header, the
 * message and one numbered section per source, taking the sources through CollectReports, which
 * turns a failing source into an error section instead of stopping the report. An instance holds
 * one built report and a Saved flag that keeps Save from writing it twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using System.Windows.Forms;
using ALVITIA.Common.Mail;

namespace ALVITIA.Common.Exceptions
{
    internal class ReportPartOS : IReportPartSource
    {
        public string GetReportPart()
        {
            var resultBuilder = new StringBuilder();
            // Environment.TickCount is milliseconds since system start; multiplying by
            // TicksPerMillisecond gives TimeSpan ticks, so 90000 ms prints as 00:01:30.
            var upTime = new TimeSpan(Environment.TickCount * TimeSpan.TicksPerMillisecond);
            resultBuilder.AppendFormat("Версия ОС: {0}\n", Environment.OSVersion);
            resultBuilder.AppendFormat("Версия CLR: {0}\n", Environment.Version);
            resultBuilder.AppendFormat("Системная директория: {0}\n", Environment.SystemDirectory);
            resultBuilder.AppendFormat("Имя пользователя: {0}\n", Environment.UserName);
            resultBuilder.AppendFormat("Рабочее время: {0}\n", upTime);
            resultBuilder.AppendFormat("Процессоров: {0}\n", Environment.ProcessorCount);
            resultBuilder.AppendFormat("AppData path: {0}\n", Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData));
            resultBuilder.AppendFormat("personal path: {0}\n", Environment.GetFolderPath(
                Environment.SpecialFolder.Personal));
            // Appending null adds nothing, so this line appears only when HasShutdownStarted is
            // true.
            resultBuilder.Append(Environment.HasShutdownStarted ? "БЫЛА НАЧАТА ПЕРЕЗАГРУЗКА!\n" : null);
            return resultBuilder.ToString();
        }

        public string ReportPartSourceName
        {
            get { return "OS"; }
        }
    }

    internal class ReportPartApp : IReportPartSource
    {
        public string GetReportPart()
        {
            var resultBuilder = new StringBuilder();
            resultBuilder.AppendFormat("Исполняемый файл: {0}\n", Application.ExecutablePath);
            resultBuilder.AppendFormat("Параметры: {0}\n", Environment.CommandLine);
            resultBuilder.AppendFormat("Текущая директория: {0}\n", Environment.CurrentDirectory);

            resultBuilder.AppendFormat("открытых форм: {0}\n", Application.OpenForms.Count);
            var index = 0;
            // Forms are numbered from 1 in enumeration order, and flags for disposed, modal and
            // top-level forms follow on the same line.
            foreach (Form form in Application.OpenForms)
            {
                index++;
                resultBuilder.AppendFormat("  №{0} - {1} ({2}) {3}", index, form.Text, form.Name, form.WindowState);
                if (form.IsDisposed) resultBuilder.Append(" *(Disposed!)* ");
                if (form.Modal) resultBuilder.Append(" *Modal* ");
                if (form.TopLevel) resultBuilder.Append(" *Parent* ");
                resultBuilder.AppendLine();
            }

            return resultBuilder.ToString();
        }

        public string ReportPartSourceName
        {
            get { return "Application"; }
        }
    }

    internal class ReportPartNet : IReportPartSource
    {
        public string GetReportPart()
        {
            var resultBuilder = new StringBuilder();
            resultBuilder.AppendFormat("NetBios имя: {0}\n", Environment.MachineName);
            resultBuilder.AppendFormat("DNS имя: {0}\n", Dns.GetHostName());
            resultBuilder.AppendFormat("Имя домена: {0}\n", Environment.UserDomainName);
            resultBuilder.Append("IP адреса:\n");
            // The host name is resolved again through DNS to list its addresses; a resolution
            // failure throws out of GetReportPart, and CollectReports records it as an error
            // section.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            for (var i = 0; i < host.AddressList.Length; i++)
            {
                resultBuilder.AppendFormat(host.AddressList[i].ToString());
                // A separator goes only between addresses, so two addresses print as "a, b" with
                // no trailing comma or line break.
                if (i < host.AddressList.Length - 1) resultBuilder.Append(", ");
            }
            return resultBuilder.ToString();
        }


        public string ReportPartSourceName
        {
            get { return "Net"; }
        }
    }

    /// <summary>
    /// Класс оболочка для типа ExceptionDescription,
    /// сформтрованного для более читабельного вывода при отображении в любом письме.
    /// Если обработчик не специализированный, то стандартный
    /// сохраняет данные в файл.
    /// У отчета есть возможность добавления пользовательских источников,
    /// чтобы отчет имел информацию, полезную для отлавливания ошибки.
    /// </summary>
    public class ErrorMessageReporter
    {
        /// <summary>
        /// хранит отчет об ошибке или сообщение
        /// </summary>
        private string _report;

        /// <summary>
        /// Created once in the static constructor and exposed through RegistredSources, so sources
        /// added there are used by every report that collects from registered sources.
        /// </summary>
        private static readonly ReportPartSourceCollection DataSources;

        static ErrorMessageReporter()
        {
            DataSources = new ReportPartSourceCollection();
            // Mail sending starts disabled, and the three standard sources are added in the order
            // OS, Application, Net.
            EnableEMailSending = false;

            // регистрируем стандартные источники
            RegistredSources.Add(new ReportPartOS());
            RegistredSources.Add(new ReportPartApp());
            RegistredSources.Add(new ReportPartNet());
        }

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке, которое станет отчетом</param>
        /// <param name="customSources">Источники отчета</param>
        /// <param name="collectFromRegistered">Нужно ли собирать данные из зарегистрированных источников</param>
        /// <param name="prependHat">Нужно ли эпереди добавлять информацию о программе</param>
        public ErrorMessageReporter(string errorMessage, IEnumerable<IReportPartSource> customSources, bool collectFromRegistered, bool prependHat)
        {
            // The report is built once here, so later changes to the registered sources do not
            // alter it.
            Report = GetReport(errorMessage, customSources, collectFromRegistered, prependHat);
        }

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке, которое станет отчетом</param>
        public ErrorMessageReporter(string errorMessage)
            : this(errorMessage, null, false, false)
        {
        }

        /// <summary>
        /// Получает коллекцию обработчиков отчета
        /// </summary>
        public static ReportPartSourceCollection RegistredSources
        {
            get { return DataSources; }
        }

        /// <summary>
        /// Возвращает или задает хранимый отчет об ошибке
        /// </summary>
        public string Report
        {
            get { return _report; }
            protected set
            {
                _report = value;
                // Assigning a new report resets Saved so the next Save writes it.
                Saved = false;
            }
        }

        /// <summary>
        /// Возвращает или задает разрешено ли отправлять сообщения по Email
        /// </summary>
        public static bool EnableEMailSending { get; set; }

        /// <summary>
        /// Сохранен ли отчет полностью
        /// </summary>
        public bool Saved { get; private set; }

        /// <summary>
        /// Собирает данные для отчета
        /// </summary>
        /// <param name="customSources">Источники данных</param>
        /// <param name="collectFromRegistered">Нужно ли собирать данные из зарегистрированных источников</param>
        protected static Dictionary<string, string> CollectReports(
            IEnumerable<IReportPartSource> customSources, bool collectFromRegistered)
        {
            IEnumerable<IReportPartSource> sources;

            // определяем какой набор обработчиков применим для сбора данных
            if (collectFromRegistered)
            {
                if (customSources != null)
                {
                    var allSources = new List<IReportPartSource>();
                    allSources.AddRange(customSources);
                    allSources.AddRange(DataSources);
                    sources = allSources;
                }
                else
                {
                    sources = DataSources;
                }
            }
            else if (customSources != null)
            {
                sources = customSources;
            }
            else sources = null;

            var result = new Dictionary<string, string>();

            if (sources != null)
            {
                string description;
                string part;
                foreach (var source in sources)
                {
                    description = source.ReportPartSourceName;
                    try
                    {
                        part = source.GetReportPart();
                        if (!string.IsNullOrEmpty(part))
                        {
                            // Parts are keyed by source name, so a later source with the same name
                            // overwrites an earlier one, and a null or empty part adds no entry.
                            result[description] = part;
                        }
                    }
                    catch (Exception e)
                    {
                        // A throwing source gets an entry with its exception formatted by
                        // ExceptionReporter, so one broken source does not abort the whole report.
                        result[description] =
                            string.Format("Ошибка при получении данных от источника.\n{0}",
                                ExceptionReporter.GetReport(new ExceptionDescription(null, e, false, false), false));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Получает отчет об ошибке, включающий в себя так же данные из неосновных источников
        /// </summary>
        /// <param name="errorMessage">Сообщение об ошибке, которое станет отчетом</param>
        /// <param name="customSources">Источники отчета</param>
        /// <param name="collectFromRegistered">Нужно ли собирать данные из зарегистрированных источников</param>
        /// <param name="prependHat">Нужно ли добавлять информацию о программе</param>
        /// <returns>
        /// Строку с отчетом об ошибке, включающий в себя так же данные из неосновных источников
        /// </returns>
        public static string GetReport(string errorMessage, IEnumerable<IReportPartSource> customSources,
                                       bool collectFromRegistered,
                                       bool prependHat)
        {
            // With no header, no registered sources and no custom collection, the message is
            // returned unchanged. A non-null but empty custom collection still goes through the
            // builder and yields the message plus a line break.
            if (!prependHat && !collectFromRegistered && customSources == null) return errorMessage;

            var resultBuilder = new StringBuilder();

            // добавляем собственную информацию о программе
            if (prependHat)
            {
                // The F format gives the full date and long time in the current culture.
                resultBuilder.AppendFormat("***** Отчет об ошибке ({0:F}) *****", DateTime.Now);
                resultBuilder.AppendLine();
                resultBuilder.AppendLine("----- О программе: -----");
                resultBuilder.AppendFormat("Программа: {0} ver. {1}",
                                           Application.ProductName, Application.ProductVersion);
                resultBuilder.AppendLine();
                resultBuilder.AppendLine();
            }

            resultBuilder.AppendLine(errorMessage);

            var reportDictionary = CollectReports(customSources, collectFromRegistered);

            // The environment section and its count header appear only when at least one source
            // produced text.
            if (reportDictionary != null && reportDictionary.Count > 0)
            {
                resultBuilder.AppendFormat("------------ Об окружении ({0} отчётов):-------------",
                                           reportDictionary.Count);
                resultBuilder.AppendLine();

                var index = 0;
                foreach (var kvp in reportDictionary)
                {
                    index++;

                    resultBuilder.AppendFormat("--- Отчёт #{0} от {1} ---", index, kvp.Key);
                    resultBuilder.AppendLine();
                    resultBuilder.AppendLine(kvp.Value);
                    resultBuilder.AppendFormat("--- Конец отчёта #{0} ---", index);
                    resultBuilder.AppendLine();
                }
                resultBuilder.AppendLine("------------ Конец информации об окружении -------------");
            }

            // The closing line is tied to the header, so a report without a header has no end
            // marker.
            if (prependHat) resultBuilder.AppendLine("***** Конец отчёта *****");

            return resultBuilder.ToString();
        }

        public void Save(string fileName)
        {
            // A report that is already written is not written again, even to a different file
            // name.
            if (Saved) return;

            // The StreamWriter opens in append mode, so reports accumulate in one file; Saved
            // becomes true only after Write returns.
            using (var writer = new StreamWriter(fileName, true))
            {
                writer.Write(Report);
                Saved = true;
            }
        }

        public string Save()
        {
            // The default target is the executable's file name plus ".errorlog" in the same
            // folder, so tool.exe gives tool.exe.errorlog; an empty file name becomes
            // "default.errorlog".
            var appPath = Application.ExecutablePath;
            var applicationExe = Path.GetFileName(appPath);
            if (string.IsNullOrEmpty(applicationExe))
            {
                applicationExe = "default";
            }
            applicationExe += ".errorlog";
            var currentDir = Path.GetDirectoryName(appPath);
            var path = currentDir != null ? Path.Combine(currentDir, applicationExe) : applicationExe;

            try
            {
                // When Saved is already true, this call writes nothing and the default path is
                // still returned.
                Save(path);
                return path;
            }
            catch (SecurityException)
            {
                path = SaveToAppData(applicationExe);
            }
            catch (UnauthorizedAccessException)
            {
                path = SaveToAppData(applicationExe);
            }

            return path;
        }

        public string SaveToAppData(string fileName)
        {
            // Uses the current user's roaming application data folder and appends the report there
            // under the same Saved rule.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var path = Path.Combine(appData, fileName);
            Save(path);
            return path;
        }

        public bool SendByMail()
        {
            var mailH = new EmailHelper();
            // Mails the stored report text through EmailHelper and returns the result of its Send
            // call.
            return mailH.Send("support@vendor.example", "[ALVITIA.COMMON] Отчет об ошибке", Report);
        }
    }
}
