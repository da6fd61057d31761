using System.Collections.Generic;

namespace ALVITIA.Common.Exceptions
{
    /// <summary>
    /// Коллекция заготовок для отчёта
    /// </summary>
    public class ReportPartSourceCollection : List<IReportPartSource>
    {
        /// <summary>
        /// Инициализация нового экземпляра коллекции ReportPartSourceCollection
        /// </summary>
        public ReportPartSourceCollection()
        {
        }
    }
}
