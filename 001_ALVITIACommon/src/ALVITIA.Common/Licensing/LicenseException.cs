/*
 * Signals licensing failures, either with a message alone or with a message wrapping the
 * underlying cause.
 */
using System;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Ошибка системы лицензирования
    /// </summary>
    public class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
