/*
 * Supplies a text fragment through GetReportPart, named by ReportPartSourceName.
 */
using System;

namespace ALVITIA.Common.Exceptions
{
    public interface IReportPartSource
    {
        String GetReportPart();
        String ReportPartSourceName { get; }
    }
}
