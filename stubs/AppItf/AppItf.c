/*
 * Stand-in for AppItf64.dll / AppItf.dll, the driver library of the hardware licence key
 * (called by AppItf64/AppItf32 in 001_ALVITIACommon/src/ALVITIA.Common/Licensing/AppItf.cs).
 * The real driver cannot be had. This stand-in always refuses: no key is ever found.
 * Build beside the assemblies that load it: gcc -shared -fPIC -o libAppItf64.so AppItf.c
 */

#define KEY_NOT_FOUND_OR_ERROR (-4) /* LicenseStatus.KeyNotFoundOrError */

int InitLic(int nPass1, int nPass2, int wAppId) { return 0; }
void FreeLic(void) { }
int GetLicStatus(void) { return KEY_NOT_FOUND_OR_ERROR; }
int UpdateLic(void) { return 0; }
void SaveLic(void) { }
int GetEndDate(void) { return 0; }
int GetAppVerAsInt(void) { return 0; }
int GetKeyId(void) { return 0; }
