/*
 * Reads and writes the extension's comparison settings and finds installed executables through the
 * Windows registry. Settings are string values under one HKEY_CURRENT_USER key: getters read them
 * through GetRegistryKeyValue, and setters write them through SetRegistryKey. Install paths come
 * from the App Paths entries, checked machine-wide first and then per-user.
 * get_UC_Installation_Path prefers a path saved among the settings over the App Paths lookup.
 */
namespace UltraCompareVSExtension.Utilities
{
    using Microsoft.Win32;

    /// <summary>
    /// Registry Helper
    /// </summary>
    internal class RegistryHelper
    {
        #region "Helper Functions"

        private static string GetRegistryKeyValue(string keyName)
        {
            // A missing key or value makes Registry.GetValue return null, which becomes
            // string.Empty, so callers test for empty rather than null.
            return (string)Registry.GetValue(
                @"HKEY_CURRENT_USER\SOFTWARE\JALNETIX Computer Solutions\UltraCompare Pro\Visual Studio Extension", keyName, null) ?? string.Empty;
        }

        public static string GetUEInstallPath()
        {
            var ueString = (string)Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\uedit64.exe", "Path", null) ??
                           string.Empty;

            // The per-user App Paths entry is read only when the machine-wide one is absent or
            // empty. If neither exists the result is an empty string, which IsUEInstalled treats
            // as not installed.
            if (string.IsNullOrEmpty(ueString))
            {
                ueString = (string)Registry.GetValue(
                @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\uedit64.exe", "Path", null) ??
                           string.Empty;
            }

            return ueString;
        }

        public static string GetUCInstallPath()
        {
            var strUCString = (string)Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\uc.exe", "Path", null) ??
                  string.Empty;

            // Same two-step lookup as GetUEInstallPath; an empty result makes IsUCInstalled return
            // false.
            if (string.IsNullOrEmpty(strUCString))
            {
                strUCString = (string)Registry.GetValue(
                @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\uc.exe", "Path", null) ??
                              string.Empty;
            }

            return strUCString;
        }
        internal static bool get_Ignore_Blank_Lines_Setting()
        {
            var value= GetRegistryKeyValue("Ignore_Blank_Lines");
            // Empty means the value was never saved, so the default true applies. Otherwise
            // bool.Parse accepts "True" or "False" in any letter case and throws FormatException
            // for any other text.
            if (value == string.Empty)
            {
                return true;
            }

            return bool.Parse(value);
        }

        internal static bool get_Ignore_Case_Setting()
        {
            var value = GetRegistryKeyValue("Ignore_Case");
            if (value == string.Empty)
            {
                // Unlike the other ignore settings, case sensitivity defaults to false when
                // nothing is saved.
                return false;
            }

            return bool.Parse(value);
        }

        internal static bool get_Ignore_Line_Terminator_Setting()
        {
            var value = GetRegistryKeyValue("Ignore_Line_Terminator");
            if (value == string.Empty)
            {
                return true;
            }

            return bool.Parse(value);
        }

        internal static bool get_Ignore_spaces_Setting()
        {
            var value = GetRegistryKeyValue("Ignore_Spaces");
            if (value == string.Empty)
            {
                return true;
            }

            return bool.Parse(value);
        }

        internal static bool get_Ignore_Tabs_Setting()
        {
            var value = GetRegistryKeyValue("Ignore_Tabs");
            if (value == string.Empty)
            {
                return true;
            }

            return bool.Parse(value);
        }

        internal static string get_UC_Installation_Path()
        {
            var value = GetRegistryKeyValue("UCPath");
            // A saved path wins. With no saved path and no App Paths entry, the result is empty,
            // and the command classes then append "uc.exe" to that empty string.
            if (value == string.Empty)
            {
                value = GetUCInstallPath();
            }

            return value;
        }

        internal static void set_Ignore_Blank_Lines_Setting(bool bSetting)
        {
            // bool.ToString writes "True" or "False", the form the matching getter parses back.
            SetRegistryKey("Ignore_Blank_Lines", bSetting.ToString());
        }

        internal static void set_Ignore_Case_Setting(bool bSetting)
        {
            SetRegistryKey("Ignore_Case", bSetting.ToString());
        }

        internal static void set_Ignore_Line_Terminator_Setting(bool bSetting)
        {
            SetRegistryKey("Ignore_Line_Terminator", bSetting.ToString());
        }

        internal static void set_Ignore_spaces_Setting(bool bSetting)
        {
            SetRegistryKey("Ignore_Spaces", bSetting.ToString());
        }

        internal static void set_Ignore_Tabs_Setting(bool bSetting)
        {
            SetRegistryKey("Ignore_Tabs", bSetting.ToString());
        }

        internal static void set_UC_Installation_Path(string text)
        {
            // The text is stored exactly as given, with no check that the path exists.
            SetRegistryKey("UCPath", text);
        }

        private static void SetRegistryKey(string keyName, string text)
        {
            // CreateSubKey opens the key if it exists or creates it, so the first save needs no
            // prior setup.
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\JALNETIX Computer Solutions\UltraCompare Pro\Visual Studio Extension"))
            {
                rk.SetValue(keyName, text);
                rk.Close();
            }
        }
    }

    #endregion
}
