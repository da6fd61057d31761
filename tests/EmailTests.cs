/*
 * Checks EmailHelper against a minimal SMTP server on a loopback listener: ReceiveOne answers each
 * command with a fixed reply, collects the lines between DATA and the lone dot, and returns them
 * once the client quits. The send test then pulls the encoded subject and body out of that raw
 * text and decodes them with Decode to compare with the Cyrillic originals. A second test points
 * the helper at a port with no listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ALVITIA.Common.Mail;
using Xunit;

namespace ALVITIA.Tests
{
    public class EmailTests
    {
        /// <summary>
        /// Takes one message as an SMTP server would and gives back its DATA.
        /// </summary>
        private static async Task<string> ReceiveOne(TcpListener listener)
        {
            using (var client = await listener.AcceptTcpClientAsync())
            {
                var stream = client.GetStream();
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                var data = new StringBuilder();
                // An SMTP client waits for the 220 greeting before sending its first command.
                writer.WriteLine("220 localhost");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        while ((line = reader.ReadLine()) != ".") data.Append(line).Append("\r\n");
                        writer.WriteLine("250 taken");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else writer.WriteLine("250 ok");
                }
                return data.ToString();
            }
        }

        // the text of a header word (B or Q) or of a body (base64 or quoted-printable)
        private static string Decode(string encoding, string text)
        {
            // B for a header word or base64 for a body; anything else is treated as Q or
            // quoted-printable.
            if (encoding.Equals("B", StringComparison.OrdinalIgnoreCase) || encoding == "base64")
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(text.Replace("\r\n", "")));
            }
            var bytes = new MemoryStream();
            // Soft line breaks are joined first; underscore to space is the Q rule for headers,
            // applied here to bodies too.
            text = text.Replace("=\r\n", "").Replace('_', ' ');
            for (var i = 0; i < text.Length; i++)
            {
                // An equals sign and two hex digits become one byte and the index skips the
                // digits, e.g. "=3D" writes 0x3D and moves past "3D"; other characters are written
                // as their own byte.
                bytes.WriteByte(text[i] == '=' ? Convert.ToByte(text.Substring(i + 1, 2), 16) : (byte)text[i]);
                if (text[i] == '=') i += 2;
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        [Fact]
        public void SendDeliversSubjectAndBodyInUtf8()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Accepting starts before Send so the server is ready; port 0 let the system pick a
            // free one.
            var received = ReceiveOne(listener);
            Assert.True(new EmailHelper("localhost", ((IPEndPoint)listener.LocalEndpoint).Port).Send("report@localhost", "Отчет", "Текст отчёта"));
            var message = received.Result;
            listener.Stop();

            Assert.Contains("To: report@localhost", message);
            // The subject is an RFC 2047 encoded word: group 1 is the B or Q letter, group 2 the
            // encoded text.
            var subject = Regex.Match(message, @"Subject: =\?utf-8\?(\w)\?(.*?)\?=", RegexOptions.IgnoreCase);
            Assert.Equal("Отчет", Decode(subject.Groups[1].Value, subject.Groups[2].Value));
            // The first blank line separates headers from body.
            var parts = message.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None);
            Assert.Contains("charset=utf-8", parts[0]);
            var transfer = Regex.Match(parts[0], @"Content-Transfer-Encoding: (\S+)").Groups[1].Value;
            Assert.Equal("Текст отчёта", Decode(transfer, parts[1].Trim()));
        }

        [Fact]
        public void UnreachableServerGivesFalse()
        {
            // Nothing listens on the free port, so the connection fails and Send must report false
            // rather than throw.
            Assert.False(new EmailHelper("localhost", Helpers.FreePort()).Send("report@localhost", "Отчет", "Текст"));
        }
    }
}
