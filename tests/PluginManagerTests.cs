using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALVITIA.Common.PluginManager;
using Microsoft.CSharp;
using Xunit;

namespace ALVITIA.Tests
{
    public interface IPlugin
    {
        string Name { get; }
    }

    public class PluginManagerTests
    {
        private static string Compile(string name, string code)
        {
            var parameters = new CompilerParameters { OutputAssembly = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name) };
            Directory.CreateDirectory(Path.GetDirectoryName(parameters.OutputAssembly));
            parameters.ReferencedAssemblies.Add(typeof(IPlugin).Assembly.Location);
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, code);
            Assert.Empty(results.Errors);
            return parameters.OutputAssembly;
        }

        private static string ReadLog(string dir)
        {
            using (var stream = new FileStream(Path.Combine(dir, PluginManager<IPlugin>.LogFileName), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void ManagerFindsPluginsInTheFolderAndThoseDroppedLater()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var first = Compile("First" + Guid.NewGuid().ToString("N") + ".dll",
                "public class One : ALVITIA.Tests.IPlugin { public string Name { get { return \"one\"; } } }" +
                "class Hidden : ALVITIA.Tests.IPlugin { public string Name { get { return \"hidden\"; } } }" +
                "public class Other { }");
            File.Copy(first, Path.Combine(dir, "a.dll"));
            File.Copy(first, Path.Combine(dir, "b.dll"));
            File.WriteAllText(Path.Combine(dir, "broken.dll"), "not an assembly");

            var added = new List<IPlugin>();
            var supplied = new List<IPlugin>();
            var manager = new PluginManager<IPlugin>(dir, false);
            manager.PluginAdded += (s, e) => { lock (added) added.Add(e.Plugin); };
            manager.RequestCreateInstance += ci =>
            {
                var plugin = (IPlugin)ci.Invoke(new object[0]);
                supplied.Add(plugin);
                return plugin;
            };
            manager.ReadExistAssemlies();
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(dir, "broken.dll")) && ReadLog(dir).Contains("Все сборки из очереди загружены"), 10000));

            Assert.Equal(new[] { "one" }, manager.Plugins.Select(p => p.Name));
            Assert.Same(supplied.Single(), manager.Plugins.Single());
            Assert.Same(supplied.Single(), added.Single());

            manager.Listening = true;
            File.Copy(Compile("Second.dll", "public class Two : ALVITIA.Tests.IPlugin { public string Name { get { return \"two\"; } } }"), Path.Combine(dir, "c.dll"));
            Assert.True(SpinWait.SpinUntil(() => manager.Plugins.Count == 2, 10000));
            manager.Listening = false;
            Assert.Equal("two", added.Last().Name);

            var log = ReadLog(dir);
            Assert.Contains("Плагин добавлен. Имя One", log);
            Assert.Contains("Плагин НЕ добавлен, так как другой плагин с таким же полным именем типа уже загружен. Имя One", log);
            Assert.Contains("Попытка удаления сбойного файла.", log);
            Assert.Contains("Обнаружено дабовление файла c.dll", log);
            Assert.Contains("Плагин добавлен. Имя Two", log);
        }
    }
}
