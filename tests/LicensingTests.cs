/*
 * Checks the licensing layer: Guard's static check with fake and key-based license creators, the
 * demo license, and the description LicenseBase builds from options and end date. Guard keeps its
 * result in static state, so each Guard test runs in a fresh AppDomain through Domains.Run and
 * hands its findings back with SetResult, which needs values that can cross domains, such as the
 * object and string arrays used here.
 */
using System;
using ALVITIA.Common.Licensing;
using Xunit;

namespace ALVITIA.Tests
{
    public class LicensingTests
    {
        private const int AppId = 7;

        [Fact]
        public void GuardWithFakeLicenseIsOk()
        {
            var result = (object[])Domains.Run(() =>
            {
                Guard.Check(new FakeLicense.Creator(), AppId);
                Domains.SetResult(new object[] { Guard.LicenseStatus, Guard.LicenseOptions, Guard.LicenseDescription });
            });
            Assert.Equal(LicenseStatus.OK, result[0]);
            // The fake license reports no options at all.
            Assert.Equal((Option)0, result[1]);
            Assert.Equal("Тренировочная лицензия ;)\nORM\nNo bounds.\n", ((string)result[2]).Replace("\r", ""));
        }

        [Fact]
        public void DemoLicenseWithoutKeyIsDemo()
        {
            // The demo creator needs no key; its license is disposable.
            using (var license = new DemoLicenseBase.Creator().CreateLicense(AppId))
            {
                Assert.Equal(LicenseStatus.Demo, license.Status);
                Assert.Equal(Option.None, license.Options);
                Assert.Null(license.EndDate);
                Assert.Equal("Демонстрационная версия ПО", license.ToString());
            }
        }

        [Fact]
        public void GuardWithoutKeyShowsDialogAndExits()
        {
            var result = (string[])Domains.Run(() =>
            {
                string shown = null;
                var exited = false;
                // The exit is observed through the event, which the test checks was raised.
                Guard.ApplicationExitEvent += () => exited = true;
                // The dialog is closed automatically and its texts recorded so Check can return.
                var timer = Helpers.CloseWhenShown<LicenseDialog>(texts => shown = texts);
                Guard.Check(new License.Creator(), AppId);
                timer.Stop();
                Domains.SetResult(new[] { Guard.LicenseStatus.ToString(), shown, exited.ToString() });
            });
            Assert.Equal("KeyNotFoundOrError", result[0]);
            Assert.Contains("Key not found", result[1]);
            Assert.Contains("Information for license not selected.", result[1]);
            Assert.Equal("True", result[2]);
        }

        [Fact]
        public void LicenseWithoutLibraryFails()
        {
            var message = Domains.Run(() =>
            {
                try
                {
                    new License.Creator().CreateLicense(AppId);
                }
                catch (LicenseException e)
                {
                    Domains.SetResult(e.Message);
                }
            }, Domains.CopyAssemblies());
            Assert.Equal("Information about the application was not found.", message);
        }

        [Fact]
        public void GuardCheckWithoutCreatorThrows()
        {
            // Check with no creator throws inside the other domain and the exception crosses back
            // through DoCallBack.
            var e = Assert.Throws<InvalidOperationException>(() => Domains.Run(() => Guard.Check()));
            Assert.Equal("LicenseCreator not set.", e.Message);
        }

        [Fact]
        public void DescriptionShowsDrmForF1AndTheEndDate()
        {
            var end = new DateTime(2030, 5, 17);
            // With F1 set the description starts with DRM, with F2 alone ORM; the end date follows
            // in dd MMMM yyyy form in the current culture.
            Assert.Equal("DRM\n" + end.ToString("dd MMMM yyyy"), new KeyLicense(Option.F1 | Option.F2, end).ToString().Replace("\r", ""));
            Assert.StartsWith("ORM", new KeyLicense(Option.F2, end).ToString());
        }

        /// <summary>
        /// License with fixed answers. Prepare stores options and end date in static fields while
        /// the base argument is computed, so they are set before the base constructor runs; being
        /// static, the last constructed instance's values serve every instance.
        /// </summary>
        private class KeyLicense : LicenseBase
        {
            private static Option _nextOptions;
            private static DateTime _nextEnd;

            public KeyLicense(Option options, DateTime end)
                : base(Prepare(options, end))
            {
            }

            private static int Prepare(Option options, DateTime end)
            {
                _nextOptions = options;
                _nextEnd = end;
                return AppId;
            }

            /// <summary>
            /// Init and Free have nothing to open or release here.
            /// </summary>
            protected override void Init() { }
            protected override void Free() { }
            protected override LicenseStatus GetStatus() { return LicenseStatus.OK; }
            protected override Option GetOptions() { return _nextOptions; }
            protected override DateTime GetEndDate() { return _nextEnd; }
            public override void GetQuery() { }
            public override void Update() { }
            protected override int GetKeyId() { return 1; }
        }
    }
}
