/*
 * Tests helpers from ALVITIA.Common: an XML settings round trip through ConfigManager, reading the
 * installed framework versions from the registry and comparing profiles, the named single-instance
 * check, and culture helpers. Tests that touch shared state, such as the registry, the current
 * thread's cultures or the instance holder, put it back in finally blocks or by calling Dispose,
 * so later tests see it unchanged.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using ALVITIA.Common;
using ALVITIA.Common.FrameworkChecker;
using ALVITIA.Common.OneInstance;
using Microsoft.Win32;
using Xunit;

namespace ALVITIA.Tests
{
    public class SystemTests
    {
        /// <summary>
        /// Public type with settable properties, including an array, for ConfigManager's XML round
        /// trip.
        /// </summary>
        public class Settings
        {
            public string Name { get; set; }
            public int[] Ports { get; set; }
        }

        [Fact]
        public void ConfigManagerSavesAndLoadsXml()
        {
            var path = Path.GetTempFileName();
            ConfigManager.Save(path, new Settings { Name = "Касса", Ports = new[] { 1, 2 } });
            Settings loaded;
            ConfigManager.Load(path, out loaded);
            Assert.Equal("Касса", loaded.Name);
            Assert.Equal(new[] { 1, 2 }, loaded.Ports);
            // An empty path on save and a null path on load are both rejected with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => ConfigManager.Save("", loaded));
            Assert.Throws<ArgumentException>(() => ConfigManager.Load(null, out loaded));
        }

        [Fact]
        public void FrameworkProfileIsReadFromRegistryAndCompared()
        {
            // Registry path under HKLM where framework versions are listed; the test writes two
            // keys there, so it needs write access.
            const string ndp = @"Software\Microsoft\NET Framework Setup\NDP\";
            // Mono's registry keeps the names of keys in lower case
            string with = "vtest" + Guid.NewGuid().ToString("N"), without = with + "b";
            // The key with a Version value must read back as Version 4.8.1; the key without one
            // must map to null.
            using (var key = Registry.LocalMachine.CreateSubKey(ndp + with))
            {
                key.SetValue("Version", "4.8.1");
            }
            Registry.LocalMachine.CreateSubKey(ndp + without).Close();
            FrameworkVersionProfile current;
            try
            {
                current = SystemProfileChecker.GetFrameworkProfile();
            }
            finally
            {
                // Both keys are removed before any assertion runs, so a failure leaves nothing
                // behind.
                Registry.LocalMachine.DeleteSubKey(ndp + with);
                Registry.LocalMachine.DeleteSubKey(ndp + without);
            }
            Assert.Equal(new Version(4, 8, 1), current[with]);
            Assert.Null(current[without]);

            // The profile is saved and loaded back, and it must still compare equal.
            var loaded = SystemProfileChecker.LoadFrameworkProfile(SystemProfileChecker.SaveFrameworkProfile(current));
            Assert.True(SystemProfileChecker.AreProfilesEqual(current, loaded));

            string report;
            // A match returns true and leaves the report null.
            Assert.True(SystemProfileChecker.IsCurrentProfileMatches(current, loaded, out report));
            Assert.Null(report);

            // One framework needs a higher version than installed and one is missing. Each
            // mismatch appears in the report as its own numbered entry.
            var needed = new FrameworkVersionProfile { { with, new Version(4, 9) }, { "v9", new Version(9, 0) } };
            Assert.False(SystemProfileChecker.IsCurrentProfileMatches(needed, loaded, out report));
            Assert.Contains("[0] Фреймворк v9 отсутствует", report);
            Assert.Contains("[1] Фреймворк " + with + " должен иметь версию 4.9, а имеет 4.8.1", report);
            Assert.False(SystemProfileChecker.AreProfilesEqual(needed, loaded));
        }

        [Fact]
        public void OnlyTheFirstHolderOfANameIsTheInstance()
        {
            var name = "instance" + Guid.NewGuid().ToString("N");
            // The first call finds no holder of the name and takes it, so it returns false; the
            // second call sees that holder.
            Assert.False(CheckOneInstance.IsInstanceExist(false, name, false));
            Assert.True(CheckOneInstance.IsInstanceExist(false, name, false));
            // Dispose releases the name, so it can be taken again; the final Dispose releases it
            // for later tests.
            CheckOneInstance.Dispose();
            Assert.False(CheckOneInstance.IsInstanceExist(false, name, false));
            CheckOneInstance.Dispose();
        }

        [Fact]
        public void CultureHelperSetsAndDescribesCultures()
        {
            // Both cultures are saved because the helpers change the UI culture as well.
            var saved = Thread.CurrentThread.CurrentCulture;
            var savedUi = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Assert.True(CultureHelper.TrySetCulture("ru-RU"));
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentUICulture.Name);
                // An unknown culture name returns false and leaves the current culture as it was.
                Assert.False(CultureHelper.TrySetCulture("zz-Bogus-Culture"));
                Assert.Equal("ru-RU", Thread.CurrentThread.CurrentCulture.Name);
                CultureHelper.SetCulture(new CultureInfo("en-US"), Thread.CurrentThread);
                Assert.Equal("en-US", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally
            {
                // SetCulture restores the culture, and the UI culture is restored separately from
                // its own saved value.
                CultureHelper.SetCulture(saved, Thread.CurrentThread);
                Thread.CurrentThread.CurrentUICulture = savedUi;
            }
            Assert.True(CultureHelper.IsExists("ru-RU"));
            Assert.False(CultureHelper.IsExists("zz-Bogus-Culture"));
            Assert.False(CultureHelper.IsDialectExists("bogus"));
            var description = CultureHelper.GetCultureDescription(new CultureInfo("ru-RU"));
            // Each description line is a property name, a dot leader padded to a fixed column, the
            // value and "\n".
            Assert.StartsWith("Name: . . . . . . . . . . . . . ru-RU\n", description);
            Assert.Contains("TwoLetterISOLanguageName: . . . ru\n", description);
            Assert.Contains("ThreeLetterISOLanguageName: . . rus\n", description);
        }
    }
}
