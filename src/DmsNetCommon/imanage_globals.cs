using System;
using System.IO;

namespace DmsNetCommon
{
    public static class imanage_globals
    {
        private const string folder_name_ = "iManage10";

        /// <summary>
        /// The saved server list: the user's file (read first and written) and the machine-wide fallback.
        /// </summary>
        public static Tuple<string, string> get_connections_dat()
        {
            string user = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder_name_);
            Directory.CreateDirectory(user);
            return new Tuple<string, string>(Path.Combine(user, "connections.dat"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), folder_name_, "connections.dat"));
        }

        /// <summary>
        /// The configured temp folder, or the connector's own folder of recent documents.
        /// </summary>
        public static string get_recent_docs_folder(string tempFolder)
        {
            return string.IsNullOrEmpty(tempFolder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), folder_name_, "Recent")
                : tempFolder;
        }

        public static Guid get_vendor_guid()
        {
            return new Guid("7D3C2A51-8E0B-4F6A-9C1D-2B5E8F4A6C03");
        }

        public static string get_oauth2_clientid()
        {
            return "pdf-connector";
        }
    }

    /// <summary>
    /// The connector's settings file (connector.ini beside the server list), section [Settings].
    /// </summary>
    public static class imanage_inifile
    {
        private static string get(string key)
        {
            string ini = Path.Combine(Path.GetDirectoryName(imanage_globals.get_connections_dat().Item1), "connector.ini");
            return new IniParser(ini).GetValue("Settings", key, "");
        }

        private static bool flag(string key)
        {
            string value = get(key);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static bool DeleteOnClose() { return flag("DeleteOnClose"); }
        public static string TempFolderPath() { return get("TempFolderPath"); }
        /// <summary>
        /// Alternating filter names and patterns separated by ';', "" when unset.
        /// </summary>
        public static string PDFOpenFilter() { return get("PDFOpenFilter"); }
        public static bool GetForceNewDocument() { return flag("ForceNewDocument"); }
        public static bool DontUseOauth2() { return flag("DontUseOauth2"); }
    }
}
