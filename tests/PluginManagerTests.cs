/*
 * Tests PluginManager<IPlugin> with assemblies compiled at run time from C# source by CodeDOM. The
 * first test fills a folder, loads it, and checks which types become plugins, that a duplicate
 * type full name is refused, that a non-assembly file is deleted, and that a file moved in while
 * Listening is true is picked up. It also checks the manager's log messages. The second test loads
 * an assembly directly to see which types are skipped, then shows that watching continues after a
 * PluginAdded subscriber throws.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ALVITIA.Common.PluginManager;
using Microsoft.CSharp;
using Xunit;

namespace ALVITIA.Tests
{
    /// <summary>
    /// Contract the compiled plugins implement; they reference this test assembly to see it.
    /// </summary>
    public interface IPlugin
    {
        string Name { get; }
    }

    public class PluginManagerTests
    {
        /// <summary>
        /// Each output goes into its own new temp directory, so the same file name can be compiled
        /// more than once without clashing.
        /// </summary>
        private static string Compile(string name, string code)
        {
            var parameters = new CompilerParameters { OutputAssembly = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name) };
            Directory.CreateDirectory(Path.GetDirectoryName(parameters.OutputAssembly));
            parameters.ReferencedAssemblies.Add(typeof(IPlugin).Assembly.Location);
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, code);
            // Any compile error fails the test here rather than later as a missing plugin.
            Assert.Empty(results.Errors);
            return parameters.OutputAssembly;
        }

        private static string ReadLog(string dir)
        {
            // The log is opened with FileShare.ReadWrite because the manager may still have it
            // open for writing.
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
            // One public plugin, one internal plugin and one class that is not a plugin; only One
            // is expected to load.
            var first = Compile("First" + Guid.NewGuid().ToString("N") + ".dll",
                "public class One : ALVITIA.Tests.IPlugin { public string Name { get { return \"one\"; } } }" +
                "class Hidden : ALVITIA.Tests.IPlugin { public string Name { get { return \"hidden\"; } } }" +
                "public class Other { }");
            // Two copies of the same assembly give two types with the same full name, so the
            // second must be refused.
            File.Copy(first, Path.Combine(dir, "a.dll"));
            File.Copy(first, Path.Combine(dir, "b.dll"));
            // A .dll that is not an assembly; the test waits until the manager has deleted it.
            File.WriteAllText(Path.Combine(dir, "broken.dll"), "not an assembly");

            var added = new List<IPlugin>();
            var supplied = new List<IPlugin>();
            var manager = new PluginManager<IPlugin>(dir, false);
            manager.PluginAdded += (s, e) => { lock (added) added.Add(e.Plugin); };
            // The manager asks this handler to build each plugin from its constructor. The test
            // then checks that the instance it keeps and announces is the one returned here.
            manager.RequestCreateInstance += ci =>
            {
                var plugin = (IPlugin)ci.Invoke(new object[0]);
                supplied.Add(plugin);
                return plugin;
            };
            // Loading runs in the background, so the test polls for up to 10 seconds until the
            // broken file is gone and the log reports the queue loaded.
            manager.ReadExistAssemlies();
            Assert.True(SpinWait.SpinUntil(() => !File.Exists(Path.Combine(dir, "broken.dll")) && ReadLog(dir).Contains("Все сборки из очереди загружены"), 10000));

            Assert.Equal(new[] { "one" }, manager.Plugins.Select(p => p.Name));
            Assert.Same(supplied.Single(), manager.Plugins.Single());
            Assert.Same(supplied.Single(), added.Single());

            manager.Listening = true;
            // moved in whole: a file copied in may be read half-written (Mono shows no other writer)
            File.Move(Compile("Second.dll", "public class Two : ALVITIA.Tests.IPlugin { public string Name { get { return \"two\"; } } }"), Path.Combine(dir, "c.dll"));
            // The whole file is moved in with File.Move, and the manager must notice it and add a
            // second plugin.
            Assert.True(SpinWait.SpinUntil(() => manager.Plugins.Count == 2, 10000));
            manager.Listening = false;
            // PluginAdded must also fire for files found while listening.
            Assert.Equal("two", added.Last().Name);

            var log = ReadLog(dir);
            Assert.Contains("Плагин добавлен. Имя One", log);
            Assert.Contains("Плагин НЕ добавлен, так как другой плагин с таким же полным именем типа уже загружен. Имя One", log);
            Assert.Contains("Попытка удаления сбойного файла.", log);
            Assert.Contains("Обнаружено дабовление файла c.dll", log);
            Assert.Contains("Плагин добавлен. Имя Two", log);
        }

        [Fact]
        public void ManagerSkipsTypesItCannotMakeAndGoesOnAfterAFailingSubscriber()
        {
            // The folder does not exist yet.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // the folder is made by the manager
            var manager = new PluginManager<IPlugin>(dir, false);

            var made = Assembly.LoadFrom(Compile("Made.dll",
                "public abstract class Base : ALVITIA.Tests.IPlugin { public Base() { } public string Name { get { return \"base\"; } } }" +
                "public class Three : Base { }" +
                "public class NoDefault : ALVITIA.Tests.IPlugin { public NoDefault(int n) { } public string Name { get { return \"none\"; } } }"));
            // Only one plugin is added: Three, built through Base's parameterless constructor,
            // which is why its name is "base". Abstract Base and NoDefault, which has no
            // parameterless constructor, are skipped.
            Assert.Equal(1, manager.ParseLoadedAssembly(made));
            Assert.Equal(new[] { "base" }, manager.Plugins.Select(p => p.Name));

            // This subscriber throws for Bad. The count still reaching 2, then 3 after Good
            // arrives, shows the manager keeps the plugin and keeps watching.
            manager.PluginAdded += (s, e) => { if (e.Plugin.Name == "bad") throw new InvalidOperationException("подписчик"); };
            manager.Listening = true;
            File.Move(Compile("Bad.dll", "public class Bad : ALVITIA.Tests.IPlugin { public string Name { get { return \"bad\"; } } }"), Path.Combine(dir, "d.dll"));
            Assert.True(SpinWait.SpinUntil(() => manager.Plugins.Count == 2, 10000));
            File.Move(Compile("Good.dll", "public class Good : ALVITIA.Tests.IPlugin { public string Name { get { return \"good\"; } } }"), Path.Combine(dir, "e.dll"));
            Assert.True(SpinWait.SpinUntil(() => manager.Plugins.Count == 3, 10000));
            manager.Listening = false;
        }
    }
}
