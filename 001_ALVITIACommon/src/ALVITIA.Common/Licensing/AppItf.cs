/*
 * Wraps a native licensing library behind IAppItf. On the first read of Instance it picks a 32-bit
 * or 64-bit implementation by pointer size and caches it in a static field. Both sealed subclasses
 * forward each abstract member to a Cdecl P/Invoke export of the same name: one is bound to
 * AppItf.dll and the other to AppItf64.dll. The base class casts the raw status and options
 * integers to the LicenseStatus and Option enums, so callers get those two values typed, while end
 * date and key id stay plain ints.
 */
using System;
using System.Runtime.InteropServices;
using ALVITIA.Common.Properties;
using System.Security.Cryptography;

namespace ALVITIA.Common.Licensing
{
    abstract internal class AppItf : IAppItf
    {
        /// <summary>
        /// Export names of the native library; they match the EntryPoint strings written out as
        /// literals in each DllImport below.
        /// </summary>
        internal const string EpInitLic = "InitLic";
        internal const string EpFreeLic = "FreeLic";
        internal const string EpGetLicStatus = "GetLicStatus";
        internal const string EpUpdateLic = "UpdateLic";
        internal const string EpSaveLic = "SaveLic";
        internal const string EpGetEndDate = "GetEndDate";
        internal const string EpGetAppVerAsInt = "GetAppVerAsInt";
        internal const string EpGetKeyId = "GetKeyId";

        /// <summary>
        /// Expected 16-byte value handed to FileHelper.CompareMd5 for AppItf.dll; it is checked
        /// only in the 32-bit branch of Instance.
        /// </summary>
        private static byte[] AppItfHash = new byte[] { 0x5B, 0x9D, 0x0B, 0x74, 0xA9, 0xB3, 0x78, 0x6E, 0xD4, 0x7E, 0xF2, 0x1F, 0x04, 0x1E, 0xF2, 0x65 };
        /// <summary>
        /// Cached implementation, set on the first successful read of Instance and returned
        /// unchanged on every later read.
        /// </summary>
        private static IAppItf _instance;

        /// <summary>
        /// Returns the native BOOL marshalled to bool; License.Init discards this result and reacts
        /// only to exceptions.
        /// </summary>
        public abstract bool InitLic(int nPass1, int nPass2, int wAppId);

        public abstract void FreeLic();

        /// <summary>
        /// Raw status code from the library; GetLicStatus casts it to LicenseStatus, so subclasses
        /// only pass the native value through.
        /// </summary>
        protected abstract Int32 GetLicStatusInt();

        public abstract bool UpdateLic();

        public abstract void SaveLic();

        public abstract Int32 GetEndDate();

        public abstract Int32 GetKeyId();

        /// <summary>
        /// Raw value that GetOptions casts to the Option enum.
        /// </summary>
        protected abstract Int32 GetAppVerAsInt();

        public static IAppItf Instance
        {
            get
            {
                // Nothing is created until the first read; if the file check or the platform test
                // throws, _instance stays null and the next read tries again.
                if (_instance == null)
                {
                    // Pointer size picks the library: 4 bytes means a 32-bit process and AppItf32
                    // over AppItf.dll, 8 bytes a 64-bit process and AppItf64 over AppItf64.dll.
                    switch (IntPtr.Size)
                    {
                        case 4:
                            // A mismatch throws LicenseException before any native call is made,
                            // and License.Init catches that exception separately from other
                            // failures.
                            if (!FileHelper.CompareMd5("AppItf.dll", AppItfHash))
                                throw new LicenseException(Resources.AppItf_Instance_AppItfIsCorrupted);

                            // Constructing the subclass does not load the DLL, because P/Invoke
                            // binds on the first extern call; a missing library therefore surfaces
                            // later, as DllNotFoundException from that call.
                            _instance = new AppItf32();
                            break;
                        case 8:
                            _instance = new AppItf64();
                            break;
                        default:
                            // The message states the bit width: a pointer size of 16 gives 16 * 8
                            // = 128, so the text is "x128 not supported".
                            throw new PlatformNotSupportedException(string.Format("x{0} not supported", IntPtr.Size * 8));
                    }
                }

                return _instance;
            }
        }

        public LicenseStatus GetLicStatus()
        {
            // The enum cast does not validate: a code with no named LicenseStatus member is passed
            // on as that bare number.
            return (LicenseStatus)GetLicStatusInt();
        }

        public Option GetOptions()
        {
            // Same unchecked cast as for status: any integer from the library becomes an Option
            // value as is.
            return (Option)GetAppVerAsInt();
        }


    }

    /// <summary>
    /// Предоставляет сервис для работы с лицензией
    /// </summary>
    internal sealed class AppItf32 : AppItf
    {
        /// <summary>
        /// Same file name that the DllImport attributes below repeat as string literals.
        /// </summary>
        internal const string LibName = "AppItf.dll";

        /// <summary>
        /// Cdecl matches the native exports; MarshalAs Bool reads a 4-byte BOOL, and any nonzero
        /// value becomes true.
        /// </summary>
        [DllImport("AppItf.dll", EntryPoint = "InitLic", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern Boolean DllInitLic(Int32 nPass1, Int32 nPass2, Int32 wAppId);

        [DllImport("AppItf.dll", EntryPoint = "FreeLic", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DllFreeLic();

        [DllImport("AppItf.dll", EntryPoint = "GetLicStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 DllGetLicStatus();

        [DllImport("AppItf.dll", EntryPoint = "UpdateLic", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern Boolean DllUpdateLic();

        [DllImport("AppItf.dll", EntryPoint = "SaveLic", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DllSaveLic();

        [DllImport("AppItf.dll", EntryPoint = "GetEndDate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 DllGetEndDate();

        [DllImport("AppItf.dll", EntryPoint = "GetAppVerAsInt", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DllGetAppVerAsInt();

        [DllImport("AppItf.dll", EntryPoint = "GetKeyId", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 DllGetKeyId();

        public override bool InitLic(int nPass1, int nPass2, int wAppId)
        {
            var r = DllInitLic(nPass1, nPass2, wAppId);
            return r;
        }

        public override void FreeLic()
        {
            DllFreeLic();
        }


        public override bool UpdateLic()
        {
            var r = DllUpdateLic();
            return r;
        }

        public override void SaveLic()
        {
            DllSaveLic();
        }

        public override int GetEndDate()
        {
            var r = DllGetEndDate();
            return r;
        }

        protected override int GetAppVerAsInt()
        {
            var r = DllGetAppVerAsInt();
            return r;
        }

        protected override int GetLicStatusInt()
        {
            var r = DllGetLicStatus();
            return r;
        }

        public override int GetKeyId()
        {
            var r = DllGetKeyId();
            return r;
        }
    }

    /// <summary>
    /// Mirror of AppItf32 bound to AppItf64.dll; any change to an import, a signature or a
    /// forwarding method must be made in both classes.
    /// </summary>
    internal sealed class AppItf64 : AppItf
    {
        internal const string LibName = "AppItf64.dll";

        /// <summary>
        /// Export names and signatures are the same as in AppItf32; only the library file differs.
        /// </summary>
        [DllImport("AppItf64.dll", EntryPoint = "InitLic", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern Boolean DllInitLic(Int32 nPass1, Int32 nPass2, Int32 wAppId);

        [DllImport("AppItf64.dll", EntryPoint = "FreeLic", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DllFreeLic();

        [DllImport("AppItf64.dll", EntryPoint = "GetLicStatus", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 DllGetLicStatus();

        [DllImport("AppItf64.dll", EntryPoint = "UpdateLic", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern Boolean DllUpdateLic();

        [DllImport("AppItf64.dll", EntryPoint = "SaveLic", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DllSaveLic();

        [DllImport("AppItf64.dll", EntryPoint = "GetEndDate", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 DllGetEndDate();

        [DllImport("AppItf64.dll", EntryPoint = "GetAppVerAsInt", CallingConvention = CallingConvention.Cdecl)]
        private static extern int DllGetAppVerAsInt();

        [DllImport("AppItf64.dll", EntryPoint = "GetKeyId", CallingConvention = CallingConvention.Cdecl)]
        private static extern Int32 DllGetKeyId();

        public override bool InitLic(int nPass1, int nPass2, int wAppId)
        {
            var r = DllInitLic(nPass1, nPass2, wAppId);
            return r;
        }

        public override void FreeLic()
        {
            DllFreeLic();
        }


        public override bool UpdateLic()
        {
            var r = DllUpdateLic();
            return r;
        }

        public override void SaveLic()
        {
            DllSaveLic();
        }

        public override int GetEndDate()
        {
            var r = DllGetEndDate();
            return r;
        }

        protected override int GetAppVerAsInt()
        {
            var r = DllGetAppVerAsInt();
            return r;
        }

        protected override int GetLicStatusInt()
        {
            var r = DllGetLicStatus();
            return r;
        }

        public override int GetKeyId()
        {
            var r = DllGetKeyId();
            return r;
        }
    }
}
