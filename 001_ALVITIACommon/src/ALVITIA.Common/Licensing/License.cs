/*
 * Implements the LicenseBase hooks by calling the native licensing interface through
 * AppItf.Instance and mapping its failures. A missing native library becomes LicenseException in
 * every member except Free. Other errors are absorbed into defaults in Init, GetStatus, GetOptions
 * and GetEndDate: a no-key flag, KeyNotFoundOrError, zero options or a fixed date. In GetQuery,
 * Update and GetKeyId they are rewrapped as LicenseException instead. Instances are made through
 * the nested Creator.
 */
using System;
using ALVITIA.Common.Properties;

namespace ALVITIA.Common.Licensing
{
    public class License : LicenseBase
    {
        /// <summary>
        /// Set by Init when InitLic fails with an exception other than a missing DLL or
        /// LicenseException.
        /// </summary>
        protected bool _noKey;

        /// <param name="applicationID">идентификатор приложения в системе лицензирования</param>
        internal License(int applicationID)
            : base(applicationID)
        {
        }

        protected override void Init()
        {
            try
            {
                // The bool result of InitLic is discarded; only exceptions change state here.
                AppItf.Instance.InitLic(0, 0, this.ApplicationID);
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (LicenseException ex)
            {
                Guard.Notify("Возможная подделка AppItf", ex.Message + "\n" + ex.StackTrace);
                throw;
            }
            catch (Exception)
            {
                _noKey = true;
            }
        }

        protected override void Free()
        {
            // Every failure is absorbed, so releasing the license never throws, even when the
            // library or a key is absent.
            try
            {
                AppItf.Instance.FreeLic();
            }
            catch (DllNotFoundException)
            {
                // no library pasa
            }
            catch (Exception)
            {
                // no key pasa
            }
        }

        protected override LicenseStatus GetStatus()
        {
            try
            {
                return AppItf.Instance.GetLicStatus();
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (Exception)
            {
                // Any failure other than a missing DLL reads as KeyNotFoundOrError rather than an
                // exception.
                return LicenseStatus.KeyNotFoundOrError;
            }
        }
        protected override Option GetOptions()
        {
            try
            {
                return AppItf.Instance.GetOptions();
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (Exception)
            {
                // Zero cast to Option is returned on any non-DLL failure.
                return 0;
            }
        }

        protected override DateTime GetEndDate()
        {
            try
            {
                var endDaysAfterBase = AppItf.Instance.GetEndDate();
                // The native value is a day count from _baseDate: 30 gives _baseDate plus 30 days,
                // and a negative count gives an earlier date.
                return _baseDate.AddDays(endDaysAfterBase); // Число дней от базовой даты
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (Exception)
            {
                // Fixed fallback date returned on any non-DLL failure instead of throwing.
                return new DateTime(2000, 1, 2);
            }
        }

        public override void GetQuery()
        {
            try
            {
                // SaveLic is the native call behind the query; any failure other than a missing
                // DLL becomes License_NoKeyOrDrivers.
                AppItf.Instance.SaveLic();
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (Exception ex)
            {
                throw new LicenseException(Resources.License_NoKeyOrDrivers, ex);
            }
        }

        public override void Update()
        {
            try
            {
                // The bool result of UpdateLic is ignored; only exceptions reach the caller.
                AppItf.Instance.UpdateLic();
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (Exception ex)
            {
                throw new LicenseException(Resources.License_NoKeyOrDrivers, ex);
            }
        }

        protected override int GetKeyId()
        {
            try
            {
                // Unlike status and options, a key id has no fallback value, so any failure is
                // thrown as LicenseException.
                return AppItf.Instance.GetKeyId();
            }
            catch (DllNotFoundException ex)
            {
                throw new LicenseException(Resources.License_AppItfNotFound, ex);
            }
            catch (Exception ex)
            {
                throw new LicenseException(Resources.License_NoKeyOrDrivers, ex);
            }
        }

        /// <summary>
        /// Public factory that lets code outside the assembly obtain a License despite its internal
        /// constructor; each call builds a new instance.
        /// </summary>
        public class Creator : ILicenseCreator
        {
            #region ILicenseCreator Members

            public LicenseBase CreateLicense(int applicationID)
            {
                return new License(applicationID);
            }
            #endregion
        }
    }
}
