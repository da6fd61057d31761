/*
 * Builds a LicenseBase for the application given by an integer ID.
 */
using System.Security.Cryptography;

namespace ALVITIA.Common.Licensing
{
    public interface ILicenseCreator
    {
        LicenseBase CreateLicense(int applicationID);
    }
}
