using System;
using System.Text;

namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Отчет об исключении: тип, сообщение и стек исключения и его внутренних исключений,
    /// источник и признаки из <see cref="ExceptionDescription"/>
    /// </summary>
    public class ExceptionReporter : ErrorMessageReporter
    {
        /// <summary>
        /// Создает отчет об исключении с информацией о программе
        /// </summary>
        /// <param name="exd">Описание исключения</param>
        /// <param name="collectFromRegistered">Нужно ли собирать данные из зарегистрированных источников</param>
        public ExceptionReporter(ExceptionDescription exd, bool collectFromRegistered)
            : base(Describe(exd), null, collectFromRegistered, true)
        {
        }

        /// <summary>
        /// Получает описание исключения
        /// </summary>
        /// <param name="exd">Описание исключения</param>
        /// <param name="collectFromRegistered">Нужно ли собирать данные из зарегистрированных источников</param>
        public static string GetReport(ExceptionDescription exd, bool collectFromRegistered)
        {
            return GetReport(Describe(exd), null, collectFromRegistered, false);
        }

        private static string Describe(ExceptionDescription exd)
        {
            var resultBuilder = new StringBuilder();
            resultBuilder.AppendFormat("Источник: {0}\n", exd.Source);
            resultBuilder.AppendFormat("Необработанное: {0}\n", exd.Unhandled ? "да" : "нет");
            resultBuilder.AppendFormat("Завершение работы: {0}\n", exd.Terminating ? "да" : "нет");
            for (var e = exd.ExceptionObject; e != null; e = e.InnerException)
            {
                if (e != exd.ExceptionObject) resultBuilder.Append("--- Внутреннее исключение ---\n");
                resultBuilder.AppendFormat("Исключение: {0}\n", e.GetType().FullName);
                resultBuilder.AppendFormat("Сообщение: {0}\n", e.Message);
                resultBuilder.AppendFormat("Стек:\n{0}\n", e.StackTrace);
            }
            return resultBuilder.ToString();
        }
    }
}
