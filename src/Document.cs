/*
 * Tracks one document taken from the document server: its profile, the server it came from, a
 * display title, a generated file name and the local working copy. A document starts SELECTED with
 * no local path. Open assigns a path, either a working-folder name built from the profile, the
 * caller's file or a fresh temp file, and moves the document to OPENED. Close rewrites the profile
 * metadata beside the file, may delete the copy and its folder, then resets the state to DEFAULT.
 * regenerate_prf fetches that metadata from the server when connected and stores it in an
 * alternate data stream and a sidecar .prf file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using DmsNetCommon;


namespace iManage10
{
    public class Document
    {
        /// <summary>
        /// A fresh GUID per instance, so two objects for the same profile still differ;
        /// get_doc_unique_key gives the profile-based identity.
        /// </summary>
        protected string uniqueId_ = System.Guid.NewGuid().ToString();
        public CServer Server { get { return server_; } }
        public ischema Schema { get { return server_.Schema; } }
        public string UniqueId { get { return uniqueId_; } } 
        public string LocalFileName { get { return localFileName_; } }
        /// <summary>
        /// Appends the read-only postfix when a local path is set and the attribute check reports
        /// the file read-only, so the title reflects the file's current attribute.
        /// </summary>
        public string Title { get { string ReadOnlyParam = string.Empty; if ((!string.IsNullOrEmpty(localFileName_)) && DmsNetCommon.file_attributes.get_read_only(localFileName_)) ReadOnlyParam = " " + Properties.Resources.ReadOnlyPostfix; return title_ + ReadOnlyParam; } }
        public string Name { get { return name_; } }
        public DOCSTATE State { get { return state_; } }
        public DMSConnector.OpenMode OpenMode { get { return openMode_; } set { this.openMode_ = value; } }
        public DMSConnector.OpenMode RequestedOpenMode { get; set; }
        public SaveasMode SaveAsMode { get { return saveasMode_; } set { saveasMode_ = value; } }
        public string LibraryID { get { return profile_.LibraryID; } }
        public string DocID { get { return profile_.ID; } }
        public string Host { get { return server_.Host; } }
        public bool Modified { get { return modified_; }  set { modified_ = value; } }
        public PickedProfile Profile { get { return profile_; } set { profile_ = value; } }
        public bool LocalSaveNoConn { set { this.LocalSaveNoConn_ = value; } }
        protected PickedProfile profile_;
        protected string localFileName_;
        protected CServer server_;
        protected string title_;
        protected string name_;
        protected DOCSTATE state_ = DOCSTATE.SELECTED;
        protected DMSConnector.OpenMode openMode_;
        protected SaveasMode saveasMode_ = SaveasMode.NEWDOCUMENT;
        protected bool modified_;
        /// <summary>
        /// Defaults to true. Exposed as Managed, it decides whether Close deletes the local copy
        /// and whether regenerate_prf creates a sidecar .prf that does not exist yet.
        /// </summary>
        private bool we_downloaded_ = true;
        public bool Managed { get { return we_downloaded_; } set { we_downloaded_ = value; } }
        private DmsNetCommon.TraceSource_decorated log_;
        private const int LogID = 1;
        private bool LocalSaveNoConn_ = false;

        public Document(DmsNetCommon.TraceSource_decorated log, CServer server, PickedProfile pf, bool use_doc_num, DMSConnector.OpenMode reqmode)
        {
            profile_ = pf;
            server_ = server;
            RequestedOpenMode = reqmode;
            // For example, number 123, version 2, database DB and name Memo give "#123v2 <DB> -
            // Memo" with use_doc_num, and "Memo(123.2)" otherwise.
            title_ = use_doc_num ? string.Format("#{0}v{1} <{2}> - {3}", profile_.DocumentNumber, profile_.Version, profile_.Database, profile_.Name)
                : string.Format("{0}({1}.{2})", profile_.Name, profile_.DocumentNumber, profile_.Version);
            name_ = generate_file_name(profile_);
            localFileName_ = "";
            log_ = log;
        }

        /// <summary>
        /// Used for a document whose local file is already known; any state other than SELECTED
        /// makes Open keep fileName instead of assigning a new path.
        /// </summary>
        public Document(DmsNetCommon.TraceSource_decorated log, CServer server, DOCSTATE state, PickedProfile pf, bool use_doc_num, DMSConnector.OpenMode reqmode, string fileName)
            : this(log, server, pf, use_doc_num, reqmode)
        {
            localFileName_ = fileName;
            state_ = state;
        }

        public void Open(DmsNetCommon.TraceSource_decorated log, DMSConnector.OpenMode mode, string filename)
        {
            // Only an Open from SELECTED picks a local path; reopening keeps the existing one.
            if (state_ == DOCSTATE.SELECTED)
            {
                if (profile_ != null)
                    localFileName_ = string.IsNullOrEmpty(filename) ? iManage10.working_folder.get_new_localfilename(log, profile_.Database, profile_.Workspace, profile_.Name, profile_.Extension, profile_.DocumentNumber, profile_.Version)
                        : filename;
                else
                    localFileName_ = string.IsNullOrEmpty(filename) ? generate_temp_file(Name)
                        : filename;
                state_ = DOCSTATE.OPENED;
            }
            // The mode only rises: OPEN_READWRITE always wins, and other modes apply only while no
            // mode is set, so a read-only reopen after a read-write open stays read-write.
            if (mode == DMSConnector.OpenMode.OPEN_READWRITE ||
                openMode_ == DMSConnector.OpenMode.OPEN_NONE)
                openMode_ = mode;
        }

        public void Close()
        {
            if (!string.IsNullOrEmpty(localFileName_))
            {
                try
                {
                    // Always regenerate local prf file on close
                    regenerate_prf();

                    // The copy is removed when the ini setting asks for deletion on close or this
                    // object downloaded the file, unless LocalSaveNoConn was set.
                    if (imanage_inifile.DeleteOnClose() ||
                        this.Managed)
                    {
                        if (!LocalSaveNoConn_)
                        {
                            DmsNetCommon.file_attributes.read_write = localFileName_;
                            System.IO.File.Delete(localFileName_);
                            System.IO.File.Delete(System.IO.Path.ChangeExtension(localFileName_, ".prf"));
                            // Directory.Delete without recursion fails if the folder still holds
                            // other files. That exception, like any other here, is swallowed, and
                            // finally still clears the path and resets the state and mode.
                            System.IO.Directory.Delete(System.IO.Path.GetDirectoryName(localFileName_));
                        }
                    }
                }
                catch
                {
                }
                finally
                {
                    localFileName_ = null;
                    state_ = DOCSTATE.DEFAULT;
                    openMode_ = DMSConnector.OpenMode.OPEN_NONE;
                }
            }
        }

        public string get_doc_unique_key()
        {
            // For example, ID 42 on host dms gives "42@dms", which identifies the document across
            // Document instances, unlike UniqueId.
            return profile_.ID + "@" + Host;
        }

        public void UpdateProfile(PickedProfile pf)
        {
            // Ignores a profile whose ID differs, so a refresh meant for another document cannot
            // replace this one's profile.
            if (pf.ID == profile_.ID)
                profile_ = pf;
        }

        public void regenerate_prf()
        {
            log_.TraceEvent(TraceEventType.Warning, LogID, String.Format("PRF re-written: begin()"));
            // Any failure in fetching or writing is swallowed so that Close can continue; only the
            // begin and end trace lines always appear.
            try
            {
                if (!String.IsNullOrEmpty(localFileName_))
                {
                    CServer server = this.Server;
                    string strMetadata = String.Empty;
                    // When the server is offline the metadata stays empty and nothing is written,
                    // leaving any existing .prf files as they were.
                    if (server.Connected)
                    {
                        strMetadata = server.Handler.get_docproperties(server, server.CustomerID, this.LibraryID, this.DocID);
                    }
                    if (!String.IsNullOrEmpty(strMetadata))
                    {
                        // The metadata goes to the iManage.prf stream of the local file first; the
                        // sidecar .prf is written only under the condition below.
                        AlternateStreamHandler.PInvokeWin32Api.WriteAlternateStream(localFileName_, "iManage.prf", strMetadata);
                        log_.TraceEvent(TraceEventType.Warning, LogID, String.Format("PRF-ADS format re-written:  {0}:iManage.prf:$DATA", localFileName_));

                        // Also write normal .prf
                        String strPrfFileFullPathName = System.IO.Path.ChangeExtension(localFileName_, ".prf");

                        // Write it for downloaded files (we_downloaded==true),
                        // otherwise only if it already exists.
                        if (this.Managed || System.IO.File.Exists(strPrfFileFullPathName))
                        {
                            System.IO.File.WriteAllText(strPrfFileFullPathName, strMetadata);
                            log_.TraceEvent(TraceEventType.Warning, LogID, String.Format("PRF-NOMRAL also re-written: {0}", strPrfFileFullPathName));
                        }
                    }
                }
            }
            catch
            {
            }
            log_.TraceEvent(TraceEventType.Warning, LogID, String.Format("PRF re-written: end()"));
        }

        public static string generate_file_name(string name, string number, string version, string ext)
        {
            // For example, Memo, 123, 2 and docx give "Memo(123.2).docx".
            return string.Format("{0}({1}.{2}).{3}", name, number, version, ext);
        }

        public static string generate_file_name(PickedProfile pf)
        {
            return generate_file_name(pf.Name, pf.DocumentNumber, pf.Version, pf.Extension);
        }

        public static string generate_temp_file(string name)
        {
            string uniq_file_user = string.Empty;
            // Characters that are invalid in file names become underscores, so "a/b" becomes
            // "a_b".
            foreach (char invalid_char in Path.GetInvalidFileNameChars())
                name = name.Replace(invalid_char, '_');
            string buffer;
            // Each attempt creates a new GUID subfolder under the recent-docs folder of the temp
            // path and accepts the first candidate with no existing file. A failure to create the
            // folder ends the loop with ArgumentException.
            do
            {
                string folder = Path.Combine(imanage_globals.get_recent_docs_folder(imanage_inifile.TempFolderPath()),
                                             Guid.NewGuid().ToString());
                buffer = Path.Combine(folder, name);
                try
                {
                    Directory.CreateDirectory(folder);
                    if (!File.Exists(buffer))
                        uniq_file_user = buffer;
                }
                catch
                {
                    throw new ArgumentException("Cannot generate unique local filepath!");
                }
            } while (string.IsNullOrEmpty(uniq_file_user));
            return uniq_file_user;
        }
    }
}
