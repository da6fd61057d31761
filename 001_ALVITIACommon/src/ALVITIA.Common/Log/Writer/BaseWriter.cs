/*
 * Base for log writers. The public WriteText stamps each message with the current time and the
 * method name, and passes the tab-separated line to the subclass's protected WriteText. Binary
 * records, flushing, closing and disposal are left to subclasses.
 */
namespace ALVITIA.Common.Log.Writer
{
    using System;
    using System.Reflection;
    using System.IO;

    public abstract class BaseWriter : IDisposable
    {
        public static readonly string DATE_FORMAT = "yyyy.MM.dd";
        public static readonly string TIME_FORMAT = "HH:mm:ss.fff";

        protected abstract void WriteText(string InString);

        public virtual void WriteText(object inSource, string inMethodName, string inInfo)
        {
            WriteText(string.Format("{0}\t{1}\t{2}", GetNowFormatted(), inMethodName, inInfo));
        }

        public abstract void WriteBinary(RecordType InOperationType, byte[] InBuffer);
        public abstract void Flush();
        public abstract void Close();

        #region Readonly technical functions
        public static string GetNowFormatted()
        {
            // A 12-character time such as 14:05:09.123 is already longer than 3, so PadLeft leaves
            // it as is. PadRight then widens it to 18 characters with six trailing spaces.
            return DateTime.Now.ToString(TIME_FORMAT).PadLeft(3).PadRight(3 + TIME_FORMAT.Length + 3);
        }

        private static string GetFileTitle(object inSource, DateTime inDate)
        {
            return SimpleLogger.GetValidFileName(string.Format("{0}-{1}", inSource.ToString(), inDate.ToShortDateString()));
        }
        /// <summary>
        /// Builds &lt;entry assembly
        /// folder&gt;/&lt;LogFolderName&gt;&lt;yyyy.MM.dd&gt;/&lt;title&gt; and creates the day
        /// folder if it is missing. Without an entry assembly the path is relative to the current
        /// directory.
        /// </summary>
        protected static string GetFilePath(object inSource, DateTime inDate)
        {
            string appPath = string.Empty;
            Assembly mainModule = Assembly.GetEntryAssembly();
            if (mainModule != null)
            {
                appPath = mainModule.GetPath() + Path.DirectorySeparatorChar;
            }
            string dir = appPath + Logger.LogFolderName + inDate.ToString(DATE_FORMAT) + Path.DirectorySeparatorChar;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return dir + GetFileTitle(inSource, inDate);

        }
        #endregion Readonly technical functions

        public abstract void Dispose();
    }
}
