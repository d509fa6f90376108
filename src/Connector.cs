using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DmsNetCommon;
using iManage10.Properties;
using DMSConnector;

namespace iManage10
{
    /// <summary>
    /// The class that the host application loads: it creates the connector's parts, joins them and hands the host
    /// its menu. The host calls one method per CallbackType of a menu item and Close when it closes a document.
    /// </summary>
    public class Connector : IDisposable
    {
        public static Connector theConnector;
        private const int LogID = 1;
        private const string filter_ = "PDF Files|*.pdf";

        private readonly TraceSource_decorated log_ = new TraceSource_decorated("iManage10");
        private readonly server_handler sh_;
        private readonly UI_Impl ui_;
        private readonly server_collection servers_;
        private readonly IMResourceLoader resources_ = new IMResourceLoader();
        // Documents that the connector opened, by their local file name.
        private readonly Dictionary<string, Document> documents_ = new Dictionary<string, Document>();

        public Connector()
        {
            theConnector = this;
            sh_ = new server_handler(log_);
            ui_ = new UI_Impl(sh_, log_, false);
            servers_ = new server_collection(log_, ui_, sh_);
            sh_.set_servers(servers_);
        }

        /// <summary>
        /// The host window's handle, set by the host; it owns every dialog.
        /// </summary>
        public IntPtr ParentWindowToGet { get; set; }
        public MenuItemDefinition[] Menu { get { return IMResourceLoader.menuDefinitions; } }
        public IResourceLoader ResourceLoader { get { return resources_; } }

        /// <summary>
        /// CALLBACK_OPEN: picks documents on the servers and downloads them; the host opens each LocalFileName.
        /// </summary>
        public List<Document> OnOpen(ItemId id)
        {
            return run(() =>
            {
                var opened = new List<Document>();
                servers_.ensure_having_server(sh_);
                if (servers_.count() == 0)
                    return opened;
                bool read_only;
                foreach (PickedProfile pf in ui_.PickFiles(servers_, true, true, false, out read_only))
                {
                    var doc = new Document(log_, pf.Server, pf, Settings.Default.DocIdInTitle,
                        read_only ? OpenMode.OPEN_READONLY : OpenMode.OPEN_READWRITE);
                    if (open(doc))
                    {
                        documents_[doc.LocalFileName] = doc;
                        opened.Add(doc);
                    }
                }
                return opened;
            });
        }

        private bool open(Document doc)
        {
            OpenMode mode = doc.RequestedOpenMode;
            if (mode == OpenMode.OPEN_READWRITE)
            {
                string reason = null;
                if (!string.IsNullOrEmpty(sh_.WhoCheckOuted(doc)) && !sh_.is_it_mine(doc))
                    reason = Resources.MsgAlreadyCheckedOut;
                else if (!sh_.CanLock(doc))
                    reason = Resources.MsgNoRightToCheckOut;
                if (reason != null)
                {
                    if (DialogResult.Yes != ui_.AskOpenReadOnly(doc.Title, reason))
                        return false;
                    mode = OpenMode.OPEN_READONLY;
                }
            }
            doc.Open(log_, mode, null);
            if (mode == OpenMode.OPEN_READWRITE && !checkout(doc))
            {
                if (DialogResult.Yes != ui_.AskOpenReadOnly(doc.Title, Resources.MsgFailedCheckout))
                    return false;
                mode = doc.OpenMode = OpenMode.OPEN_READONLY;
            }
            if (mode == OpenMode.OPEN_READONLY)
            {
                sh_.DownloadFile(doc);
                new FileInfo(doc.LocalFileName).IsReadOnly = true;
            }
            return true;
        }

        // The handler has shown why a checkout failed; the user is then asked to open the document read-only.
        private bool checkout(Document doc)
        {
            try
            {
                return sh_.DownloadAndCheckout(doc);
            }
            catch (COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// CALLBACK_SAVE: saves the host's current file as a new document, a new version of the document it was
        /// opened from, or over that original. Returns the document the file now stands for, null when nothing was saved.
        /// </summary>
        public Document OnSave(ItemId id, string file)
        {
            return run(() =>
            {
                Document original;
                documents_.TryGetValue(file, out original);
                SAVEASOPTION sao = SAVEASOPTION.SA_NEWDOCUMENT;
                CServer server = null;
                if (original != null)
                {
                    server = sh_.make_connection(servers_, original.Server);
                    if (DialogResult.OK != ui_.ShowSaveAsOptions(original.Title, sh_.CanReplaceOriginal(original), sh_.CanCreateNewVersion(original), out sao))
                        return null;
                }
                PickedProfile saved;
                if (sao == SAVEASOPTION.SA_REPLACEORIGINAL)
                {
                    saved = sh_.UploadFile(file, server, original.Profile, original.DocID, sao);
                    if (saved == null || saved.DocProfile == null)
                        return null;
                    original.UpdateProfile(saved);
                    return original;
                }
                if (sao == SAVEASOPTION.SA_NEWVERSION)
                {
                    PickedProfile pf = ui_.PickNewVersion(servers_, original.Host, original.DocID, filter_);
                    if (pf == null)
                        return null;
                    saved = sh_.UploadFile(file, server, pf, pf.ID, sao);
                }
                else
                {
                    servers_.ensure_having_server(sh_);
                    if (servers_.count() == 0)
                        return null;
                    Tuple<PickedProfile, string> picked = ui_.PickNewProfile(servers_, Path.GetFileNameWithoutExtension(file), filter_);
                    if (picked.Item1 == null)
                        return null;
                    server = servers_.get_default_server();
                    saved = sh_.UploadFile(file, server, picked.Item1, picked.Item2, sao);
                }
                if (saved == null || saved.DocProfile == null)
                    return null;
                if (original != null && original.OpenMode == OpenMode.OPEN_READWRITE &&
                    DialogResult.Yes == ui_.AskCheckIn() && !sh_.UndoCheckout(original))
                {
                    ui_.ShowLocalizedMessage("MsgCheckinFailed", MessageBoxIcon.Error);
                }
                var doc = new Document(log_, server, DOCSTATE.OPENED, saved, Settings.Default.DocIdInTitle, OpenMode.OPEN_NONE, file);
                doc.Managed = original != null && original.Managed;
                documents_[file] = doc;
                return doc;
            });
        }

        /// <summary>
        /// CALLBACK_MENUITEM: the server list (ID_IMCONNECT) or the properties page of the current document (ID_IMPROPS).
        /// </summary>
        public void OnMenuItem(ItemId id, string file)
        {
            run(() =>
            {
                Document doc;
                if (id == ItemId.ID_IMCONNECT)
                {
                    ui_.show_preperty_dialog(this, servers_, sh_, true);
                }
                else if (id == ItemId.ID_IMPROPS && file != null && documents_.TryGetValue(file, out doc))
                {
                    CServer server = sh_.make_connection(servers_, doc.Server);
                    ui_.ShowDocProperties(server.Url, doc.DocID, server.Authtoken);
                }
                return true;
            });
        }

        /// <summary>
        /// The host closed a document: one that was checked out is checked in, then the local copy is closed.
        /// </summary>
        public void Close(string file, DMSConnector.CloseReason reason)
        {
            Document doc;
            if (file == null || !documents_.TryGetValue(file, out doc))
                return;
            run(() =>
            {
                if (doc.OpenMode == OpenMode.OPEN_READWRITE)
                {
                    if (!doc.Server.Connected)
                        doc.LocalSaveNoConn = true;
                    else if ((reason == DMSConnector.CloseReason.CLOSE_CANNOTOPEN || DialogResult.Yes == ui_.AskCheckIn()) && !sh_.UndoCheckout(doc))
                        ui_.ShowLocalizedMessage("MsgCheckinFailed", MessageBoxIcon.Error);
                }
                return true;
            });
            doc.Close();
            documents_.Remove(file);
        }

        public void Dispose()
        {
            servers_.Dispose();
        }

        // A COMException means the handler told the user already, or a sign-in was cancelled: the job ends quietly.
        // A WebException (a server that can't be reached) is shown.
        private T run<T>(Func<T> job)
        {
            try
            {
                return job();
            }
            catch (COMException e)
            {
                log_.TraceEvent(TraceEventType.Information, LogID, "Connector: job ended: " + e.Message);
            }
            catch (WebException e)
            {
                MessageBox.Show(new WindowWrapper(ParentWindowToGet), e.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return default(T);
        }
    }
}
