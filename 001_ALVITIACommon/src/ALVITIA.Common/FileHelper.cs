/*
 * Checks a file's contents against an expected MD5 hash by streaming the file through the hash and
 * comparing the bytes.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace ALVITIA.Common
{
    public static class FileHelper
    {
        /// <summary>
        /// Совпадает ли MD5 файла с ожидаемым
        /// </summary>
        public static bool CompareMd5(string fileName, byte[] expectedHash)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                // SequenceEqual compares element by element, so a hash of the wrong length never
                // matches.
                return md5.ComputeHash(stream).SequenceEqual(expectedHash);
            }
        }
    }
}
