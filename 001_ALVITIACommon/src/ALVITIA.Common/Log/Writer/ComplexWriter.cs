using System;

namespace ALVITIA.Common.Log.Writer
{
    using System.IO;
    using System.Collections.Generic;

    /// <summary>
    /// Its purpose is for logging in strictly determined format for app. <see cref="Logger"/>.
    /// First 2 bytes of a record contain length of the Buffer.
    /// Buffer starts with datetime in 4 bytes - ms of the day, followed by the record type byte.
    /// </summary>
    public class ComplexWriter : BaseWriter
    {
        private readonly BinaryWriter _stream;

        const int _header_len = 2;
        const int _header_ms = 4;
        public ComplexWriter(string InFilePath)
        {
            _stream = new BinaryWriter(new StreamWriter(InFilePath, true).BaseStream);
        }

        private static void WriteNumber(byte[] bytes, int value, int count)
        {
            for (int i = count; i > 0; i--)
            {
                bytes[i - 1] = (byte)value;
                value >>= 8;
            }
        }

        public void WriteNow(byte[] InBuffer, RecordType InDirection)
        {
            Write(InBuffer, DateTime.Now, InDirection);
        }

        public void Write(byte[] InBuffer, DateTime InDateTime, RecordType InDirection)
        {
            var head = new byte[InBuffer.Length + 1];
            head[0] = (byte)InDirection;
            InBuffer.CopyTo(head, 1);

            Write(head, InDateTime);
        }

        public void Write(byte[] InBuffer, DateTime InDateTime)
        {
            //first 4 bytes contains time
            var msday = new byte[_header_ms];
            var ms_of_day = (int)InDateTime.TimeOfDay.TotalMilliseconds;
            WriteNumber(msday, ms_of_day, _header_ms);

            //and then actual buffer wll follows
            var ms_and_buf = new byte[msday.Length + InBuffer.Length];
            msday.CopyTo(ms_and_buf, 0);
            InBuffer.CopyTo(ms_and_buf, msday.Length);
            Write(ms_and_buf);
        }

        public void Write(byte[] InBuffer)
        {
            //length of the buffer will be added
            var length = new byte[_header_len];
            WriteNumber(length, InBuffer.Length, _header_len);

            //write all bytes - length of bytes in header, buffer itself
            var stuff = new byte[length.Length + InBuffer.Length];
            length.CopyTo(stuff, 0);

            //writing buffer right after the length
            Buffer.BlockCopy(InBuffer, 0, stuff, length.Length, InBuffer.Length);
            _stream.Write(stuff);
        }

        protected override void WriteText(string InString)
        {
            throw new NotSupportedException();
        }

        public override void WriteBinary(RecordType InDirection, byte[] InBuffer)
        {
            lock (this)
            {
                WriteNow(InBuffer, InDirection);
            }
        }

        public override void Flush()
        {
            _stream.Flush();
        }

        public override void Close()
        {
            Flush();
            _stream.Close();
        }

        public static string GetKey(object inSender, DateTime inDate)
        {
            IGetKey getKeySender = (inSender as IGetKey);
            if (getKeySender != null)
            {
                return string.Format("{0}.{1}", GetFilePath(inSender, inDate), getKeySender.GetKey());
            }
            return string.Format("{0}.bin", GetFilePath(inSender, inDate));
        }

        public override void Dispose()
        {
            _stream.BaseStream.Dispose();
        }
    }
}
