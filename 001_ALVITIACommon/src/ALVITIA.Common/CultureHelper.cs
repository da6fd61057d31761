using System;
using System.Globalization;
using System.Text;
using System.Threading;

namespace ALVITIA.Common
{
    /// <summary>
    /// Класс, содержащий статические функции для работы с culture
    /// </summary>
    public static class CultureHelper
    {
        /// <summary>
        /// Регистрация диалекта "русский", создается диалект на основе стандартного русского языка
        /// </summary>
        public static void RegisterRuDialect(string suffix, string name, StringBuilder sb)
        {
            // Create a CultureAndRegionInfoBuilder object to build a custom culture.
            CultureAndRegionInfoBuilder cib = null;

            sb.AppendLine("Create and explore the CultureAndRegionInfoBuilder...\n");

            var cultureName = GetDialectName(suffix);

            // Initialise the CultureAndRegionInfoBuilder with the specified name and CultureAndRegionModifiers.None.
            cib = new CultureAndRegionInfoBuilder(cultureName, CultureAndRegionModifiers.None);

            // Load Point from other Cultures and Regions
            var ci = new CultureInfo("ru-RU");
            cib.LoadDataFromCultureInfo(ci);
            var ri = new RegionInfo("RU");
            cib.LoadDataFromRegionInfo(ri);

            // Modify Display Names
            cib.CultureEnglishName = string.IsNullOrEmpty(name) ? "CyteBex " + suffix + " dialect" : name;
            cib.CultureNativeName = string.IsNullOrEmpty(name) ? "Вендор " + suffix + " диалект" : name;

            // Describe the culture.
            sb.AppendFormat("CultureName:. . . . . . . . . . {0}\n", cib.CultureName);
            sb.AppendFormat("CultureEnglishName: . . . . . . {0}\n", cib.CultureEnglishName);
            sb.AppendFormat("CultureNativeName:. . . . . . . {0}\n", cib.CultureNativeName);
            sb.AppendFormat("GeoId:. . . . . . . . . . . . . {0}\n", cib.GeoId);
            sb.AppendFormat("IsMetric: . . . . . . . . . . . {0}\n", cib.IsMetric);
            sb.AppendFormat("ISOCurrencySymbol:. . . . . . . {0}\n", cib.ISOCurrencySymbol);
            sb.AppendFormat("RegionEnglishName:. . . . . . . {0}\n", cib.RegionEnglishName);
            sb.AppendFormat("RegionName: . . . . . . . . . . {0}\n", cib.RegionName);
            sb.AppendFormat("RegionNativeName: . . . . . . . {0}\n", cib.RegionNativeName);
            sb.AppendFormat("ThreeLetterISOLanguageName: . . {0}\n", cib.ThreeLetterISOLanguageName);
            sb.AppendFormat("ThreeLetterISORegionName: . . . {0}\n", cib.ThreeLetterISORegionName);
            sb.AppendFormat("ThreeLetterWindowsLanguageName: {0}\n", cib.ThreeLetterWindowsLanguageName);
            sb.AppendFormat("ThreeLetterWindowsRegionName: . {0}\n", cib.ThreeLetterWindowsRegionName);
            sb.AppendFormat("TwoLetterISOLanguageName: . . . {0}\n", cib.TwoLetterISOLanguageName);
            sb.AppendFormat("TwoLetterISORegionName: . . . . {0}\n", cib.TwoLetterISORegionName);
            sb.AppendLine();

            // Register the custom culture.
            sb.AppendFormat("Register the custom culture...\n");
            cib.Register();

            // Invoke the CultureAndRegionInfoBuilder constructor to retrieve the new, custom culture.
            sb.AppendFormat("Create and explore the custom culture...\n\n");
            ci = new CultureInfo(cultureName);
            GetCultureDescription(ci, sb);
        }

        public static void UnregisterRuDialect(string suffix)
        {
            CultureAndRegionInfoBuilder.Unregister(GetDialectName(suffix));
        }

        public static void TryUnregisterRuDialect(string suffix)
        {
            try
            {
                UnregisterRuDialect(suffix);
            }
            catch (Exception e)
            {
                if (e is UnauthorizedAccessException)
                {
                    throw;
                }
            }
        }

        private static string GetDialectName(string suffix)
        {
            return "ru-RU-" + suffix;
        }

        /// <summary>
        /// Установка использования определенной культуры потоком
        /// </summary>
        /// <param name="ci">CultureInfo, defining the information about used culture</param>
        /// <param name="thread">Thread, in which culture shall be defined</param>
        public static void SetCulture(CultureInfo ci, Thread thread)
        {
            thread.CurrentCulture = ci;
            thread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Установка определенной культуры текущего потока, по имени культуры
        /// </summary>
        /// <param name="name">Name of required culture</param>
        /// <returns>True or False</returns>
        public static bool TrySetCulture(string name)
        {
            return TrySetCulture(name, Thread.CurrentThread);
        }

        /// <summary>
        /// Установка определенной культуры
        /// </summary>
        /// <param name="name">Name of culture</param>
        /// <param name="th">Thread</param>
        /// <returns>True or False</returns>
        public static bool TrySetCulture(string name, Thread th)
        {
            // Создаем объект
            try
            {
                var ci = new CultureInfo(name);
                SetCulture(ci, th);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static void SetDialect(string suffix)
        {
            SetCulture(new CultureInfo(GetDialectName(suffix)), Thread.CurrentThread);
            
        }

        /// <summary>
        /// Проверка, существует ли требуемая культура
        /// </summary>
        /// <param name="name">Names of get culture</param>
        /// <returns>True or False</returns>
        public static bool IsExists(string name)
        {
            // Создаем объект
            try
            {
                var ci = new CultureInfo(name);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsDialectExists(string suffix)
        {
            return IsExists(GetDialectName(suffix));
        }

        /// <summary>
        /// Получения информации о культуре
        /// </summary>
        /// <param name="ci">CultureInfo, specifies the culture</param>
        /// <param name="sb">StringBuilder</param>
        public static void GetCultureDescription(CultureInfo ci, StringBuilder sb)
        {
                    sb.AppendFormat("Name: . . . . . . . . . . . . . {0}\n", ci.Name);
                    sb.AppendFormat("EnglishName:. . . . . . . . . . {0}\n", ci.EnglishName);
                    sb.AppendFormat("NativeName: . . . . . . . . . . {0}\n", ci.NativeName);
                    sb.AppendFormat("TwoLetterISOLanguageName: . . . {0}\n", ci.TwoLetterISOLanguageName);
                    sb.AppendFormat("ThreeLetterISOLanguageName: . . {0}\n", ci.ThreeLetterISOLanguageName);
                    sb.AppendFormat("ThreeLetterWindowsLanguageName: {0}\n", ci.ThreeLetterWindowsLanguageName);
        }

        public static string GetCultureDescription(CultureInfo ci)
        {
            var sb = new StringBuilder();
            GetCultureDescription(ci, sb);
            return sb.ToString();
        }

        public static string GetDialectDesctiption(string suffix)
        {
            return GetCultureDescription(new CultureInfo(GetDialectName(suffix)));
        }
    }
}
