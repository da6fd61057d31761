/*
 * Writes log lines to the console through the base formatting. Binary records are rejected, and
 * flush, close and dispose do nothing because there is no file behind it.
 */
namespace ALVITIA.Common.Log.Writer
{
    using System;

    class ConsoleWriter : BaseWriter
    {
        public override void WriteText(object Sender, string InMethodName, string InString)
        {
            // Символ возврата каретки сбивает вывод в консоль
            base.WriteText(Sender, InMethodName, InString.Replace('\r', '·'));
        }

        protected override void WriteText(string InString)
        {
            Console.WriteLine(InString);
        }

        public override void WriteBinary(RecordType InDirection, byte[] InBuffer)
        {
            throw new System.NotSupportedException();
        }

        public override void Flush()
        {
        }

        public override void Close()
        {
        }

        /// <summary>
        /// A fixed key, so all console logging shares one cached writer in StreamsHolder.
        /// </summary>
        public static string GetKey()
        {
            return "Console";
        }

        public override void Dispose()
        {
        }
    }
}
