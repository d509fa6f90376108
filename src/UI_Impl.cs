/*
 * Implements the host's user interface callbacks: creating and connecting sessions, the open,
 * save-as and new-version pickers, and a set of prompts and localized message boxes. Nearly every
 * dialog is owned by the connector's parent window through a WindowWrapper. The pickers borrow
 * sessions from a server_collection and hand them back after the dialog closes. try_connect turns
 * a failed connection into an error box, and the button the user presses becomes the result. The
 * chosen save-as option is kept in application settings from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using iManage.Work.Tools;
using iManage.Work.Tools.Host;
using DmsNetCommon;
using iManage10.Properties;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using iManage.Work.SessionLib;
using iManage.Work.Tools.WPickerData;

namespace iManage10
{
    //this is for implementing user interface callbacks defined in interface IiManage_UI
    public class UI_Impl : IiManage_UI
    {
        protected server_handler sh_;
        protected TraceSource_decorated log_;
        /// <summary>
        /// When true, PickFiles asks the server collection to leave servers that are not connected
        /// out of the picker.
        /// </summary>
        protected bool filter_out_notconnected_servers_;

        public UI_Impl(server_handler sh, TraceSource_decorated log, bool filter_out_notconnected_servers)
        {
            sh_ = sh;
            log_ = log;
            filter_out_notconnected_servers_ = filter_out_notconnected_servers;
            // Logs the filter setting once per instance.
            log_.TraceEvent(System.Diagnostics.TraceEventType.Information, 1, "UI_Impl ctor(): filter_out_notconnected_servers = " + filter_out_notconnected_servers_.ToString());
        }

        /// <summary>
        /// Always asks for OAuth2. With no server the URL is empty and the cache flag is true. The
        /// session is then null, so try_connect's catch shows an error box and null is returned.
        /// </summary>
        public IWHostSession2 CreateSession(CServer server)
        {
            string _url = (null == server) ? String.Empty : server.Url;
            bool _use_credscache = (null == server) || server.Use_CredCache;
            // The third argument is the cache flag, which is always true when there is no server.
            IWHostSession2 _session = session_factory.session_creator(_url, true, _use_credscache);
            // The dialog result is dropped and the session is returned whether or not it
            // connected, so callers must check Connected themselves.
            try_connect(_session);
            if (null != _session && _session.Connected && null != log_)
            {
                log_.TraceData(System.Diagnostics.TraceEventType.Verbose, 1, "Server connected: \"" + _url + "\"");
            }
            return _session;
        }

        /// <summary>
        /// Returns an empty list when the default server cannot be connected or the dialog is
        /// cancelled. is_readonly is set to true only when the user ends the dialog with the
        /// read-only action.
        /// </summary>
        public List<PickedProfile> PickFiles(server_collection servers, bool bMultiSelect, bool bUsePDFFilter, bool bForNewVersion, out bool is_readonly)
        {
			List<PickedProfile> pickedProfiles = new List<PickedProfile>();
            is_readonly = false;
            // The default CServer is used through its IWServer interface so that it can be
            // connected and its session handed to the picker.
            IWServer def_cserver = (IWServer)servers.get_default_server();
            if (!def_cserver.Connected){
                // Only one connect attempt is made, and the state is tested again below instead of
                // assuming it worked.
                def_cserver.connect();
            }
            if (def_cserver.Connected)
            {
                // These sessions are borrowed for the picker and go back through get_back_sessions
                // once it closes.
                IWHostSession2[] sessions =
                    servers.get_servers_def_first(def_cserver, filter_out_notconnected_servers_);
                using (WFilePicker2 picker = new WFilePicker2(sessions))
                {
                    picker.SelectedSession = def_cserver.Session;
                    picker.SetStartingLocation(WPicker2Base.StartingLocationNode.Favorites);
                    picker.PickerObject.Caption = (bForNewVersion) ? string.Format(Properties.Resources.TitleSelectForNewVersion, def_cserver.Host) : string.Format(Properties.Resources.TitleOpen, def_cserver.Host);

                    // The ini value is read as alternating names and type lists separated by ';'.
                    // For example, "PDF;ACROBAT,PDF;Word;DOC" gives two filters: PDF with id 0 and
                    // Word with id 1. An odd last element has no partner and is dropped by the
                    // integer division.
                    string pdf_filter = imanage_inifile.PDFOpenFilter();
                    // A filter list is installed when the caller asks for PDF filtering or the ini
                    // supplies one. The ini list wins when both apply.
                    if (bUsePDFFilter || pdf_filter != "")
                    {
                        WOpenTypeFilters filters = new WOpenTypeFilters();
                        if (pdf_filter != "")
                        {
                            string[] filter_vals = pdf_filter.Split(new char[] { ';' });
                            for (uint i = 0; i < filter_vals.Length / 2; ++i)
                            {
                                filters.Add(new WOpenTypeFilter(filter_vals[i * 2], i, filter_vals[i * 2 + 1]));
                            }
                            picker.PickerObject.TypeFilters = filters;
                            // With the ini list, the first pair is preselected.
                            picker.PickerObject.SelectedTypeFilterIndex = 0;
                        }
                        else
                        {
                            // Without an ini list, two fixed filters are used, with ids 1 and 2.
                            filters.Add(new WOpenTypeFilter("PDF Files", 1, "ACROBAT,PDF"));
                            filters.Add(new WOpenTypeFilter("All Files", 2, "*"));
                            picker.PickerObject.TypeFilters = filters;
                            picker.PickerObject.SelectedTypeFilterIndex = 1; // use Application is configured to use PDF... the 2nd filter by default
                        }
                    }

                    // Choosing a document for a new version allows only one document and one
                    // version, and offers a single Select action.
                    if (bForNewVersion)
                    {
                        picker.PickerObject.MultipleSelection = false;           // no multiple selection for new version
                        picker.PickerObject.MultipleVersionSelection = false;    // no multiple version selection for new version

                        WActions acts = new WActions();
                        acts.Add(new WAction(Properties.Resources.button_Select, 1));
                        picker.PickerObject.SetActions(acts, true);
                    }
                    else
                    {
                        // Normal opening offers Open as action 1 and Open read-only as action 2.
                        // Id 2 is what sets is_readonly after the dialog.
                        picker.PickerObject.MultipleSelection = bMultiSelect; 
                        WActions actions = new WActions();
                        actions.Add(new WAction(Properties.Resources.button_Open, 1));
                        actions.Add(new WAction(Properties.Resources.button_OpenReadOnly, 2));
                        picker.PickerObject.SetActions(actions, true);
                    }

                    if (DialogResult.OK == picker.ShowModal())
                    {
                        // Every picked profile is tagged with the server whose domain matches the
                        // session that was selected when the dialog closed.
                        CServer selected_cserver = servers.get_server(picker.SelectedSession.Domain);// picker.SelectedSession.Domain select server by name in picker.SelectedSession
                        foreach (IWDocumentProfile profile in picker.SelectedDocuments)
                        {
                            pickedProfiles.Add(new PickedProfile(selected_cserver, profile));
                        }
                        // With no selected action, is_readonly stays false.
                        if (null != picker.PickerObject.SelectedAction)
                        {
                            is_readonly = (2 == picker.PickerObject.SelectedAction.ID);
                        }
                    }
                    // Hands the sessions back to the collection after use, also when the dialog
                    // is cancelled.
                    servers.get_back_sessions(sessions, picker.SelectedSession.Domain);
                }
            }
            else
            {
                // Nothing is shown to the user here, so the empty list is the caller's only sign
                // of the failure.
                log_.TraceEvent(System.Diagnostics.TraceEventType.Error, 1, "UI_Impl.PickFile() -> can't connect to the default server: " + def_cserver.Host);
            }
            return pickedProfiles;
        }

        /// <summary>
        /// Returns a tuple of the new profile and the ID of the chosen save location. Both are null
        /// when the dialog is cancelled.
        /// </summary>
        public Tuple<PickedProfile, string> PickNewProfile(server_collection servers, string name, string filter)
        {
            PickedProfile result = null;
            string save_location = null;

            // The picker server list holds sessions from the collection and is handed back at the
            // end, whatever the outcome.
            IWPickerServerList server_list = servers.GeneratePickerServerList();

            IWNewProfilePicker saveAsOperation = WPickerFactory.CreateNewProfilePicker(server_list);
            // The title names the domain of the list's current session.
            saveAsOperation.Caption = string.Format(Properties.Resources.TitleSave, server_list.CurrentSession.Domain);
            saveAsOperation.FileNameWithoutExtension = name;
            // Only the text before the first '|' is used, so "PDF files|*.pdf" gives the single
            // filter "PDF files". With no '|', the whole string is taken, and an empty result adds
            // no filter.
            int index = filter.IndexOf('|');
            string name_filter = ((-1) != index) ? filter.Substring(0, index) : filter;
            if (string.Empty != name_filter)
            {
                System.Collections.ArrayList typefilter = new System.Collections.ArrayList();
                typefilter.Add(new WSaveTypeFilter(name_filter, 0));
                saveAsOperation.TypeFilters = new WSaveTypeFilters(typefilter);
                saveAsOperation.SelectedTypeFilterIndex = 0; // Use Application is configured to use PDF... the 1st filter by default
            }
            WActions actions = new WActions();
            actions.Add(new WAction(Properties.Resources.button_Save, 1));
            // The save picker offers a single Save action, with id 1.
            saveAsOperation.SetActions(actions, true);

            if (DialogResult.OK == saveAsOperation.ShowModal(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet)))
            {
                // The trustee strings stay empty when the picker returns no permissions or leaves
                // either list empty.
                string sec_users = string.Empty;
                string sec_groups = string.Empty;
                if (null != saveAsOperation.NewDocumentPermissions)
                {
                    if (!string.IsNullOrEmpty(saveAsOperation.NewDocumentPermissions.UserTrustees ))
                    {
                        sec_users = saveAsOperation.NewDocumentPermissions.UserTrustees;
                    }
                    if (!string.IsNullOrEmpty(saveAsOperation.NewDocumentPermissions.GroupTrustees))
                    {
                        sec_groups = saveAsOperation.NewDocumentPermissions.GroupTrustees;
                    }
                }
                // The profile is built from the new document's JSON together with the chosen user
                // and group trustees.
                result = new PickedProfile(saveAsOperation.NewDocument.ProfileAsJson, sec_users, sec_groups);
                save_location = saveAsOperation.SaveLocation.ID;
            }

            servers.get_back_sessions(server_list);
            return new Tuple<PickedProfile, string>(result, save_location);
        }

        /// <summary>
        /// Finds the server by host, lets the user pick a new version of docid, and returns its
        /// profile. Returns null if any dialog along the way is cancelled.
        /// </summary>
        public PickedProfile PickNewVersion(server_collection servers, string host, string docid, string filter)
        {
            PickedProfile result = null;

            IWServer server = (IWServer)servers.get_server(host);

            IWNewVersionPicker op = WPickerFactory.CreateNewVersionPicker(server.Session);
            op.OriginalDocumentID = docid;

            // Uses the same '|' split as PickNewProfile.
            int index = filter.IndexOf('|');
            string name_filter = ((-1) != index) ? filter.Substring(0, index) : filter;
            if (string.Empty != name_filter)
            {
                System.Collections.ArrayList typefilter = new System.Collections.ArrayList();
                typefilter.Add(new WSaveTypeFilter(name_filter, 0));
                op.TypeFilters = new WSaveTypeFilters(typefilter);
                op.SelectedTypeFilterIndex = 0; // Use Application is configured to use PDF... the 1st filter by default
            }

            if (DialogResult.OK == op.ShowModal(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet)))
            {
                // The returned profile JSON may carry an action member. The value
                // "new_version_select_document" means the user chose to take an existing document,
                // so a file picker on the same session is opened instead.
                JToken jt = JToken.Parse(op.NewVersionDocument.ProfileAsJson);
                if (null != jt["action"] &&
                    "new_version_select_document" == jt["action"].ToString())
                {
                    IWFilePicker picker = WPickerFactory.CreateFilePicker(server.Session);
                    op.OriginalDocumentID = docid;
                    if (string.Empty != name_filter)
                    {
                        System.Collections.ArrayList typefilter = new System.Collections.ArrayList();
                        typefilter.Add(new WSaveTypeFilter(name_filter, 0));
                        op.TypeFilters = new WSaveTypeFilters(typefilter);
                        picker.SelectedTypeFilterIndex = 0; // Use Application is configured to use PDF... the 1st filter by default
                    }
                    if (DialogResult.OK == picker.ShowModal(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet)))
                    {
                        // Only the first selected document is used.
                        result = new PickedProfile(picker.SelectedDocuments[0].ProfileAsJson, null, null);
                    }
                }
                else
                {
                    // Otherwise the new version's own profile is returned, without trustees.
                    result = new PickedProfile(op.NewVersionDocument.ProfileAsJson, null, null);
                }
            }

            return result;
        }
        public DialogResult ShowSaveAsOptions(string docInfo, bool bCanReplaceOriginal, bool bCanCreateNewVersion, out SAVEASOPTION sao)
        {
            // The last option is stored in settings as a decimal and cast back to the enum here.
            sao = (SAVEASOPTION)Properties.Settings.Default.last_used;
            // When the ini forces new documents, the preselection becomes new document, whatever
            // was used last.
            if (imanage_inifile.GetForceNewDocument())
                sao = SAVEASOPTION.SA_NEWDOCUMENT;
            SaveAsOptionsDlg dlg = new SaveAsOptionsDlg(docInfo, bCanReplaceOriginal, bCanCreateNewVersion, sao);
            DialogResult result = dlg.ShowDialog(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet));

            // The dialog's option is read and stored even when the dialog was cancelled, so the
            // next call preselects it.
            sao = dlg.SaveAsOption;
            Properties.Settings.Default.last_used = (decimal)sao;

            return result;
        }
        public DialogResult AskCheckOut()
        {
            AskCheckout_dlg dlg = new AskCheckout_dlg();
            return dlg.ShowDialog(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet));
        }

        /// <summary>
        /// The caller's reason is the message text, and the title joins the dialog title and the
        /// document title. The answer is Yes or No.
        /// </summary>
        public DialogResult AskOpenReadOnly(string doctitle, string reason)
        {
            return MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet), reason, Properties.Resources.DialogTitle + " - " + doctitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }
        public DialogResult AskCheckIn()
        {
            return DialogResult.Yes;   //issue STS bug #2054049: PDF-Converter must always check in the document if it has been checked out
        }

        public void ShowDocProperties(string server_url, string docid, string token)
        {
            // Opens the server's document properties page, with the document id as the id query
            // parameter. The token is handed to the dialog along with the server URL.
            string url = string.Format("{0}/dialogs/document-properties/?protocol=postmessage&id={1}", server_url, docid);
            DocPropertiesDlg dlg = new DocPropertiesDlg(Properties.Resources.ResourceManager.GetString("MenuDocProps"), server_url, url, token);
            dlg.ShowDialog(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet));
        }

        /// <summary>
        /// Shows the connect dialog topmost and without an owner window. Returns the dialog's tuple
        /// on OK and null on any other result. The support_oauth callback is passed through to the
        /// dialog.
        /// </summary>
        public Tuple<string, bool, bool> get_new_connection(string defurl, bool oauth2_default_value, bool use_cache_default_value, 
            Func<string, bool> support_oauth)
        {
            connect_server_dlg dlg = new connect_server_dlg(defurl, oauth2_default_value, use_cache_default_value, 
                support_oauth);
            dlg.TopMost = true;
            if (DialogResult.OK == dlg.ShowDialog())
            {
                return dlg.get_result();
            }
            return null;
        }

        public DialogResult AskOpenFromServer(string serverName, string docName, string docVersion, string docLatestVersion)
        {
            OpenFromServerDlg dlg = new OpenFromServerDlg(serverName, docName, docVersion, docLatestVersion);
            return dlg.ShowDialog(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet));
        }
        /// <summary>
        /// Asks a Yes/No question whose text comes from the MsgImportOfficeServers resource.
        /// </summary>
        public DialogResult AskImportOfficeServers()
        {
            return MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet), Resources.ResourceManager.GetString("MsgImportOfficeServers"), Resources.DialogTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// The message text is looked up by resID. The caller chooses the buttons and icon, and the
        /// pressed button is returned.
        /// </summary>
        public DialogResult AskMessage(string resID, System.Windows.Forms.MessageBoxIcon icon, System.Windows.Forms.MessageBoxButtons buttons)
        {
            return MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet),
                iManage10.Properties.Resources.ResourceManager.GetString(resID), Resources.DialogTitle, buttons, icon);
        }

        public void ShowLocalizedMessage(string resID, System.Windows.Forms.MessageBoxIcon icon)
        {
            MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet),
                iManage10.Properties.Resources.ResourceManager.GetString(resID), Resources.DialogTitle, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// The resource string must hold a {0} placeholder for param.
        /// </summary>
        public void ShowLocalizedMessage(string resID, string param, System.Windows.Forms.MessageBoxIcon icon)
        {
            string msg = string.Format(iManage10.Properties.Resources.ResourceManager.GetString(resID), param);
            MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet),
                msg, Resources.DialogTitle, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// The resource string is formatted with param1 and param2 as {0} and {1}.
        /// </summary>
        public void ShowLocalizedMessage(string resID, string param1, string param2, System.Windows.Forms.MessageBoxIcon icon)
        {
            string msg = string.Format(iManage10.Properties.Resources.ResourceManager.GetString(resID), param1, param2);
            MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet),
                msg, Resources.DialogTitle, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Connects the session and maps the outcome to a DialogResult. Success gives OK. A session
        /// that reports neither error text nor code gives Cancel with no message. Any other failure
        /// gives the button pressed in a Retry/Cancel error box.
        /// </summary>
        public DialogResult try_connect(IWHostSession2 session)
        {
            DialogResult res;
            try
            {
                if (session.Connect())
                {
                    res = DialogResult.OK;
                }
                else
                {
                    // A null error together with a zero code means no failure was reported, so
                    // nothing is shown. An error code with no text falls through to the generic
                    // message below.
                    if (null == session.LastError && 0 == session.LastErrorCode)
                    {
                        res = DialogResult.Cancel;
                    }
                    else
                    {
                        // Empty error text gives the generic failed-connect message with the
                        // session URL.
                        if (string.IsNullOrEmpty(session.LastError))
                        {
                            string errMsg = string.Format(Properties.Resources.MsgFailedConnect, session.Url);
                            res = MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet), errMsg, Resources.DialogTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        }
                        else if (session.LastError.StartsWith("{") && session.LastError.EndsWith("}"))
                        {
                            try
                            {
                                // Error text that looks like a JSON object is parsed. When it has
                                // both error.code and error.message, the two are shown on separate
                                // lines.
                                JObject jso = JObject.Parse(session.LastError);
                                if (null != jso && null != jso["error"] && null != jso["error"]["code"] && null != jso["error"]["message"])
                                {
                                    res = MessageBox.Show(jso["error"]["message"] + "\n" + jso["error"]["code"], Resources.DialogTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                                }
                                else
                                {
                                    // Otherwise the raw text is shown, cut to 1024 characters, so
                                    // a 1500-character error shows only its first 1024.
                                    res = MessageBox.Show(session.LastError.Substring(0, Math.Min(session.LastError.Length, 1024)), Resources.DialogTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                                }
                            }
                            catch
                            {
                                // Text that starts and ends with braces but does not parse falls
                                // back to the generic message.
                                string errMsg = string.Format(Properties.Resources.MsgFailedConnect, session.Url);
                                res = MessageBox.Show(new WindowWrapper(iManage10.Connector.theConnector.ParentWindowToGet), errMsg, Resources.DialogTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            string msg = session.LastError;
                            // If the raw error mentions either of these names, a friendly bad-URL
                            // message replaces it.
                            string[] urls = { "uriString", "HostUri" };
                            foreach (string s in urls)
                            {
                                if (0 <= session.LastError.IndexOf(s))
                                {
                                    msg = Properties.Resources.userfriendly_badurl;
                                }
                            }
                            res = MessageBox.Show(msg.Substring(0, Math.Min(msg.Length, 1024)), Resources.DialogTitle, MessageBoxButtons.RetryCancel, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception shows its message and source with only an OK button, so in this
                // case the method returns OK.
                res = MessageBox.Show(e.Message, e.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return res;
        }

        public void show_preperty_dialog(
              Connector con
            , server_collection st
            , server_handler sh
            , bool standalone
            )
        {
            // Opens the property sheet modally, passing the connector, the server collection, the
            // handler and this UI object.
            PropertySheet propDialog = new PropertySheet(con, st, sh, this, true);
            propDialog.ShowDialog();
        }
    }
}
