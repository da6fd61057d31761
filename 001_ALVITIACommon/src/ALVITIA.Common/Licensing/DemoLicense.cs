/*
 * Treats a missing or unreadable key as demo mode rather than a failure. Status lookups report
 * KeyNotFoundOrError as Demo. While in demo mode, the end date, options, description, query and
 * update fall back to fixed demo values or do nothing. The nested Creator lets callers build it
 * through ILicenseCreator.
 */
using System;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Класс для работы с демонстрационной лицензией.
    /// </summary>
    public class DemoLicenseBase : License
    {
        public class Creator : ILicenseCreator
        {
            public LicenseBase CreateLicense(int applicationID)
            {
                return new DemoLicenseBase(applicationID);
            }
        }

        /// <summary>
        /// Caches the status from the latest GetStatus call. The other overrides read this field,
        /// so each one calls GetStatus first to refresh it.
        /// </summary>
        private LicenseStatus _lastStatus = LicenseStatus.Demo;

        public DemoLicenseBase(int applicationId)
            : base(applicationId)
        {
        }

        protected override LicenseStatus GetStatus()
        {
            // When _noKey is set, the base status is not queried at all.
            LicenseStatus tmp = _noKey ? LicenseStatus.KeyNotFoundOrError : base.GetStatus();
            // A KeyNotFoundOrError result is mapped to Demo, so callers of this class never
            // receive that status from it.
            _lastStatus = tmp == LicenseStatus.KeyNotFoundOrError ? LicenseStatus.Demo : tmp;
            return _lastStatus;
        }

        protected override DateTime GetEndDate()
        {
            GetStatus();
            return _lastStatus == LicenseStatus.Demo ? _baseDate : base.GetEndDate();
        }

        protected override Option GetOptions()
        {
            GetStatus();
            return _lastStatus == LicenseStatus.Demo ? Option.None : base.GetOptions();
        }

        protected override string DefaultDefinitionProvider(LicenseBase licence)
        {
            // Checks the Status of the license passed in, not of this object.
            if (licence.Status == LicenseStatus.Demo)
            {
                return "Демонстрационная версия ПО";
            }
            return base.DefaultDefinitionProvider(licence);
        }

        public override void GetQuery()
        {
            GetStatus();
            if (_lastStatus != LicenseStatus.Demo)
            {
                base.GetQuery();
            }
        }

        public override void Update()
        {
            GetStatus();
            if (_lastStatus != LicenseStatus.Demo)
            {
                base.Update();
            }
        }
    }
}
