/*
 * Talks to a document management server's REST API over HTTP on behalf of a desktop connector. It
 * opens sessions and logs in with user credentials, reads user, type, version and document
 * metadata, checks permissions, locks and unlocks documents, downloads, uploads, relates and
 * deletes them. Most calls build their URL by formatting a template from server.Schema with the
 * server's Url and CustomerID plus library, document or folder ids, and send the session token in
 * an X-Auth-Token header. get_info is the shared GET helper behind most readers: it returns null
 * when the server is not connected and turns network failures into a message box plus a
 * COMException. connect_with_usercred sets Schema and CustomerID and passes the token to
 * server.connect, which the document operations rely on.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DmsNetCommon;
using System.Diagnostics;
using iManage.Work.Tools.Host;
using iManage10.Properties;
using Newtonsoft.Json.Bson;

namespace iManage10
{
    using Galtarix.PowerPDF.globals;

    /// <summary>
    /// Apart from the trace source and a server collection reference it keeps no state, and each
    /// method is given the CServer or Document it works on, so one instance can serve several
    /// servers.
    /// </summary>
    public class server_handler
    {
        /// <summary>
        /// LogID is passed as the event id with each trace this class writes.
        /// </summary>
        private TraceSource_decorated log_; private const int LogID = 1;
        /// <summary>
        /// Assigned only through set_servers; make_connection works on the collection passed to it
        /// instead.
        /// </summary>
        private server_collection st_;
        public server_handler(TraceSource_decorated log) { log_= log; }
        ~server_handler() {}
        /// <summary>
        /// Makes sure the server has a connected session and then returns that host's entry from
        /// the collection, prompting through the server's UI as often as needed.
        /// </summary>
        public CServer make_connection(server_collection st, CServer server)
        {
            // A null server comes back as null, and without a UI there is no way to show a login
            // dialog, so the server is returned as it is.
            if (server == null || server.UI == null) return server;
            // even UI not available, the server connected already, no need to do anything.
            if (server != null && !server.Connected)
            {
                // The session is built from the server's own URL and its OAuth2 and credential
                // cache flags, so a reconnect uses the same options as the stored server.
                IWHostSession2 session = session_factory.session_creator(server.Url, server.Use_Oauth2, server.Use_CredCache, null);
                DialogResult dres = DialogResult.None;
                // The login dialog is shown again until the session reports Connected; Cancel
                // leaves through the exception below rather than through the loop condition.
                do
                {
                    dres = server.UI.try_connect(session);
                    if (DialogResult.Cancel == dres)
                    {
                        String s = new StackTrace().GetFrame(0).GetMethod().ToString();
                        log_.TraceEvent(TraceEventType.Information, LogID, s + " user cancelled.");
                        // Cancel reaches COM callers as a COMException with a fixed error code, so
                        // the caller's connect is aborted instead of receiving a server that isn't
                        // connected.
                        throw new System.Runtime.InteropServices.COMException("server_handler.connect()", -2147221492);
                    }
                } while (session == null || (!session.Connected|| DialogResult.Cancel == dres));
                // The session is registered with the same OAuth2 and credential cache flags it was
                // opened with.
                st.add_session(server.UI, this, session, server.Use_Oauth2, server.Use_CredCache, false);
            }
            // The server is looked up again by Host, so the caller gets the collection's entry for
            // that host, which need not be the object passed in.
            return st.get_server(server.Host);
        }
        /// <summary>
        /// The order matters: login first to get the token JSON, then the schema so the URL
        /// templates used later exist, then the ids copied from the token, and only last
        /// server.connect with the session token.
        /// </summary>
        public void connect_with_usercred(CServer server, string username, string password)
        {
            // get token (authentication)
            JObject token = session_login(server.Url, username, password);
            server.Schema = server_identifier.get_schema(server.Url, log_);	// get schema
            server_identifier.get_versions(server.Url, log_);
            // customer_id from the login response becomes the CustomerID placed into the URL
            // templates of the other methods.
            server.CustomerID = (string)token["customer_id"];
            // The user object is optional; when it is absent Preferred_library keeps its previous
            // value, which get_types_info uses as the library for the types query.
            if (token["user"] != null)
            {
                server.Preferred_library = (string)token["user"]["preferred_library"];
            }
            // The session token arrives as a field of the response body named like the header it
            // will be sent in.
            String session_token = (string)token["X-Auth-Token"];
            server.connect(session_token);
        }
        /// <summary>
        /// Sends the credentials as JSON with PUT to /api/v1/session/login and returns the parsed
        /// response body on 200; every other outcome ends in a WebException.
        /// </summary>
        public JObject session_login(String server_url, string username, string password)
        {
			// TLS 1.2 is set process-wide on ServicePointManager before the request is created,
			// and each request method in this class repeats this.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        	HttpWebRequest r;
        	try{
			  // A malformed server URL raises UriFormatException here; it is logged and rethrown
			  // as WebException so callers deal with a single exception type.
			  r = (HttpWebRequest)WebRequest.Create(server_url + "/api/v1/session/login"); // exception may be thrown here
        	}catch(UriFormatException e) {
			 	String s = new StackTrace().GetFrame(0).GetMethod().ToString();
			 	log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + e.Message);
			 	throw new WebException("Can't connect to: " + server_url);
        	}
            r.Method = "PUT";
            r.ContentType = "application/json";
            r.Accept = "*/*";
            // The body looks like {"user_id": "...", "password": "...", "persona": "user"}; the
            // password is not logged anywhere in this method.
            JObject o = new JObject(
            	new JProperty("user_id", username),
            	new JProperty("password", password),
            	new JProperty("persona", "user"));
            // ContentLength comes from the UTF-8 byte count, not the string length, so non-ASCII
            // characters in the credentials are counted correctly, e.g. "é" takes 2 bytes.
            Byte[] buffer = Encoding.UTF8.GetBytes(o.ToString());
            r.ContentLength = buffer.Length;
            using (Stream requestStream = r.GetRequestStream()){
              requestStream.Write(buffer, 0, buffer.Length);
              requestStream.Close();
            }
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)r.GetResponse())
                {
                    // A successful status other than 200 falls through to the final throw just
                    // like a failure.
                    if (HttpStatusCode.OK == response.StatusCode)
                        return JObject.Parse(new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
            }
            catch (WebException ex)
            {
				String s = new StackTrace().GetFrame(0).GetMethod().ToString();
                // The error dialog is shown before logging, and control then reaches the final
                // throw, so the caller sees both a dialog and a WebException.
                MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), ex.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + ex.Message);
            }
            // Reached both on a status other than 200 and after a caught WebException.
            throw new WebException("Can't connect to: " + server_url);
        }
        
        /// <summary>
        /// Prompts for a server URL and options until a connected session exists, and returns it
        /// with the OAuth2 and credential flags actually used; returns null when the user cancels
        /// either dialog.
        /// </summary>
        public Tuple<IWHostSession2, Boolean, Boolean> create_session(IiManage_UI ui, string defurl)
		{
			IWHostSession2 session = null;
			DialogResult dres = DialogResult.None;
			bool use_oauth2 = false;
			bool use_usercred = false;
			
            do
            {
                // The dialog gets the default URL, OAuth2 preselected unless the ini file turns it
                // off, and a callback it can use to ask whether a URL offers V2; the tuple returns
                // URL, OAuth2 choice and credential flag as Item1 to Item3.
                var tp = ui.get_new_connection(defurl, !imanage_inifile.DontUseOauth2(), true, s=> { return server_identifier.get_versions(s, log_).Contains("V2"); });
                // A null tuple means the connection dialog was dismissed.
                if (tp == null) { return null; }
                
                String connect_url = tp.Item1;
                // The server's versions override the user's OAuth2 choice only when a single
                // version is offered: V1 alone forces false, V2 alone forces true. With
                // ["V1","V2"] or an empty list both checks fail and Item2 stands.
                var versions = server_identifier.get_versions(connect_url, log_);
				use_oauth2 = tp.Item2;				
                if (versions.Contains("V1") && versions.Count==1)
                {
                    use_oauth2 = false;
					log_.TraceEvent(TraceEventType.Warning, LogID, $"The {connect_url} server supports only V1, we mustn't use Oauth2.");
				}
                if (versions.Contains("V2") && versions.Count==1)
                {
                    use_oauth2 = true;
					log_.TraceEvent(TraceEventType.Warning, LogID, $"The {connect_url} server supports only V2, we must use Oauth2.");					
                }
				
                use_usercred = tp.Item3;
                
				// An empty URL skips session creation, so the loop condition shows the connection
				// dialog again.
				if (!String.IsNullOrEmpty(connect_url))
				{
					session = session_factory.session_creator(connect_url, use_oauth2, use_usercred, null);
					dres = ui.try_connect(session);
					// Unlike make_connection, Cancel in the login dialog returns null here instead
					// of throwing.
					if (DialogResult.Cancel == dres) { return null; }
				}
            } while (session == null || (!session.Connected || DialogResult.Cancel == dres));
            
			return new Tuple<IWHostSession2, Boolean, Boolean>(session, use_oauth2, use_usercred);
        }
        /// <summary>
        /// Shared GET helper. It returns the parsed body on 200, and null for a null or
        /// disconnected server or any other status that raises no exception. A WebException, which
        /// HttpWebRequest raises for error statuses such as 404 or 500, shows a dialog and becomes
        /// a COMException.
        /// </summary>
        public JObject get_info(CServer server, string uri)
        {
            if (server != null && server.Connected == true)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "GET";
                httpRequest.ContentType = "application/json";
                // The Headers.Add(string) overload splits "name: value" at the colon, giving an
                // X-Auth-Token header with the session token.
                httpRequest.Headers.Add(string.Format("X-Auth-Token: {0}", server.Authtoken));

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            return JObject.Parse(new StreamReader(response.GetResponseStream(), Encoding.UTF8).ReadToEnd());
                        }
                    }
                }
                catch (WebException wex)
                {
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + "(GET " + uri + ") -> exception: " + wex.Message);
                    MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), wex.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    throw new COMException(wex.Message, -1072889815);
                }
            }
            return null;
        }
        

        /// <summary>
        /// Returns "user_id:full_name" in lower case, e.g. user_id "UserA" and full_name "User A"
        /// give "usera:user a"; if either field is missing the result is empty.
        /// </summary>
        public string get_user(CServer server)
        {
            // The "me" template receives Url, CustomerID and Preferred_library as placeholders 0,
            // 1 and 2.
            JObject o = get_info(server, String.Format(server.Schema.me, server.Url, server.CustomerID, server.Preferred_library));
            if (o != null && o["data"] != null && o["data"]["full_name"] != null && o["data"]["user_id"] != null)
            {
                String name = ((string)o["data"]["user_id"]) + ":" + ((string)o["data"]["full_name"]);
                return name.ToLower(); // lower, so we can compare ignore case.
            }
            return string.Empty;
        }
        /// <summary>
        /// Same request as get_user, but returns only full_name with its case kept, or empty when
        /// it is missing.
        /// </summary>
        public string get_username(CServer server)
        {
            JObject o = get_info(server, String.Format(server.Schema.me, server.Url, server.CustomerID, server.Preferred_library));
            if (o != null && o["data"] != null && o["data"]["full_name"] != null)
            {
                String name = ((string)o["data"]["full_name"]);
                return name;
            }
            return string.Empty;
        }
        // Get document types
        protected JObject get_types_info(CServer server)
        {
            // Two requests: the first reads total_count, and the second repeats the query with
            // that count as its limit so a single response holds every type. For example,
            // total_count 37 gives limit "37". A zero or missing count returns null, and a
            // non-numeric one makes int.Parse throw.
            int count = 0;
            JObject o = get_info(server, String.Format(server.Schema.system_types, server.Url, server.CustomerID, server.Preferred_library));
            if (o != null && o["total_count"] != null)
            {
                count = int.Parse(((string)o["total_count"]));
                if (count > 0)
                {
                    return get_all_types(server, server.Preferred_library, count.ToString());
                }
            }
            return null;
        }
        /// <summary>
        /// Maps each lower-case extension with a leading dot to "description|id". For example,
        /// app_extension "TXT", description "Text" and id "ANSI" give ".txt" → "Text|ANSI". A later
        /// entry with the same extension overwrites an earlier one, and UploadFile splits such
        /// values at '|'.
        /// </summary>
        public Dictionary<string, string> get_types(CServer server)
        {
            Dictionary<string, string> collection = new Dictionary<string, string>();
            JObject o = get_types_info(server);

            if (o != null)
            {
                // Only the top-level "data" array is read; total_count and other keys are ignored.
                foreach (var i in o)
                {
                    if ("data" == i.Key)
                    {
                        foreach (var j in i.Value)
                        {
                            string ext = (string)j["app_extension"];
                            // "txt" and ".txt" both end up under the key ".txt".
                            if (!ext.StartsWith("."))
                                ext = "." + ext;
                            string id = (string)j["id"];
                            string desc = (string)j["description"] + "|" + id;
                            collection[ext.ToLower()] = desc;
                        }
                    }
                }
            }
            return collection;
        }
        /// <summary>
        /// The system_config template takes only Url and CustomerID; a missing data.Version gives
        /// null, because SelectToken returns null and the string cast passes it through.
        /// </summary>
        public string get_version(CServer server)
        {
            JObject o = get_info(server, String.Format(server.Schema.system_config, server.Url, server.CustomerID));
            if (o != null)
            {
                return (string)o.SelectToken("data.Version");
            }
            return string.Empty;
        }
        /// <summary>
        /// Unlike get_version this indexes "data" directly, so a response without it throws
        /// NullReferenceException instead of returning empty.
        /// </summary>
        public string get_unicode_support(CServer server)
        {
            JObject o = get_info(server, String.Format(server.Schema.system_config, server.Url, server.CustomerID));
            if (o != null)
            {
                return (string)o["data"]["Allow Unicode Data"];
            }
            return string.Empty;
        }
        // Get document properties
        private JObject get_docproperties(Document doc)
        {
            // The doc template receives Url, CustomerID, LibraryID and DocID as placeholders 0 to
            // 3.
            return get_info(doc.Server, String.Format(doc.Server.Schema.doc, doc.Server.Url, doc.Server.CustomerID, doc.LibraryID, doc.DocID));
        }
        /// <summary>
        /// Returns the document's allowed-operations object, whose boolean flags the Can* methods
        /// read; null when the document has no server or schema.
        /// </summary>
        private JObject get_doc_operations(Document doc)
        {
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return null; }
            return get_info(doc.Server, String.Format(server.Schema.doc_operations, doc.Server.Url, doc.Server.CustomerID, doc.LibraryID, doc.DocID));
        }
        private JObject get_folder_operations(CServer server, string libraryID, string folderID)
        {
            return get_info(server, String.Format(server.Schema.folder_operations, server.Url, server.CustomerID, libraryID, folderID));
        }
        /// <summary>
        /// Feeds get_trustees with the folder's security entries.
        /// </summary>
        private JObject get_folder_security(CServer server, string libraryID, string folderID)
        {
            return get_info(server, String.Format(server.Schema.folder_security, server.Url, server.CustomerID, libraryID, folderID));
        }
        

        /// <summary>
        /// Feeds get_doc_trustees with the document's security entries.
        /// </summary>
        public JObject get_doc_security(CServer server, string libraryID, string docID)
        {
            return get_info(server, String.Format(server.Schema.doc_security, server.Url, server.CustomerID, libraryID, docID));
        }
        /// <summary>
        /// The limit is inserted into the template as text, as get_types_info passes it.
        /// </summary>
        private JObject get_all_types(CServer server, string libraryID, string sLimit)
        {
            return get_info(server, String.Format(server.Schema.system_types_with_limit, server.Url, server.CustomerID, libraryID, sLimit));
        }

        /// <summary>
        /// True only when the server's checkout record names this machine and either the document
        /// has no local path or the paths are equal as plain strings. For example, server
        /// "C:\a.pdf" against local "c:\a.pdf" gives false. No server or schema, or missing fields,
        /// also give false.
        /// </summary>
        public bool is_it_mine(Document doc)
        {
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return false; }
            JObject o = get_info(doc.Server, String.Format(server.Schema.doc_checkout, doc.Server.Url, doc.Server.CustomerID, doc.LibraryID, doc.DocID));
            if (o != null && o["data"] != null && o["data"]["checkout_location"] != null && o["data"]["checkout_path"] != null)
            {
                log_.TraceEvent(TraceEventType.Information, LogID, "is_it_mine - Local  chekout_location: \"" + Environment.MachineName + "\", Local  checkout_path: \"" + doc.LocalFileName + "\"");
                log_.TraceEvent(TraceEventType.Information, LogID, "is_it_mine - Server Chekout_location: \"" + ((string)o["data"]["checkout_location"]) + "\", Server checkout_path: \"" + ((string)o["data"]["checkout_path"]) + "\"");

                if ((string)o["data"]["checkout_location"] == Environment.MachineName)
                {
                    // With an empty LocalFileName the machine name alone decides ownership.
                    if (String.IsNullOrEmpty(doc.LocalFileName) || ((string)o["data"]["checkout_path"] == doc.LocalFileName))
                    {
                        log_.TraceEvent(TraceEventType.Information, LogID, "is_it_mine -> true");
                        return true;
                    }
                }
            }
            log_.TraceEvent(TraceEventType.Information, LogID, "is_it_mine -> false");

            return false;
        }
        /// <summary>
        /// Returns the folder's security entries whose "type" equals the given value exactly, as
        /// JSON array text; "[]" when none match. Errors while walking the data, such as data not
        /// being an array, are logged at Verbose and keep what was collected, while a COMException
        /// from the request itself is raised before the try and propagates.
        /// </summary>
        public string get_trustees(CServer server, string libraryID, string sFolderID, string type)
        {
            JArray acc = new JArray();
            JObject token = get_folder_security(server, libraryID, sFolderID);
            try
            {
                if (token != null && token.SelectToken("data") != null)
                {
                    foreach (JObject jo in (JArray)(token.SelectToken("data")))
                    {
                        if ((string)jo["type"] == type)
                        {
                            acc.Add(jo);
                        }
                    }
                }
            }
            catch (Exception se)
            {
                log_.TraceData(TraceEventType.Verbose, LogID, "Error: System.Exception catched: " + se.Message + " +++ " + (se.InnerException == null ? "n/a" : se.InnerException.Message));
            }
             return acc.ToString();
        }
        /// <summary>
        /// Same filtering for a document's security, except that an empty type keeps every entry.
        /// </summary>
        public string get_doc_trustees(CServer server, string libraryID, string sDocID, string type)
        {
            JArray acc = new JArray();
            JObject token = get_doc_security(server, libraryID, sDocID);
            try
            {
                if (token != null && token.SelectToken("data") != null)
                {
                    foreach (JObject jo in (JArray)(token.SelectToken("data")))
                    {
                        if ((string)jo["type"] == type || type.Equals(""))
                        {
                            acc.Add(jo);
                        }
                    }
                }
            }
            catch (Exception se)
            {
                log_.TraceData(TraceEventType.Verbose, LogID, "Error: System.Exception catched: " + se.Message + " +++ " + (se.InnerException == null ? "n/a" : se.InnerException.Message));
            }
            return acc.ToString();
        }
        /// <summary>
        /// Reads data.add_content from the folder operations; a missing flag or a null response
        /// leaves false.
        /// </summary>
        public bool CanUploadToFolder(CServer server, string libraryID, string folderID)
        {
            bool canUploadToFolder = false; 
            
            JObject o = get_folder_operations(server, libraryID, folderID);
            if (o != null && o.SelectToken("data.add_content") != null)
            {
                canUploadToFolder = (bool)o.SelectToken("data.add_content");
            }

            return canUploadToFolder;
        }
        /// <summary>
        /// Reads data.lock from the document operations, false when absent.
        /// </summary>
        public bool CanLock(Document doc)
        {
            bool canLock = false;
            if (doc == null) { return canLock; }
            JObject o = get_doc_operations(doc);
            if (o != null && o.SelectToken("data.lock") != null)
            {
                canLock = (bool)o.SelectToken("data.lock");
            }
                        
            return canLock;
        }
        /// <summary>
        /// Reads data.unlock from the document operations, false when absent.
        /// </summary>
        public bool CanUndoCheckout(Document doc)
        {
            bool undoCheckout = false;
            if (doc == null) { return undoCheckout; }
            JObject o = get_doc_operations(doc);
            if (o != null && o.SelectToken("data.unlock") != null)
            {
                undoCheckout = (bool)o.SelectToken("data.unlock");
            }
            return undoCheckout;
        }
        /// <summary>
        /// Locks the document by POSTing its local path, this machine's name and a due date to the
        /// doc_lock URL. On 200 regenerate_prf runs and true is returned. A WebException from the
        /// response is only logged and gives false, unlike DownloadAndCheckout, which throws.
        /// </summary>
        public bool Checkout(Document doc)
        {
            if (doc == null) { return false; }
            CServer server = doc.Server;
            if (server != null && server.Connected == true)
            {
                string uri = String.Format(server.Schema.doc_lock, server.Url, server.CustomerID, doc.LibraryID, doc.DocID);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                httpRequest.Headers.Add(string.Format("X-Auth-Token: {0}", server.Authtoken));

                dynamic jcmd = new ExpandoObject();
                jcmd.path = doc.LocalFileName;
                jcmd.location = System.Environment.MachineName;
                // The due date is four hours from now, converted to UTC: at 10:00 local in UTC+2
                // it becomes 12:00 local, which is 10:00 UTC, and Json.NET writes it with a Z
                // suffix.
                jcmd.due_date = (System.DateTime.Now + System.TimeSpan.FromHours(4)).ToUniversalTime();

                // The body is built in a MemoryStream first because ContentLength has to be set
                // before GetRequestStream is called.
                using (MemoryStream buffer = new MemoryStream())
                {
                    Byte[] postdata = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(jcmd));
                    buffer.Write(postdata, 0, postdata.Length);
                    buffer.Flush();
                    httpRequest.ContentLength = buffer.Length;

                    /* Write the post data  */
                    using (System.IO.Stream str = httpRequest.GetRequestStream())
                    {
                        buffer.WriteTo(str);
                    }
                }
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // Runs only on a 200 status; other statuses fall through to false
                            // without it.
                            doc.regenerate_prf();
                            return true;
                        }
                    }
                }
                catch (WebException wex)
                {
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message);
                }
            }
            return false;
        }
        /// <summary>
        /// Removes the lock with DELETE on the same doc_lock URL that Checkout POSTs to. When the
        /// properties cannot be read or don't show is_checked_out as true, it returns true without
        /// sending a request, so true means no lock is left to remove.
        /// </summary>
        public bool UndoCheckout(Document doc)
        {
            if (doc == null) { return false; }
            CServer server = doc.Server;
            if (server != null && server.Connected == true)
            {
                JObject o = get_docproperties(doc);
                if (o == null || o.SelectToken("data.is_checked_out")==null || ((bool)o.SelectToken("data.is_checked_out")) == false )
                {
                    // not checked out
                    return true;
                }

                String uri = String.Format(server.Schema.doc_lock, server.Url, server.CustomerID, doc.LibraryID, doc.DocID);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "DELETE";
                httpRequest.ContentType = "application/json";
                httpRequest.Headers.Add(string.Format("X-Auth-Token: {0}", server.Authtoken));

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            doc.regenerate_prf();
                            return true;
                        }
                    }
                }
                catch (WebException wex)
                {
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message);
                }
            }
            return false;
        }
        /// <summary>
        /// A null document returns true, unlike the other Can* checks, which return false; with no
        /// server or schema it returns false, otherwise it returns data.create_new_version.
        /// </summary>
        public bool CanCreateNewVersion(Document doc)
        {
            if (doc == null) { return true; }
            bool bSave_as_new = false;
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return false; }
			JObject o = get_doc_operations(doc);
            if (o != null && o.SelectToken("data.create_new_version") != null)
            {       
  			    bSave_as_new = (bool)o.SelectToken("data.create_new_version");
            }
            return bSave_as_new;
        }
        /// <summary>
        /// Reads data.replace from the document operations, false when absent or without server and
        /// schema.
        /// </summary>
        public bool CanReplaceOriginal(Document doc)
        {
            bool canreplace = false;
            if (doc == null) { return canreplace; }
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return false; }
            JObject o = get_doc_operations(doc);
            if (o != null && o.SelectToken("data.replace") != null)
            {       
  			    canreplace = (bool)o.SelectToken("data.replace");
            }
            return canreplace;
        }
        /// <summary>
        /// Returns the lower-cased in_use_by value from the document properties, or empty when it
        /// is absent or the properties can't be read. It returns null, not empty, when the document
        /// has no server or schema.
        /// </summary>
        public string WhoCheckOuted(Document doc)
        {
            string whocheckouted = string.Empty;
            if (doc == null) { return whocheckouted; }
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return null; }
            JObject o = get_docproperties(doc);
            string database = string.Empty;
            string appname = string.Empty;
            string checkoutpath = string.Empty;
            string checkoutlocation = string.Empty;
            string checkedoutby = string.Empty;
            string url = string.Empty;
            string version = string.Empty;
            if (o != null)
            {
                if (o.SelectToken("data.database") != null)
                    database = o.SelectToken("data.database").ToString();
                if (o.SelectToken("data.app_name") != null)
                    appname = o.SelectToken("data.app_name").ToString();
                if (o.SelectToken("data.checkout_path") != null)
                    checkoutpath = o.SelectToken("data.checkout_path").ToString();
                if (o.SelectToken("data.checkout_location") != null)
                    checkoutlocation = o.SelectToken("data.checkout_location").ToString();
                if (o.SelectToken("data.in_use_by") != null)
                    checkedoutby = o.SelectToken("data.in_use_by").ToString();
                if (o.SelectToken("data.in_use_by_description") != null)
                    url = o.SelectToken("data.in_use_by_description").ToString();
                if (o.SelectToken("data.version") != null)
                    version = o.SelectToken("data.version").ToString();

                whocheckouted = checkedoutby.ToLower();
            }

            return whocheckouted;
        }
        /// <summary>
        /// Checks out by POSTing path, machine name, application name and a four-hour UTC due date
        /// to doc_checkout. On 200, a body holding the file is written to LocalFileName, the
        /// document is marked read-write and its profile is refreshed. An empty body falls back to
        /// a separate GET through DownloadFile.
        /// </summary>
        public bool DownloadAndCheckout(Document doc)
        {
            if (doc == null) { return false; }
            CServer server = doc.Server;
            if (server != null && server.Connected == true)
            {
                string uri = String.Format(server.Schema.doc_checkout, doc.Server.Url, doc.Server.CustomerID, doc.LibraryID, doc.DocID);
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                httpRequest.Headers.Add(string.Format("X-Auth-Token: {0}", doc.Server.Authtoken));

                dynamic jcmd = new ExpandoObject();
                jcmd.path = doc.LocalFileName;
                jcmd.location = System.Environment.MachineName;
                jcmd.appname = globals.appname;
                jcmd.due_date = (System.DateTime.Now + System.TimeSpan.FromHours(4)).ToUniversalTime();

                using (MemoryStream buffer = new MemoryStream())
                {
                    Byte[] postdata = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(jcmd));
                    buffer.Write(postdata, 0, postdata.Length);
                    buffer.Flush();
                    httpRequest.ContentLength = buffer.Length;

                    /* Write the post data  */
                    using (System.IO.Stream str = httpRequest.GetRequestStream())
                    {
                        buffer.WriteTo(str);
                    }
                }
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            // Only an explicit length of 0 takes the DownloadFile path;
                            // HttpWebResponse reports -1 when the length is not sent, and that
                            // case goes to the file-writing branch. The DownloadFile path neither
                            // sets OpenMode nor refreshes the profile.
                            if (response.ContentLength == 0)
                            {
                                DownloadFile(doc);
                            }
                            else
                            {
                                using (Stream stream = response.GetResponseStream())
                                {
                                    // FileMode.Create truncates any existing local copy before the
                                    // body is written.
                                    using (Stream file = File.Open(doc.LocalFileName, FileMode.Create, FileAccess.Write))
                                    {
                                        stream.CopyTo(file);
                                        file.Close();
                                        stream.Close();
                                    }
                                }
                                doc.OpenMode = DMSConnector.OpenMode.OPEN_READWRITE;
                                UpdateDocProfile(doc);
                            }
                            return true;
                        }
                    }
                }
                catch (WebException wex)
                {
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message);
                    MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), wex.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Network failures are shown and then rethrown as COMException with the same
                    // fixed code that get_info uses.
                    throw new COMException(wex.Message, -1072889815);
                }
                catch (IOException ioe)
                {
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + ioe.Message);
                    MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), ioe.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // File write failures, such as a local file held open by another process, get
                    // the same dialog and the same COMException.
                    throw new COMException(ioe.Message, -1072889815);
                }
            }
            return false;
        }
        /// <summary>
        /// Fetches the document properties again and passes the JSON text of their data object to a
        /// new PickedProfile that updates the document's profile; it does nothing when the
        /// document, server, schema or data is missing.
        /// </summary>
        public void UpdateDocProfile(Document doc)
        {
            if (doc == null) { return; }

            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return; }
            JObject o = get_docproperties(doc);
            if (o != null && o["data"] != null)
            {
                string data = o["data"].ToString();
                if (!string.IsNullOrEmpty(data))
                {
                    PickedProfile pp = new PickedProfile(data, null, null);
                    if (pp != null)
                    {
                        doc.UpdateProfile(pp);
                    }
                }
            }
        }
        /// <summary>
        /// The Unicode support check shall be always executed, because someone can set on the server side that Unicode is not VALID, and try to use special charters.
        /// </summary>
        private bool UnicodeErrorMessage(CServer server, string doc_data)
        {
            if (server == null) { return false; }
            get_unicode_support(server);
            if (!(server.Unicode))
            {
                // Decoding the UTF-8 bytes as ASCII turns every byte of 0x80 or above into '?', so
                // "é" becomes "??" and the strings differ, while pure ASCII text comes back
                // unchanged.
                string strNonUnicode = Encoding.ASCII.GetString(Encoding.UTF8.GetBytes(doc_data));
                if (String.Compare(doc_data, strNonUnicode) != 0 && server.UI != null)
                {
                    server.UI.ShowLocalizedMessage("MsgUnicodeNotSupported", MessageBoxIcon.Warning);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Sends the profile JSON and the file as one multipart request: a new version, a new
        /// document in a folder, or a PUT that replaces the file content, depending on optSaveAs.
        /// It returns null when a guard fails, and otherwise a PickedProfile built from the
        /// response's data, which is null after a failure the method handles itself.
        /// </summary>
        public PickedProfile UploadFile(string filePath, CServer server, PickedProfile pp, string saveLocationId, SAVEASOPTION optSaveAs)
        {
            if (server == null) {return null;}
            if (!server.Connected) { return null; }
            if (string.IsNullOrEmpty(filePath)) { return null; }
            if (string.IsNullOrEmpty(saveLocationId)) { return null; }
            if (pp.DocProfile == null) { return null; }

            long lFileSize = new FileInfo(filePath).Length;
            // Despite its name this holds only the extension with its dot, e.g. "report.docx"
            // gives ".docx".
            string filename = Path.GetExtension(filePath);

            string type = server.get_type(filename);
            // Takes the id after '|', e.g. "Text|ANSI" gives "ANSI"; without a '|' IndexOf returns
            // -1, so the whole string is kept.
            string t = type.Substring(type.IndexOf('|') + 1);

            dynamic jcmd = new ExpandoObject();
            jcmd.name = pp.DocProfile["name"];
            if (pp.DocProfile["comment"] != null)
            {
                jcmd.comment = pp.DocProfile["comment"];
            }
            jcmd.author = pp.DocProfile["author"];
            // @class lets the reserved word be used as a member name, so the JSON property is
            // named "class".
            jcmd.@class = pp.DocProfile["class"];
            if (pp.DocProfile["subclass"] != null)
            {
                jcmd.subclass = pp.DocProfile["subclass"];
            }
            if (pp.DocProfile["default_security"] != null)
            {
                jcmd.default_security = pp.DocProfile["default_security"];
            }

            // Replacing the original sends no type, so the document keeps the one it has.
            if (SAVEASOPTION.SA_REPLACEORIGINAL != optSaveAs)
            {
                jcmd.type = t;
            }
            // The extension is sent without its dot, e.g. "docx".
            jcmd.extension = filename.TrimStart('.');
            DateTime d = System.IO.File.GetLastWriteTimeUtc(filePath);
            jcmd.file_edit_date = DmsNetCommon.Langs.format_datetime_english(d);
            jcmd.database = pp.DocProfile["database"];
            jcmd.size = lFileSize.ToString();

            // Every profile property whose name starts with "custom" is copied verbatim; the fixed
            // fields above don't start with that prefix, so IDictionary.Add sees no duplicate key
            // from them.
            foreach (JProperty ja in pp.DocProfile)
            {
                if (ja.Name.StartsWith("custom"))
                {
                    ((IDictionary<String, Object>)jcmd).Add(ja.Name, ja.Value);
                }
            }

            // Trustee lists come in as JSON text; text that fails to parse is treated as if no
            // list had been given.
            dynamic tru = null;
            if (!String.IsNullOrEmpty(pp.UserTrustees))
            {
                try
                {
                    tru = JToken.Parse(pp.UserTrustees);
                }
                catch (Exception e) { }
            }
            dynamic trg = null;
            if (!String.IsNullOrEmpty(pp.GroupTrustees))
            {
                try
                {
                    trg = JToken.Parse(pp.GroupTrustees);
                }
                catch (Exception e) { }
            }
            dynamic so = new ExpandoObject();
            so.doc_profile = jcmd;
            if (tru != null)
            {
                so.user_trustees = tru;
            }
            else
            {
                // With no user trustees the upload grants server.User full_access alone;
                // group_trustees is left out of the JSON entirely when absent.
                so.user_trustees = new[] { new { user = server.User, user_name = server.User, privileges = "full_access" } };
            }
            if (trg != null)
            {
                so.group_trustees = trg;
            }

            // For a non-Unicode server the whole payload is checked before anything is sent, and a
            // non-ASCII character ends the upload with a warning and null, without a request.
            if (!server.Unicode)
            {
                // Skip the error check if unicode is valid on both side.
                string strJsonFullTxt = JsonConvert.SerializeObject(so);
                string strNonUnicode = Encoding.ASCII.GetString(Encoding.UTF8.GetBytes(strJsonFullTxt));

                if (String.Compare(strJsonFullTxt, strNonUnicode) != 0)
                {
                    if (server.UI != null)
                        server.UI.ShowLocalizedMessage("MsgUnicodeNotSupported", MessageBoxIcon.Warning);
                    return null;
                }
            }

            string uri = string.Empty;
            // Any other option leaves uri empty, and CreateHttp then throws UriFormatException
            // outside the try below.
            if (SAVEASOPTION.SA_NEWVERSION == optSaveAs)
                uri = String.Format(server.Schema.doc_versions, server.Url, server.CustomerID, pp.LibraryID, saveLocationId);
            else if (SAVEASOPTION.SA_NEWDOCUMENT == optSaveAs)
                uri = String.Format(server.Schema.folder_doc, server.Url, server.CustomerID, pp.LibraryID, saveLocationId);
            else if (SAVEASOPTION.SA_REPLACEORIGINAL == optSaveAs)
                uri = String.Format(server.Schema.doc_file, server.Url, server.CustomerID, pp.LibraryID, saveLocationId);

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest httpRequest = WebRequest.CreateHttp(uri);
            if (optSaveAs == SAVEASOPTION.SA_REPLACEORIGINAL)
                httpRequest.Method = "PUT";
            else
                httpRequest.Method = "POST";
            httpRequest.Accept = "application/json";
            // Write-stream buffering is off, so the body goes straight to the network and
            // ContentLength must match the bytes written exactly.
            httpRequest.KeepAlive = false;
            httpRequest.Headers["X-Auth-Token"] = server.Authtoken;
            httpRequest.AllowWriteStreamBuffering = false;

            // The boundary is ten dashes plus the current tick count in hex, e.g.
            // "----------8dc3a1b2c4e5f60", about 25 characters.
            string boundary = string.Format("----------{0}", DateTime.Now.Ticks.ToString("x"));
            httpRequest.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);

            // The boundary starts with CRLF so it also ends the previous part's content; the first
            // part therefore begins after an empty preamble line.
            string beginBoundary = string.Format("\r\n--{0}\r\n", boundary);
            string endBoundary = string.Format("\r\n--{0}--\r\n", boundary);

            StringBuilder profileInfoBuilder = new StringBuilder();
            profileInfoBuilder.Append(beginBoundary);
            profileInfoBuilder.Append("Content-Disposition: form-data;name=\"profile\";Content-Type=\"application/json\" \r\n");
            profileInfoBuilder.Append("charset=utf-8 \r\n");
            profileInfoBuilder.Append("Content-Transfer-Encoding: 8bit \r\n");
            profileInfoBuilder.Append("\r\n");
            // The first part carries the profile, trustees and custom fields as one JSON document.
            profileInfoBuilder.Append(JsonConvert.SerializeObject(so));

            profileInfoBuilder.Append(beginBoundary);
            // The second part's headers name the file; its raw bytes follow when the stream is
            // written.
            profileInfoBuilder.Append(string.Format("Content-Disposition: form-data;name =\"myFile\";filename=\"{0}\" \r\n", Path.GetFileName(filePath)));
            profileInfoBuilder.Append("Content-Type: application/octet-stream;charset=ISO-8859-1 \r\n");
            profileInfoBuilder.Append("\r\n");

            FileInfo file = new FileInfo(filePath);


            Byte[] beginBoundaryBytes = Encoding.UTF8.GetBytes(profileInfoBuilder.ToString());
            Byte[] endBoundaryBytes = Encoding.UTF8.GetBytes(endBoundary);

            // For a 500-byte header block, a 10,000-byte file and a 33-byte closing boundary,
            // ContentLength is 10,533. The file must not change between measuring it here and
            // reading it below.
            Int64 length = beginBoundaryBytes.Length + file.Length + endBoundaryBytes.Length;
            httpRequest.ContentLength = length;

            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(beginBoundaryBytes, 0, beginBoundaryBytes.Length);
                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // The file is copied in 1 KB chunks, so a large file is never held in memory at
                // once.
                byte[] vs = new byte[1024];
                int ii = 0;
                using (fs)
                while ((ii = fs.Read(vs, 0, vs.Length)) != 0)
                {
                    stream.Write(vs, 0, ii);
                }
                fs.Close();
                stream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
            }
            dynamic resdata = null;
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    // Both 201 and 200 count as success, and the response's data field becomes the
                    // new profile.
                    if (HttpStatusCode.Created == response.StatusCode || HttpStatusCode.OK == response.StatusCode)
                    {
                        using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                        {
                            dynamic data = JsonConvert.DeserializeObject(streamReader.ReadToEnd());
                            resdata = data.data;
                        }
                    }
                }
            }
            catch (WebException wex)
            {
                // non unicode symbols are given to iManage Server 10.1 or higher
                if (!UnicodeErrorMessage(server, JsonConvert.SerializeObject(so)))
                {
                    server.UI?.ShowLocalizedMessage("MsgCantUpload", filePath, wex.Message, MessageBoxIcon.Error);
                } else {
                    MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), wex.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                String s = new StackTrace().GetFrame(0).GetMethod().ToString();
                log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message + ", inner: " + (wex.InnerException == null ? "n/a" : wex.InnerException.Message));

                throw new COMException(wex.Message, -1072889815);
            }
            catch (Exception e)
            {
                log_.TraceEvent(TraceEventType.Error, LogID, "UploadFile -> exception: " + e.Message + ", inner: " + (e.InnerException == null ? "n/a" : e.InnerException.Message));
            }

            // A null resdata, from a non-success status or a logged exception, triggers the
            // can't-upload dialog unless the Unicode warning was shown, and the method still
            // returns a PickedProfile wrapping null.
            if (resdata == null)
            {
                // non unicode symbols are not given to iManage Server 10.1
                if (!UnicodeErrorMessage(server, JsonConvert.SerializeObject(so)))
                {
                    // The localized message is formatted with the file path and an empty reason,
                    // since no exception text exists here.
                    string strMsg = string.Format(iManage10.Properties.Resources.ResourceManager.GetString("MsgCantUpload"), filePath, "");
                    MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), strMsg, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            return new PickedProfile(resdata);
        }
        /// <summary>
        /// Downloads the current content with GET and overwrites LocalFileName, returning true on
        /// 200. Unlike DownloadAndCheckout it does not check Connected. Network and file errors
        /// show a dialog and become COMException, and a null document, server or schema gives
        /// false.
        /// </summary>
        public bool DownloadFile(Document doc)
        {
            if (doc == null) { return false; }
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return false; }
            string uri = string.Empty;
            uri = String.Format(server.Schema.doc_download, doc.Server.Url, doc.Server.CustomerID, doc.LibraryID, doc.DocID);

            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
            httpRequest.Method = "GET";
            httpRequest.ContentType = "application/json";
            httpRequest.Headers.Add(string.Format("X-Auth-Token: {0}", doc.Server.Authtoken));

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (Stream file = File.Open(doc.LocalFileName, FileMode.Create, FileAccess.Write))
                            {
                                stream.CopyTo(file);
                                file.Close();
                                stream.Close();
                            }
                        }
                        return true;
                    }

                }
            }
            catch (WebException wex)
            {
				String s = new StackTrace().GetFrame(0).GetMethod().ToString();
				log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message);
                MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), wex.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new COMException(wex.Message, -1072889815);
            }
            catch (IOException ioe)
            {
				String s = new StackTrace().GetFrame(0).GetMethod().ToString();
				log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + ioe.Message);
                MessageBox.Show(new WindowWrapper(Connector.theConnector.ParentWindowToGet), ioe.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw new COMException(ioe.Message, -1072889815);
            }
            return false;
        }
        /// <summary>
        /// The lock is released first through UndoCheckout, whose result is not checked, and the
        /// document is then deleted with DELETE on its doc URL.
        /// </summary>
        public void DocDelete(Document doc)
        {
            if (doc == null) { return; }
            UndoCheckout(doc);
            CServer server = doc.Server;
            if (server != null && server.Connected == true)
            {
                String uri = String.Format(server.Schema.doc, server.Url, server.CustomerID, doc.LibraryID, doc.DocID);

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(uri);
                httpRequest.Method = "DELETE";
                httpRequest.ContentType = "application/json";
                httpRequest.Accept = "*/*";
                httpRequest.Headers["X-Auth-Token"] = server.Authtoken;

                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
                    {
                        if (HttpStatusCode.OK != response.StatusCode)
                        {
                            // Non-200 statuses are turned into a WebException so they take the
                            // same catch, and so the same COMException, as network failures.
                            throw new WebException(response.ToString());
                        }
                    }
                }
                catch (WebException wex)
                {
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message);
                    throw new COMException(wex.Message, -1072889815);
                }
            }
        }
        /// <summary>
        /// Returns data.id of the latest version as text, or empty when the request yields null.
        /// </summary>
        public string GetLatestVersionOfDoc(CServer server, string libraryID, string docID)
        {
            string version = string.Empty;
            JObject o = get_info(server, String.Format(server.Schema.doc_latest_version, server.Url, server.CustomerID, libraryID, docID));
            if (o != null)
            {
                version = o["data"]["id"].ToString();
            }
            return version;
        }
        /// <summary>
        /// The document is up to date only when the local profile's EditDate equals the server's
        /// edit_date exactly. DateTime equality compares ticks and ignores Kind, so 10:00:00.000
        /// against 10:00:00.500 gives false.
        /// </summary>
        public bool IsDocUpToDate(Document doc)
        {
            bool bRet = false;
            if (doc == null) { return bRet; }
            CServer server = doc.Server;
            if (server == null || server.Schema == null) { return false; }
            JObject o = get_docproperties(doc);
            if (o != null && o.SelectToken("data.edit_date") != null)
            {
                DateTime editDate = doc.Profile.EditDate;
                // JObject.Parse turns date strings into DateTime values by default, so the cast
                // reads the token directly.
                DateTime lastModified = (DateTime)(o["data"]["edit_date"]);

                bRet = (editDate == lastModified);
            }

            return bRet;
        }
        /// <summary>
        /// Public variant that takes the customer id as an argument and returns the data object as
        /// JSON text, or empty.
        /// </summary>
        public string get_docproperties(CServer server, string customerID, string libraryID, string docID)
        {
            JObject o = get_info(server, String.Format(server.Schema.doc, server.Url, customerID, libraryID, docID));
            if (o != null)
            {
                return o["data"].ToString();
            }
            return string.Empty;
        }
        public JObject get_doc_paths(CServer server, string customerID, string libraryID, string docID)
        {
            JObject o = get_info(server, String.Format(server.Schema.doc_path, server.Url, customerID, libraryID, docID));
            return o;
        }
        /// <summary>
        /// Returns the id of the last entry in the first path the server lists, e.g. for data[0] =
        /// [A, B, C] the id of C; empty when there is no path.
        /// </summary>
        public string get_doc_parent(CServer server, string customerID, string libraryID, string docID)
        {
            JObject paths = get_doc_paths(server, customerID, libraryID, docID);
            // paths is null when the request returned nothing, and the null-conditional keeps
            // SelectToken from running on it.
            JArray pathslist = (JArray)paths?.SelectToken("data[0]");
            if (pathslist != null && pathslist.Count > 0)
            {
                JToken latestfolder = pathslist[pathslist.Count - 1];
                return (string)latestfolder.SelectToken("id");
            }
            return string.Empty;
        }
        public string get_docproperties_plusstate(Document doc)
        {
            if (doc == null) { return string.Empty; }
            CServer server = doc.Server;
            if (server == null) { return string.Empty; }
            JObject o = get_info(server, String.Format(server.Schema.doc, doc.Server.Url, doc.Server.CustomerID, doc.LibraryID, doc.DocID));
            if (o != null)
            {
                // Adds the connector's state to the properties: NOT_EXIST gives "default",
                // SELECTED "selected", OPENED "opened", MODIFIED "modified", and any other state
                // "n/a".
                o["data"]["connector_state"] = (DOCSTATE.NOT_EXIST == doc.State) ? "default" : (DOCSTATE.SELECTED == doc.State) ? "selected" : (DOCSTATE.OPENED == doc.State) ? "opened" : (DOCSTATE.MODIFIED == doc.State) ? "modified" : "n/a";
                return o["data"].ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Only stores the collection in st_.
        /// </summary>
        public void set_servers(server_collection st) { st_ = st; }
        /// <summary>
        /// Relates a document to another by POSTing {"id": relates_to_id} to doc_set_related.
        /// Errors are logged, and statuses other than 200 or 201 that raise no exception end
        /// silently, so failures don't reach the caller.
        /// </summary>
        public void set_related(Document doc, string relates_to_id)
        {
			try
			{
                if (doc == null || String.IsNullOrEmpty(relates_to_id)) { return; }
                CServer server = doc.Server;
                if (server == null || server.Schema == null) { return; }
				
				dynamic o = new ExpandoObject();
				o.id = relates_to_id;
				
				string addr = String.Format(server.Schema.doc_set_related, server.Url, server.CustomerID, doc.LibraryID, doc.DocID);
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(addr);
				httpRequest.Method = "POST";
				httpRequest.ContentType = "application/json";
				httpRequest.Headers.Add(string.Format("X-Auth-Token: {0}", server.Authtoken));
				using (MemoryStream buffer = new MemoryStream())
				{
					Byte[] buf = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(o));
					buffer.Write(buf, 0, buf.Length);
					buffer.Flush();
					httpRequest.ContentLength = buffer.Length;
					using (Stream requestStream = httpRequest.GetRequestStream())
					{
						buffer.WriteTo(requestStream);
					}
				}
				try
				{
					using (HttpWebResponse response = (HttpWebResponse)httpRequest.GetResponse())
					{
						if (HttpStatusCode.Created == response.StatusCode || HttpStatusCode.OK == response.StatusCode)
						{
							return;
						}
					}
				}
				catch (WebException wex)
				{
					String s = new StackTrace().GetFrame(0).GetMethod().ToString();
					log_.TraceEvent(TraceEventType.Error, LogID, s + " -> exception: " + wex.Message);
				}
			}
			catch (Exception ex)
			{
				String s = new StackTrace().GetFrame(0).GetMethod().ToString();
				log_.TraceEvent(TraceEventType.Error, LogID, "set_related() exception catched: " + ex.Message);
			}
		}
    }
}
