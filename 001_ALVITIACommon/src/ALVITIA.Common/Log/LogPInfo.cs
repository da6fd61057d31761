using System;
using System.Text;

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

            var val_arr = inData.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);

            if (val_arr.Length < 2)
            {
                Info = inData;
                State = PInfoState.Exception;
                return;
            }

            try
            {
                var val_cmd = (PInfoType)Enum.Parse(typeof(PInfoType), val_arr[1]);
                Type = val_cmd;
            }
            catch (ArgumentException)
            {
                Info = inData;
                State = PInfoState.Exception;
                return;
            }

            for (var b = 2; b < val_arr.Length; b++)
                Info += " " + val_arr[b];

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
                    val_arr = Info.Split(new char[] { '\'' }, StringSplitOptions.RemoveEmptyEntries);
                    if (val_arr.Length > 1)
                        AddInfo = val_arr[1];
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
            var val_sb = new StringBuilder(1024);
            val_sb.AppendFormat("{0} {1} {2}", Time.ToString(TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture), Type, Info);
            return val_sb.ToString();
        }
    }
}
