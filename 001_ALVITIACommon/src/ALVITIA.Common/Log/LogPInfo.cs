/*
 * Parses one tab-separated log line into a record: the second field names the entry type, the
 * remaining fields become the text, and keywords in that text set a pass state. Callers create the
 * record, pass the raw line to ParseType, and set Time themselves, since parsing never assigns it;
 * ToString then prints time, type and text.
 */
using System;

namespace ALVITIA.Common.Log
{
    public class LogPInfo
    {
        public static string TIME_FORMAT = "HH:mm:ss.fff";

        public PInfoType Type { get; private set; }
        public PInfoState State { get; private set; }

        public DateTime Time;
        public string AddInfo;
        public string Info = string.Empty;

        public LogPInfo()
        {
            Type = PInfoType.Unknown;
        }

        public void ParseType(string inData)
        {
            if (string.IsNullOrEmpty(inData)) return;

            // Empty fields are dropped, so repeated tabs don't shift positions; field 0 is skipped
            // and field 1 must be the type name.
            var parts = inData.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length < 2)
            {
                Info = inData;
                State = PInfoState.Exception;
                return;
            }

            try
            {
                // A name not in PInfoType throws ArgumentException, so the whole line is kept as
                // an exception entry.
                Type = (PInfoType)Enum.Parse(typeof(PInfoType), parts[1]);
            }
            catch (ArgumentException)
            {
                Info = inData;
                State = PInfoState.Exception;
                return;
            }

            // Each appended field gets a leading space, so fields a, T, x, y give Info " x y".
            for (var b = 2; b < parts.Length; b++)
                Info += " " + parts[b];

            // Types other than these two fall through to the keyword checks, where the first match
            // wins; no match leaves State at its default.
            if (Type == PInfoType.OnStateChanged)
            {
                State = PInfoState.StartNewPass;
                AddInfo = Info;
            }
            else if (Type == PInfoType.GetClient)
            {
                if (Info.Contains("Card seek"))
                {
                    State = PInfoState.StartNewPass; 
                    // Splitting on single quotes puts the first quoted text at index 1, e.g. "
                    // Card seek 'ABC'" gives AddInfo "ABC".
                    parts = Info.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length > 1)
                        AddInfo = parts[1];
                }
                else if (Info.Contains("преобразование кода карты"))
                {
                    State = PInfoState.CardConvert;
                }
            }
            else if (Info.Contains("Pass begin"))
            {
                State = PInfoState.PassBegin;
            }
            else if (Info.Contains("Pass end"))
            {
                State = PInfoState.PassEnd;
            }
            else if (Info.Contains("Exception"))
            {
                State = PInfoState.Exception;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", Time.ToString(TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture), Type, Info);
        }
    }
}
