namespace ALVITIA.Common.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALVITIA.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Переопределяет свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Exception! Please register instance of ApplicationInfo..
        /// </summary>
        internal static string AppItf_Instance_AppItfIsCorrupted {
            get {
                return ResourceManager.GetString("AppItf_Instance_AppItfIsCorrupted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на [System.Drawing.Bitmap].
        /// </summary>
        internal static System.Drawing.Bitmap DKlogo {
            get {
                object obj = ResourceManager.GetObject("DKlogo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на ApplicationId not set..
        /// </summary>
        internal static string Guard_ApplicationIdNotSet {
            get {
                return ResourceManager.GetString("Guard_ApplicationIdNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Status checking in a background thread is running yet.
        /// </summary>
        internal static string Guard_BackgroundCheckingIsRun {
            get {
                return ResourceManager.GetString("Guard_BackgroundCheckingIsRun", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Key not found.
        /// </summary>
        internal static string Guard_KeyNotFound {
            get {
                return ResourceManager.GetString("Guard_KeyNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на LicenseCreator not set..
        /// </summary>
        internal static string Guard_LicenseCreatorNotSet {
            get {
                return ResourceManager.GetString("Guard_LicenseCreatorNotSet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Date license not present for now.
        /// </summary>
        internal static string Guard_LicenseDataNotPresentForNow {
            get {
                return ResourceManager.GetString("Guard_LicenseDataNotPresentForNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The system date is more than the date end license..
        /// </summary>
        internal static string Guard_LicenseDateEnd {
            get {
                return ResourceManager.GetString("Guard_LicenseDateEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на The system date is less than the start date. Please, check your system date..
        /// </summary>
        internal static string Guard_LicenseDateRollback {
            get {
                return ResourceManager.GetString("Guard_LicenseDateRollback", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на license not found.
        /// </summary>
        internal static string Guard_LicenseNotFound {
            get {
                return ResourceManager.GetString("Guard_LicenseNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Maximum application instances exceeded. Possible with multi-user..
        /// </summary>
        internal static string Guard_MaximumAppInstances {
            get {
                return ResourceManager.GetString("Guard_MaximumAppInstances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Unknown status.
        /// </summary>
        internal static string Guard_UnknownStatus {
            get {
                return ResourceManager.GetString("Guard_UnknownStatus", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Information about the application was not found..
        /// </summary>
        internal static string License_AppItfNotFound {
            get {
                return ResourceManager.GetString("License_AppItfNotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на There is no license or drivers.
        /// </summary>
        internal static string License_NoKeyOrDrivers {
            get {
                return ResourceManager.GetString("License_NoKeyOrDrivers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на DRM.
        /// </summary>
        internal static string LicenseBase_DRM {
            get {
                return ResourceManager.GetString("LicenseBase_DRM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на dd MMMM yyyy.
        /// </summary>
        internal static string LicenseBase_EndDateFormat {
            get {
                return ResourceManager.GetString("LicenseBase_EndDateFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Information for license not selected..
        /// </summary>
        internal static string LicenseBase_LicenseInfoIsNotPresent {
            get {
                return ResourceManager.GetString("LicenseBase_LicenseInfoIsNotPresent", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на No bounds..
        /// </summary>
        internal static string LicenseBase_NoEndDate {
            get {
                return ResourceManager.GetString("LicenseBase_NoEndDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ORM.
        /// </summary>
        internal static string LicenseBase_ORM {
            get {
                return ResourceManager.GetString("LicenseBase_ORM", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на RezakIcon.
        /// </summary>
        internal static System.Drawing.Icon RezakIcon {
            get {
                object obj = ResourceManager.GetObject("RezakIcon", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
    }
}
