/*
 * Returns the directory that holds an assembly's file, taken from the path in its Location
 * property.
 */
using System.IO;
using System.Reflection;

namespace ALVITIA.Common
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Папка файла сборки
        /// </summary>
        public static string GetPath(this Assembly inAssembly)
        {
            return Path.GetDirectoryName(inAssembly.Location);
        }
    }
}
