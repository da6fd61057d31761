using System;
using System.IO;

namespace ALVITIA.Tests
{
    /// <summary>
    /// Runs a piece of a test in a fresh AppDomain: static state such as Guard's starts anew there.
    /// </summary>
    internal static class Domains
    {
        public static object Run(CrossAppDomainDelegate action, string baseDir = null, string configFile = null)
        {
            var setup = new AppDomainSetup { ApplicationBase = baseDir ?? AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile };
            var domain = AppDomain.CreateDomain("test" + Guid.NewGuid().ToString("N"), null, setup);
            try
            {
                domain.DoCallBack(action);
                return domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public static void SetResult(object value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }

        /// <summary>
        /// A folder with copies of the test assemblies and nothing else, so no native library beside them.
        /// </summary>
        public static string CopyAssemblies()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            return dir;
        }
    }
}
