using DmsNetCommon;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace iManage10
{
    /// <summary>
    /// Encapsulates rules to prepare paths to working folders
    /// </summary>
    class working_folder
    {
        /// <summary>
        /// Event id used for every trace written by this class.
        /// </summary>
        private const int LogID = 1;
        /// <summary>
        /// Forms new local file name based on collected info and makes sure that the working folder exists
        /// </summary>
        /// <param name="log"></param>
        /// <param name="database"></param>
        /// <param name="workspace"></param>
        /// <param name="name"></param>
        /// <param name="ext"></param>
        /// <param name="filenum"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static String get_new_localfilename
            (
            TraceSource_decorated log,
            String database,
            String workspace,
            String name,
            String ext,
            String filenum,
            String version
            )
        {
            // An empty or null argument aborts the call with a COMException before any folder is
            // created. ext is not checked, so an empty ext gives a name ending in ".".
            Action<String,String> validate_param = (str, entityname) =>
            {
                if (String.IsNullOrEmpty(str))
                {
                    String method = new StackTrace().GetFrame(0).GetMethod().ToString();
                    log.TraceEvent(TraceEventType.Error, LogID, method + " " + entityname + " is empty or null");
                    throw new COMException(entityname + " is empty or null", -1072889815);
                }
            };

            validate_param(database, "database");
            validate_param(workspace, "workspace");
            validate_param(name, "name");
            validate_param(filenum, "filenaum");
            validate_param(version, "version");

            

            //invalid file names should be replaced with "WS_"
            if (path_helper.is_reserved_file_name(workspace))
            {
                // Reserved device-style names get a prefix, for example "CON" becomes "WS_CON".
                workspace = "WS_" + workspace;
            }

            String local_folder = get_local_working_folder(log, database, workspace);
            //remove restricted characters from the name, but some chars remain
            String temp_name = path_helper.replace_invalid_chars(name);
            String new_name = temp_name;

            //some invalid characters remain the in name after we replace the name to _
            //characters like <>:*?\/|
            //the remaining invalid chars will be replaced with _ like <_>_:__\/|
            //we need to replace remaining chars with _ and if only characters remain in the name, we need to create guid

            //removing "_" from the name
            int index = new_name.IndexOf(path_helper.ReplaceCharacter);
            while (index != -1)
            {
                new_name = new_name.Remove(index, 1);
                index = new_name.IndexOf(path_helper.ReplaceCharacter);
            }
            //if after removing "_", name is empty, it means that it only contained some characters like "./*?<>("
            //then we need to create guid
            if (string.IsNullOrEmpty(new_name))
            {
                // A GUID stops the file name from being only replacement characters.
                temp_name = Guid.NewGuid().ToString();
            }
            //create folders if necessary
            if (!Directory.Exists(local_folder))
            { // warning: different users on the same network can theoretically clash here; they should also each run under their own credentials on the machine
                // Only DirectoryNotFoundException is caught; other I/O or access errors reach the
                // caller.
                try
                {
                    Directory.CreateDirectory(local_folder);
                }
                catch (DirectoryNotFoundException)
                {
                    log.TraceData(TraceEventType.Error, LogID,
                        "get_local_working_folder() Unable to create folder: \"" + local_folder + "\"");
                }
            }

            // For example, folder "C:\W\Proj", name "Memo", filenum "1234", version "2" and ext
            // "docx" give "C:\W\Proj\Memo(1234.2).docx".
            return (local_folder + "\\" + temp_name + "(" + filenum + "." + version + ")." + ext);
        }

        /// <summary>
        /// Returns standart working folder (
        /// Take HKCU registry "Software\\iManage\\Work\\10.0\\Client" key "imRecentPath" if exists
        /// else take %appdata%\\iManage\\Work\\Recent
        /// </summary>
        /// <returns></returns>
        public static String get_base_folder()
        {
            String base_folder = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\iManage\\Work\\Recent";
            base_folder = get_imanage_entry("imRecentPath", base_folder);
            // Callers append "\\", so trailing separators, dots, commas and spaces are trimmed.
            // For example, "C:\Recent\ ." becomes "C:\Recent".
            return base_folder.TrimEnd(new char[] { ',', '.', ' ', '\\', '/' }); ;
        }

        /// <summary>
        /// Returns path to the local folder
        /// </summary>
        /// <param name="log"></param>
        /// <param name="database"></param>
        /// <param name="workspace"></param>
        /// <returns></returns>
        protected static String get_local_working_folder
            (
            TraceSource_decorated log,
            String database, 
            String workspace
            )
        {
            //try to get temp folder path from imanage_inifile
            String localpath = imanage_inifile.TempFolderPath();

            // A temp folder from imanage_inifile takes priority over the registry and AppData
            // default.
            if (String.IsNullOrEmpty(localpath))
            {
                localpath = get_base_folder();
            }
            String folder = localpath;

            // With no workspace, files go straight into the base folder.
            if (!String.IsNullOrEmpty(workspace)) 
            {
                folder = folder + "\\" + path_helper.replace_invalid_chars(workspace);
            }

            //create folders if necessary
            if (!Directory.Exists(folder)) 
            {
                // warning: different users on the same network can theoretically clash here; 
                // they should also each run under their own credentials on the machine
                try
                 {
                     Directory.CreateDirectory(folder);
                 }
                 catch ( DirectoryNotFoundException ) 
                {
                    log.TraceData(TraceEventType.Error, LogID, 
                        "get_local_working_folder() Unable to create folder: \"" + folder + "\"");
                    // If the workspace folder cannot be created, fall back to the base folder.
                    if (!Directory.Exists(localpath))
                    {
                        try
                        {
                            Directory.CreateDirectory(localpath);
                        }
                        catch (DirectoryNotFoundException)
                        {
                            log.TraceData(TraceEventType.Error, LogID,
                                "get_local_working_folder() Unable to create folder: \"" + localpath + "\"");
                        }
                    }
                    // localpath is returned even when creating it failed too.
                    return localpath;
                 }
                return folder;
            } else {
                // The folder already exists, so only reuse it if desktop.ini ties it to this
                // database (or to none).
                if (check_folder_for_database(folder, path_helper.replace_invalid_chars(database))) {
                    return folder;
                }
                //another database, use some other folder
                folder = folder + "(" + path_helper.replace_invalid_chars(database) + ")";
                if (!Directory.Exists(folder)) 
                {
                    // Unlike the creations above, this one is not wrapped in a try block.
                    Directory.CreateDirectory(folder);
                    return folder;
                } else {
                    if (check_folder_for_database(folder, database)) {
                        return folder;
                    }
                }
            }
            //last resort
            return localpath;
        }

        protected static bool check_folder_for_database(String folder, String database) {
            // The folder's desktop.ini is read: section "imanage.prf", key "prf".
            const String prf_section = "imanage.prf";
            var ini_file = new IniParser(path_helper.ensure_separator_at_end(folder) + "\\desktop.ini");
            var profile = ini_file.GetValue(prf_section, "prf", "");
            if (String.IsNullOrEmpty(profile))
            {
                // A folder with no profile entry is accepted for any database.
                return true; //If we don't know, just accept the folder and hope for the best
            }
            //workspace profile is a JSON object -- just grab the workspace_profile.database value.
            String profile_database = get_database_from_profilestring(profile);
            // Exact, case-sensitive match. A profile without a database value rejects the folder.
            return (!String.IsNullOrEmpty(profile_database)) && (profile_database == database);
        }

        protected static String get_database_from_profilestring(String profile)
        {
            if (profile.Length > 0) {
                try {
                    // Malformed JSON is swallowed and yields null, which makes the folder be
                    // rejected.
                    var obj = JObject.Parse(profile);
                    if (obj!= null  && obj.SelectToken("workspace_profile.database") != null) {
                        return obj.SelectToken("workspace_profile.database").ToString();
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// This function reads subkey value from specified key
        /// </summary>
        /// <param name="hive">Registry hive, for example: RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64)</param>
        /// <param name="key">Registry key, for example: "Software\\iManage\\Work"</param>
        /// <param name="subkey">For example: "Version"</param>
        /// <param name="defValue">for example "0.0.0.0"</param>
        /// <returns></returns>
        protected static String get_registry_entry(RegistryKey hive, String key, String subkey, String defValue)
        {
            // Invalid arguments return null, not defValue.
            if (hive == null || key == null || key.Length==0 || subkey == null || subkey.Length == 0)
            {
                return null;
            }
            
            RegistryKey rk = hive.OpenSubKey(key, false);
            // A missing key returns defValue.
            if (rk == null)
            {
                return defValue;
            }

            // Non-string values such as DWORDs count as absent and return defValue.
            String val = rk.GetValue(subkey) as String;
            rk.Close();

            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }

            return defValue;
        }

        /// <summary>
        /// The function iterates through a collection of keys, looking for existing key.
        /// After key found, get_registry_entry(...) function called to retrieve subkey value
        /// keys: 
        /// "Software\\iManage\\Work\\10.0\\Client" from HKEY_CURRENT_USER hive RegistryView.Registry64
        /// "Software\\Wow6432Node\\iManage\\Work\\10.0\\Client" from HKEY_CURRENT_USER hive RegistryView.Registry64
        /// "Software\\iManage\\Work\\10.0\\Client" from HKEY_LOCAL_MACHINE hive RegistryView.Registry64
        /// "Software\\Wow6432Node\\iManage\\Work\\10.0\\Client" from HKEY_LOCAL_MACHINE hive RegistryView.Registry64
        /// </summary>
        /// <param name="subkey"></param>
        /// <param name="defValue"></param>
        /// <returns></returns>
        protected static String get_imanage_entry(String subkey, String defValue)
        {
            // An empty or null subkey returns null, not defValue.
            if (subkey == null || subkey.Length == 0)
            {
                return null;
            }

            String val = null;

            // Lookup order: HKCU native, HKCU Wow6432Node, HKLM native, HKLM Wow6432Node, all
            // through the 64-bit view. The first non-empty string wins, so a user value overrides
            // a machine one.
            RegistryKey hive = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64);
            if (hive != null)
            {
                hive = hive.OpenSubKey("Software\\iManage\\Work\\10.0\\Client", false);
                if (hive != null)
                {
                    val = hive.GetValue(subkey) as String;
                    hive.Close();
                }
            }

            if (string.IsNullOrEmpty(val))
            {
                hive = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, RegistryView.Registry64);
                if (hive != null)
                    hive = hive.OpenSubKey("Software\\Wow6432Node\\iManage\\Work\\10.0\\Client", false);
                if (hive != null)
                {
                    val = hive.GetValue(subkey) as String;
                    hive.Close();
                }
            }

            if (string.IsNullOrEmpty(val))
            {
                hive = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                if (hive != null)
                    hive = hive.OpenSubKey("Software\\iManage\\Work\\10.0\\Client", false);
                if (hive != null)
                {
                    val = hive.GetValue(subkey) as String;
                    hive.Close();
                }
            }

            if (string.IsNullOrEmpty(val))
            {
                hive = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry64);
                if (hive != null)
                    hive = hive.OpenSubKey("Software\\Wow6432Node\\iManage\\Work\\10.0\\Client", false);
                if (hive != null)
                {
                    val = hive.GetValue(subkey) as String;
                    hive.Close();
                }
            }

            if (!string.IsNullOrEmpty(val))
            {
                return val;
            }

            // Reached only when none of the four locations holds a non-empty string.
            return defValue;
        }
    }
}
