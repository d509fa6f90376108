/*
 * Declares the callbacks the connector uses to reach the user. Pickers return PickedProfile
 * values, yes/no prompts return a DialogResult, and message calls take a resource ID with an icon.
 * Connection and settings entries take the session, server_collection and server_handler objects
 * used elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using iManage.Work.Tools.Host;

namespace iManage10
{
    /// <summary>
    /// User interface callbacks of the connector; UI_Impl implements them.
    /// </summary>
    public interface IiManage_UI
    {
        IWHostSession2 CreateSession(CServer server);
        /// <summary>
        /// The picked profiles come back as the return value, and is_readonly is a second result
        /// that the implementation must assign.
        /// </summary>
        List<PickedProfile> PickFiles(server_collection servers, bool bMultiSelect, bool bUsePDFFilter, bool bForNewVersion, out bool is_readonly);
        Tuple<PickedProfile, string> PickNewProfile(server_collection servers, string name, string filter);
        PickedProfile PickNewVersion(server_collection servers, string host, string docid, string filter);
        /// <summary>
        /// The DialogResult and the out sao are separate results. SaveAsOptionsDlg offers the same
        /// three choices under the same two enable flags.
        /// </summary>
        DialogResult ShowSaveAsOptions(string docInfo, bool bCanReplaceOriginal, bool bCanCreateNewVersion, out SAVEASOPTION sao);
        DialogResult AskCheckOut();
        DialogResult AskOpenReadOnly(string doctitle, string reason);
        DialogResult AskCheckIn();
        void ShowDocProperties(string server_url, string docid, string token);
        /// <summary>
        /// Takes a default string and two default flags, and returns a string and two flags in a
        /// Tuple.
        /// </summary>
        Tuple<string, bool, bool> get_new_connection(string defurl, bool oauth2_default_value, bool use_cache_default_value, Func<string, bool> support_oauth);
        DialogResult AskOpenFromServer(string serverName, string docName, string docVersion, string docLatestVersion);
        DialogResult AskImportOfficeServers();
        DialogResult AskMessage(string resID, MessageBoxIcon icon, MessageBoxButtons buttons);
        void ShowLocalizedMessage(string resID, MessageBoxIcon icon);
        void ShowLocalizedMessage(string resID, string param, MessageBoxIcon icon);
        void ShowLocalizedMessage(string resID, string param1, string param2, MessageBoxIcon icon);
        DialogResult try_connect(IWHostSession2 session);
        /// <summary>
        /// Takes the same arguments as the PropertySheet constructor, except for the IiManage_UI
        /// itself.
        /// </summary>
        void show_preperty_dialog(Connector con, server_collection st, server_handler sh, bool standalone);
    }
}
