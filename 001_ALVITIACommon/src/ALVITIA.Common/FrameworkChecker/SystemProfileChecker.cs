/*
 * Builds a record of the .NET Framework entries under the local machine's NDP registry key,
 * mapping each subkey name to its Version value or to null, and compares such records. A reference
 * record can be turned into an XML string with SaveFrameworkProfile and read back with
 * LoadFrameworkProfile. The IsCurrentProfileMatches overloads check the live registry record
 * against that reference and write a numbered report of entries that are missing or too old.
 * TryMakeCheckWithRecourceAndUI runs these steps from an embedded resource and, on a mismatch,
 * lets the user choose in a message box whether to go on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace ALVITIA.Common.FrameworkChecker
{
    /// <summary>
    /// Класс, знающий версии .Net в системе
    /// </summary>
    public class SystemProfileChecker
    {
        /// <summary>
        /// Opened under HKEY_LOCAL_MACHINE; each direct subkey becomes one profile entry, keyed by
        /// the subkey name.
        /// </summary>
        private const string NetfxRegKey = @"Software\Microsoft\NET Framework Setup\NDP\";
        /// <summary>
        /// Serves as both the registry value name and the XML attribute name, so saved profiles use
        /// the same word.
        /// </summary>
        private const string VersionValueName = "Version";
        /// <summary>
        /// Written as the root by SaveFrameworkProfile; LoadFrameworkProfile does not check the
        /// root name.
        /// </summary>
        private const string ProfileRootNodeName = "Framework_Profile";

        public static FrameworkVersionProfile GetFrameworkProfile()
        {
            var curProfile = new FrameworkVersionProfile();

            // If the key is absent, an empty profile is returned instead of an exception.
            using (var netKey = Registry.LocalMachine.OpenSubKey(NetfxRegKey))
            {
                if (netKey != null)
                {
                    var fxKeys = netKey.GetSubKeyNames();
                    foreach (var fxKey in fxKeys)
                    {
                        using (var verKey = netKey.OpenSubKey(fxKey))
                        {
                            // Each profile has its own version number.
                            var version = verKey == null ? null : verKey.GetValue(VersionValueName);
                            // Subkeys without a Version value are still recorded, with null. A
                            // value that does not parse makes the Version constructor throw out of
                            // this method.
                            if (version == null)
                            {
                                curProfile.Add(fxKey, null);
                            }
                            else
                            {
                                curProfile.Add(fxKey, new Version(version.ToString()));
                            }
                        }
                    }
                }
            }
            return curProfile;
        }

    

        public static string SaveFrameworkProfile(FrameworkVersionProfile profile)
        {
            var xd = new XmlDocument();

            var rootNode = xd.CreateElement(ProfileRootNodeName);
            foreach (var kvPair in profile)
            {
                var xNode = xd.CreateElement("Framework");
                // Creatte new element (framework version)
                xNode.SetAttribute("Name", null, kvPair.Key);
                // Add version attribute. May be empty.
                if (kvPair.Value != null)
                {
                    xNode.SetAttribute(VersionValueName, null, kvPair.Value.ToString());
                }
                rootNode.AppendChild(xNode);
            }
            xd.AppendChild(rootNode);
            return xd.OuterXml;
        }

        /// <summary>
        /// Сохраняет текущий профиль  в Xml-строку.
        /// </summary>
        /// <remarks>
        /// По профилю можно будет определить, все ли в порядке у клиента.
        /// Например, на машине разработчика сохраняем: SystemProfileChecker.SaveFrameworkProfile();
        /// результат помещаем в константу.
        /// При старте приложения выполняем SystemProfileChecker.IsCurrentProfileMatches(...)
        /// Если проверка для текущего пользователя не проходит, то генерируем отчет(выше по иерархии)
        /// </remarks>
        /// <returns>Сохраненный профиль.</returns>
        public static string SaveFrameworkProfile()
        {
            return SaveFrameworkProfile(GetFrameworkProfile());
        }

        /// <summary>
        /// Reverses SaveFrameworkProfile. Only element children of the root are read. Elements with
        /// a missing or empty Name are dropped, and an unparsable Version is stored as null rather
        /// than failing the load. XML that is malformed as a whole still throws from LoadXml.
        /// </summary>
        public static FrameworkVersionProfile LoadFrameworkProfile(string profile)
        {
            var prof = new FrameworkVersionProfile();
            // Create a new XML document.
            XmlDocument doc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched.
            doc.XmlResolver = null;
            // Open the document.
            doc.LoadXml(profile);

            var node = doc.DocumentElement;
            foreach (var childNode in node.ChildNodes)
            {
                var elem = childNode as XmlElement;
                if (elem != null)
                {
                    var fwName = elem.GetAttributeNode("Name");
                    var fwVersion = elem.GetAttributeNode(VersionValueName);

                    if (fwName != null
                        && !string.IsNullOrEmpty(fwName.Value))
                    {
                        Version ver = null;
                        if (fwVersion != null)
                        {
                            try
                            {
                                ver = new Version(fwVersion.Value);
                            }
                            catch (FormatException)
                            {
                                // pasa
                            }
                            catch (ArgumentException)
                            {
                                // pasa
                            }
                        }

                        prof.Add(fwName.Value, ver);
                    }
                }
            }

            return prof;
        }

        /// <summary>
        /// Checks each entry of baseProfile against targetProfile. Entries found only in
        /// targetProfile are ignored, so extra installed frameworks never cause a failure. On
        /// success report is null.
        /// </summary>
        public static bool IsCurrentProfileMatches(FrameworkVersionProfile baseProfile
                                                 , FrameworkVersionProfile targetProfile
                                                 , out string report)
        {
            List<string> missingFWKeys = new List<string>();
            Dictionary<string, Disparity<Version>> wrongVersions = new Dictionary<string, Disparity<Version>>();

            foreach (var fwKey in baseProfile)
            {
                Version versionInProfile;
                var isVersionRecordExists = targetProfile.TryGetValue(fwKey.Key, out versionInProfile);

                if (isVersionRecordExists)
                {
                    // Flags an entry when the base expects a version and the target has none, or
                    // when the target's version is lower. Short-circuiting means < runs only when
                    // versionInProfile is non-null. A null expected version accepts anything.
                    // Example: expected 4.0 with actual 3.5 is flagged, but actual 4.5 is not.
                    if ((versionInProfile != null || fwKey.Value != null) 
                        &&
                        ((versionInProfile == null && fwKey.Value != null)
                        || versionInProfile < fwKey.Value)
                        )
                    {
                        wrongVersions.Add(fwKey.Key, new Disparity<Version>()
                                                               {
                                                                   Expected = fwKey.Value,
                                                                   Actual = versionInProfile
                                                               });
                    }
                }
                else
                {
                    missingFWKeys.Add(fwKey.Key);
                }
            }

            if (missingFWKeys.Count == 0 && wrongVersions.Count == 0)
            {
                report = null;
                return true;
            }


            // Всё плохо, формируем отчет
            var sb = new StringBuilder();
            sb.AppendLine("Версия установленного Microsoft .Net Framework не соответствует требованиям программы.");
            sb.AppendLine("Недостающие версии:");

            // One index numbers both lists from 0, missing entries first: two missing entries and
            // one old one give [0], [1], [2].
            int i = 0;
            foreach (var missingFWKey in missingFWKeys)
            {
                sb.AppendFormat("[{0}] Фреймворк {1} отсутствует", i, missingFWKey);
                sb.AppendLine();
                i++;
            }

            foreach (var wrongFWKey in wrongVersions)
            {
                // A null Actual is formatted as an empty string.
                sb.AppendFormat("[{0}] Фреймворк {1} должен иметь версию {2}, а имеет {3}", i, wrongFWKey.Key, wrongFWKey.Value.Expected, wrongFWKey.Value.Actual);
                sb.AppendLine();
                i++;
            }

            report = sb.ToString();
            return false;
        }

        /// <summary>
        /// Первый вариант перегрузки проверки профиля.
        /// </summary>
        /// <remarks>Здесь мы получаем на вход профиль.</remarks>
        public static bool IsCurrentProfileMatches(FrameworkVersionProfile baseProfile, out string report)
        {
            var targetProfile = SystemProfileChecker.GetFrameworkProfile();
            return IsCurrentProfileMatches(baseProfile, targetProfile, out report);
        }

        /// <summary>
        /// Parses the base profile first, so a malformed string throws from LoadFrameworkProfile.
        /// </summary>
        public static bool IsCurrentProfileMatches(string baseProfileStr, out string report)
        {
            var targetProfile = SystemProfileChecker.GetFrameworkProfile();
            FrameworkVersionProfile profileBase = LoadFrameworkProfile(baseProfileStr);
            return IsCurrentProfileMatches(profileBase, targetProfile, out report);
        }

        /// <summary>
        /// Counts are compared first. Then each key of first must exist in second with an equal
        /// version, where two nulls are equal through object.Equals. The loop stops at the first
        /// difference.
        /// </summary>
        public static bool AreProfilesEqual(FrameworkVersionProfile first
                                          , FrameworkVersionProfile second)
        {
            if (first.Count != second.Count)
            {
                return false;
            }

            var res = true;
            foreach (var kvPair in first)
            {
                Version recFromS;
                var exists = second.TryGetValue(kvPair.Key, out recFromS);
                if (!exists)
                {
                    res = false;
                    break;
                }

                if (!object.Equals(recFromS, kvPair.Value))
                {
                    res = false;
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns true at once, with no UI, when the embedded profile matches the registry.
        /// Otherwise it shows the report in a Yes/No warning box and returns true only on Yes. An
        /// empty name throws ArgumentNullException, and an unknown resource throws
        /// ArgumentException.
        /// </summary>
        public static bool TryMakeCheckWithRecourceAndUI(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
            {
                throw new ArgumentNullException("resourceName");
            }

            Stream fileStream = Assembly.GetEntryAssembly().GetManifestResourceStream(resourceName);
            if (fileStream == null)
            {
                throw new ArgumentException("Неверное имя ресурся resourceName");
            }

            string str;
            using (var strReader = new StreamReader(fileStream))
            {
                str = strReader.ReadToEnd();
            }

            var profileBase = LoadFrameworkProfile(str);

            string report;
            var matched = IsCurrentProfileMatches(profileBase, out report);

            if (matched)
                return true;

            var dlgResult = System.Windows.Forms.MessageBox.Show(report + "\r\n Продолжить?", "Проверка версии .Net Framework", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            return (dlgResult == DialogResult.Yes);
        }
    }
}
