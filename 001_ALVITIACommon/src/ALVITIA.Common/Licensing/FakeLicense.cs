/*
 * Acts as a license that always reports OK, grants no options, ends at _baseDate and has key id 0.
 * Init and Free do nothing. Asking for a query or an update only shows a message box saying no
 * update is needed.
 */
using System;
using System.Windows.Forms;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Класс тренировочной лицензии.
    /// Только для примера.
    /// </summary>
    public class FakeLicense : LicenseBase
    {
        public class Creator : ILicenseCreator
        {
            public LicenseBase CreateLicense(int applicationID)
            {
                return new FakeLicense(applicationID);
            }
        }

        internal FakeLicense() 
            : base(0)
        {
        }

        /// <summary>
        /// The applicationID argument is ignored, and both constructors pass 0 to the base.
        /// </summary>
        internal FakeLicense(int applicationID) 
            : base(0)
        {
        }

        protected override void Init()
        {
        }

        protected override void Free()
        {
        }

        protected override LicenseStatus GetStatus()
        {
            return LicenseStatus.OK;
        }

        protected override Option GetOptions()
        {
            // XOR of a flag with itself is zero, so no option flags are set.
            return Option.F1 ^ Option.F1;
        }

        public override void GetQuery()
        {
            MessageBox.Show("Данная лицензия не требует обновления",
                            "Система лицензирования - запрос на обновление");
        }

        public override void Update()
        {
            MessageBox.Show("Данная лицензия не требует обновления",
                            "Система лицензирования - обновление");
        }

        protected override DateTime GetEndDate()
        {
            return _baseDate;
        }

        public override string ToString()
        {
            // Prepends a fixed line to the base text; Guard copies the result into its license
            // description.
            return "Тренировочная лицензия ;)\n" + base.ToString();
        }

        protected override int GetKeyId()
        {
            return 0;
        }
    }
}
