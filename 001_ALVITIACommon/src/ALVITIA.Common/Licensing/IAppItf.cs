/*
 * Defines license result codes, a flag set of sixteen options, and an internal interface for a
 * licensing backend that reports status, options, end date and key id.
 */
using System;
using System.Windows.Forms;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// OK and Demo are the only positive values; every failure code is negative.
    /// </summary>
    public enum LicenseStatus
    {
        OK = 1,
        Demo = 2,
        NotFound = -1,
        DateEnd = -2,
        DateRollback = -3,
        KeyNotFoundOrError = -4, //ключ не найден или ошибка при работе с ключем
        TooMuchInstances = -5  //превышено колличество копий
    }

    /// <summary>
    /// Each named F member is one bit, so options combine with |; for example, F1 | F8 gives 0x81,
    /// which reads as Additional plus Query.
    /// </summary>
    [Flags]
    public enum Option
    {
        None = 0,
        F1 = 0x01,
        F2 = 0x02,
        F3 = 0x04,
        F4 = 0x08,
        F5 = 0x10,
        F6 = 0x20,
        F7 = 0x40,
        F8 = 0x80,
        F9 = 0x100,
        F10 = 0x200,
        F11 = 0x400,
        F12 = 0x800,
        F13 = 0x1000,
        F14 = 0x2000,
        F15 = 0x4000,
        F16 = 0x8000,

        /// <summary>
        /// These aliases reuse the bits of F1 and F8 rather than adding options.
        /// </summary>
        Additional = F1,
        Query = F8
    }

    internal interface IAppItf
    {
        bool InitLic(int nPass1, int nPass2, int wAppId);
        void FreeLic();

        bool UpdateLic();
        void SaveLic();

        int GetEndDate();

        ALVITIA.Common.Licensing.LicenseStatus GetLicStatus();
        ALVITIA.Common.Licensing.Option GetOptions();
        int GetKeyId();
    }
}
