using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using DmsNetCommon;

using System.Diagnostics;

using iManage.Work.Tools.Host;


namespace iManage10
{
    /// <summary>
    /// This class describes IWServer group of this DMS session
    /// </summary>
    public class server_collection : IDisposable , IEnumerable<KeyValuePair<string, CServer>>
    {
        #region Protected, private fields
        protected bool is_test_;
        protected IiManage_UI ui_;
        protected DmsNetCommon.TraceSource_decorated log_;

        protected Dictionary<string, CServer> servers_ = new Dictionary<string, CServer>();
        protected string default_server_ = string.Empty;

        private bool wasInit = false;
        #endregion
        /// <summary>
        /// Construct a new, empty object
        /// </summary>
        /// <param name="log">Trace log</param>
        /// <param name="ui">User interface callbacks</param>
        /// <param name="sh">Server handler</param>
        /// <param name="is_test">Should be test or real iManage</param>
        /// <param name="get_default_servers_from_office">Diallow or allow the obtaining a default server list from the Office suite</param>
        public server_collection(DmsNetCommon.TraceSource_decorated log, 
            IiManage_UI ui, server_handler sh, bool is_test = false, bool get_default_servers_from_office = true)
        {
            this.log_ = log;
            this.ui_ = ui;
            this.is_test_ = is_test;
            this.sh_ = sh;
            this.get_default_servers_from_office_ = get_default_servers_from_office;
        }
        private bool get_default_servers_from_office_;
        private server_handler sh_;

        /// <summary>
        /// This is a lazy. The destructor writes the list of dms servers in a file,  
        /// e.g. when 
        /// the plugin is closed. However, if the plugin was never being called,
        /// this assures no data will be changed. Otherwise the data should be loaded and 
        /// flushed correctly. 
        /// </summary>
        ~server_collection() 
        {
            // The finalizer also flushes. Because init() never ran, flush_data_table returns at
            // once and the file is left as it was.
            flush_data_table();
        }
        
        /// <summary>
        /// Allows enumerate the servers
        /// </summary>
        /// <returns>Enumerator</returns>
        public IEnumerator<KeyValuePair<string, CServer>> GetEnumerator()
        {
            return servers_.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return servers_.GetEnumerator();
        }

        /// <summary>
        /// Destroy the Object, and write server list to config file
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed after an explicit flush so the file is not written a
            // second time.
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            if(disposing)
            {
                flush_data_table();
            }
        }


        /// <summary>
        /// Initializer/constructor. Created for remove irrelevant 
        /// code (such as loading dms servers) and start PDF-plugin 
        /// fastly.
        /// </summary>
        public void init()
        {
            // The flag is set before loading, so the nested public calls made by load_data_table,
            // such as add_server, do not load again.
            if (!wasInit)
            {
                wasInit = true;
                //Load the list of dms servers. 
                load_data_table(sh_, get_default_servers_from_office_);

            }
        }

        /// <summary>
        /// Add a new server connection
        /// </summary>
        /// <param name="server_url">Valid url of dms server</param>
        /// <returns>Valid server object</returns>
        public CServer add_server(IiManage_UI ui, server_handler sh, string server_url, bool use_oauth2, bool use_credcache)
        {
            init();

            if (String.IsNullOrEmpty(server_url))
            {
                throw new ArgumentNullException("server_url");
            }
            //cut the ending "/"s
            server_url = server_url.TrimEnd(new Char[] { '/' });

            // The Uri is parsed before the session is created, so a malformed URL throws
            // UriFormatException and nothing is added.
            var ur = new Uri(server_url);

            var session = session_factory.session_creator(server_url, use_oauth2, use_credcache, null);
            CServer server = server_factory(ui, sh, server_url, session, use_oauth2, use_credcache);

            // The key is the URI host, so a second URL on the same host replaces the existing
            // entry.
            servers_[ur.Host] = server;

            return server;
        }

        /// <summary>
        /// Delete a server from the list. This will not change the configuration file,
        /// it would be changed at the moment, when plugin is open/closed.  
        /// </summary>
        /// <param name="host">Only host address (this should be a key to the server)</param>
        public void delete_server( string host )
        {
            init();
            if(String.IsNullOrEmpty( host ))
            {
                throw new ArgumentNullException("host");
            }

            // This throws KeyNotFoundException for an unknown host before anything is removed.
            CServer server = servers_[host.ToLower()];
            servers_.Remove(host.ToLower());

            // The default moves to the first remaining server only when the default itself was
            // deleted. Once the list is empty, the default is cleared.
            if (servers_.Count != 0 && default_server_ == host.ToLower())
            {
                default_server_ = servers_.First().Key;
            }
            else if (servers_.Count == 0)
            {
                default_server_ = string.Empty;
            }
        }

        /// <summary>
        /// We do not want to keep the password in application's memory
        /// so we constructed the session and store it here for some time. 
        /// </summary>
        /// <param name="session">valid session object</param>
        public void add_session(IiManage_UI ui, server_handler sh, IWHostSession2 session, bool use_oauth2, bool use_cache, bool save_immediately)
        {
            init();
            // Servers are keyed by session.Domain, not by the URL host, so the two must agree for
            // lookups to match.
            var host = session.Domain.ToLower();
            var server_url = session.Url.ToLower().TrimEnd(new[] { '/' });
            
            if (string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }
            if (string.IsNullOrEmpty(server_url))
            {
                throw new ArgumentNullException("server_url");
            }

            // An existing server only has its session replaced. Its OAuth2 and cache flags stay as
            // they were and nothing is saved.
            if (is_exist(host))
            {
                IWServer cs = (IWServer)get_server(host);
                cs.Session = session;
            }
            else
            {
                // This passes session.Url unchanged, not the lowercased, trimmed server_url, so
                // the stored URL keeps its original case and any trailing slash.
                CServer cs = server_factory(ui, sh, session.Url, session, use_oauth2, use_cache);
                servers_.Add(host, cs);
                if (save_immediately)
                    flush_data_table();
            }
        }

        /// <summary>
        /// Check the existing of a server
        /// </summary>
        /// <param name="host">Host name or address</param>
        /// <returns>True when exists</returns>
        public bool is_exist( string host )
        {
            init();
            if(string.IsNullOrEmpty( host ))
            {
                throw new ArgumentNullException("host");
            }

            return servers_.ContainsKey(host.ToLower());
        }   

        /// <summary>
        /// Get a server by its address
        /// </summary>
        /// <param name="host">Host name or address</param>
        /// <returns>Valid server (if exists) or null</returns>
        public CServer get_server( string host )
        {
            init();
            if(string.IsNullOrEmpty( host ))
            {
                throw new ArgumentNullException();
            }

            if (is_exist(host) == false)
            {
                return null;
            }

            return servers_[host.ToLower()];
        }

        /// <summary>
        /// Returns the number of configured servers
        /// </summary>
        /// <returns>Corresponding number</returns>
        public int count()
        {
            init();
            return servers_.Count;
        }

        /// <summary>
        /// Disconnect (i.e forget password) from specified host
        /// </summary>
        /// <param name="host">Name or IP address</param>
        public void disconnect(string host)
        {
            init();
            if(string.IsNullOrEmpty(host))
            {
                throw new ArgumentNullException("host");
            }

            CServer server = servers_[host.ToLower()];
            server.disconnect();
        }

        /// <summary>
        /// Set the default server (i.e. first element when popup waiting)
        /// </summary>
        /// <param name="host">Knwon host or IP address</param>
        public void set_default_server(string host )
        {
            init();
            if(string.IsNullOrEmpty( host ))
            {
                throw new ArgumentNullException("host");
            }

            // This lookup throws KeyNotFoundException for an unknown host, so the default can only
            // be set to a configured server.
            CServer server = servers_[host.ToLower()];
            default_server_ = host.ToLower();
        }

        /// <summary>
        /// Returns a default server object. Default server assumes
        /// the first server when taking the list of servers with dialog window.  
        /// </summary>
        /// <returns>Valid server</returns>
        /// <exception cref="Exception">If no servers avaialble</exception>
        public CServer get_default_server()
        {
            init();
            if(servers_.Count == 0)
            {
                throw new Exception("there is no any server connection!");
            }


            // The fallback takes the first key in dictionary enumeration order, which is not
            // guaranteed to match insertion order.
            if(default_server_.Length == 0 )
            {
                log_.TraceData(TraceEventType.Error, 1, "There was no any default server, choosed the first one.");
                default_server_ = servers_.Keys.ElementAt(0);
            }

            return get_server(default_server_);
        }
        /// <summary>
        /// Get the sessions of all servers
        /// </summary>
        /// <returns></returns>
        public IWHostSession2 [] get_servers()
        {
            init();
            var list = new List<IWHostSession2>();
            foreach(var server in servers_)
            {
                list.Add(((IWServer)server.Value).Session);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Get the sessions of all servers, def one first
        /// </summary>
        /// <returns></returns>
        public IWHostSession2[] get_servers_def_first(IWServer def_server, bool filter_out_nonconnected)
        {
            init();
             var list = new List<IWHostSession2>();
            // The default session is always first, even when filtering by connection state. Other
            // entries are skipped by Equals against def_server.
            list.Add(def_server.Session);
            foreach (var server in servers_)
            {
                if (!server.Value.Equals(def_server))
                    if (!filter_out_nonconnected || server.Value.Connected)
                        list.Add(((IWServer)server.Value).Session);
            }

            return list.ToArray();
        }

        /// <summary>
        /// Generate the list of dms servers
        /// </summary>
        /// <returns>Dms servers and default host</returns>
        public IWPickerServerList GeneratePickerServerList()
        {
            init();

            var list = new List<IWHostSession2>();
            int j = 0;
            foreach(var server in servers_)
            {
                list.Add(((IWServer)server.Value).Session);
                // This compares Host exactly against the lowercased key. If no server matches,
                // index 0, the first session, becomes current.
                if(server.Value.Host == default_server_)
                {
                    j = list.Count -1;
                }
            }

            IWPickerServerList psl = null;

            // This returns null when no servers are configured, so callers must check for it.
            if (list.Count > 0)
            {
                psl = WHostFactory.CreatePickerServerList(list.ToArray());
                psl.CurrentSession = list[j]; //set the default
            }

            return psl;
        }



        /// <summary>
        /// Get back the session after window closing
        /// </summary>
        /// <param name="psl">A picker object</param>
        public void get_back_sessions( IWPickerServerList psl )
        {
            init();
            foreach( var session in psl.Sessions )
            {
                // Each returned session must belong to a configured server, or get_server returns
                // null and the assignment throws.
                IWServer server = ( IWServer )get_server( session.Domain );
                server.Session = session;
                if( server.Connected )
                {
                    log_.TraceData(TraceEventType.Verbose,1, "Server \"" + session.Domain + "\"connected, version: " + server.Version);
                }
            }
            
            // The default becomes the picker's current session domain. It is stored as given,
            // without lowercasing.
            default_server_ = psl.CurrentSession.Domain;
        }

        /// <summary>
        /// Unlike the other overload, this does not call init(). def_server_url is stored as the
        /// default key as is, so it should be a lowercase host.
        /// </summary>
        public void get_back_sessions(IWHostSession2[] psl, string def_server_url)
        {
            foreach (var session in psl)
            {
                IWServer server = (IWServer)get_server(session.Domain);
                server.Session = session;
                if (server.Connected)
                {
                    log_.TraceData(TraceEventType.Verbose, 1, "Server \"" 
                        + session.Domain + "\"connected, version: " + server.Version);
                }
            }

            default_server_ = def_server_url;
        }

        public void set_datafilename(string fn)
        {
            this.datafilename_ = fn;
        }

        /// <summary>
        /// Ask the user for a server connection when no server is configured
        /// </summary>
        /// <param name="sh">Server handler</param>
        public void ensure_having_server(server_handler sh)
        {
            init();
            // A session is requested only when the list is empty. A new server is added without an
            // immediate save and is written on the next flush.
            if (count() == 0)
            {
                var created = sh.create_session(ui_, null);
                if (created != null && created.Item1 != null)
                {
                    add_session(ui_, sh, created.Item1, created.Item2, created.Item3, false);
                }
            }
        }

        public void set_ui(IiManage_UI ui)
        {
            this.ui_ = ui;
        }

        #region Protected members
        /// <summary>
        /// This defaults to the primary path that load_data_table reads. set_datafilename changes
        /// only where data is written, not where it is loaded.
        /// </summary>
        protected string datafilename_ = imanage_globals.get_connections_dat().Item1;

        /// <summary>
        /// This function construct the servers obvject but does not log on automatically
        /// </summary>
        /// <param name="server_url"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        protected CServer server_factory(IiManage_UI ui, server_handler sh, string url
            , IWHostSession2 session, bool use_oauth2, bool use_cred_cache)
        {
            var schema = server_identifier.get_schema(url, log_);
            var versions = server_identifier.get_versions(url, log_); 

            CServer server;
            if (is_test_)
            {
                server = new test_server(url, versions, sh);
            }
            else
            {
                server = new IWServer(
                session, schema, versions, sh, ui, use_oauth2, use_cred_cache);
            }

            return server;
        }

        
        protected List<string> get_office_server_list()
        {
            List<string> l = new List<string>();

            try
            {
                XmlReader reader = XmlReader.Create(new StreamReader(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\"
                + Properties.Settings.Default.imanage_config_file_relative_path
                ), new XmlReaderSettings { CloseInput = true });

                using (reader)
                while (reader.Read())
                {
                    if (reader.IsStartElement())
                        if (reader.Name == Properties.Settings.Default.imanage_config_file_server_item_name)
                        {
                            // Surrounding whitespace and slashes are trimmed from both ends of the
                            // URL.
                            string url = reader.ReadElementContentAsString().Trim().Trim(new Char[] { '/' });

                            l.Add(url);
                        }
                }
            }
            catch { }
            return l;
        }

        /// <summary>
        /// Load the Data from a local cache file
        /// </summary>
        protected void load_data_table(server_handler sh, bool get_office_defaults )
        {
            try
            {
                var imanage_dat_filenames = imanage_globals.get_connections_dat();
                {

                    TextReader reader = null;
                    try
                    {
                        // The first path is tried first and the second is the fallback. An
                        // exception from the second open reaches the outer catch and triggers the
                        // office import.
                        reader = new StreamReader(imanage_dat_filenames.Item1);
                    }
                    catch
                    {
                        reader = new StreamReader(imanage_dat_filenames.Item2);
                    }
                    XmlReader xtr = XmlReader.Create(reader);

                    string last_imanage_dat_format = null;


                    using (reader) using (xtr)
                    while (xtr.Read())
                        if (xtr.NodeType == XmlNodeType.Element)
                        {
                            // The root element must carry a version attribute, or reading stops
                            // here and no servers load. Files without it are treated as holding no
                            // servers.
                            if (xtr.Name == "iManage_server_connections")
                            {
                                string version = xtr["version"];
                                if (version != null)
                                    last_imanage_dat_format = version;

                                if (last_imanage_dat_format != null)
                                    continue;

                                else
                                    break;
                            }
                            else if (xtr.Name == "server")
                            {
                                string def = xtr["default"];

                                string use_oauth2_ = xtr["use_oauth2"];
                                bool use_oauth2 = use_oauth2_ != null ? use_oauth2_ == "true" : false;

                                string use_credential_cache_ = xtr["use_credential_cache"];
                                bool use_credential_cache=use_credential_cache_!=null?use_credential_cache_=="true":false;

                                // This moves to the text node inside <server>. The URL is read
                                // from it, so the element must have text content first.
                                xtr.Read();
                                string url = xtr.Value.Trim();
                                try
                                {
                                    // add_server keys the server by the URI host, and
                                    // set_default_server looks it up lowercased. Both rely on
                                    // Uri.Host returning a lowercase host.
                                    this.add_server(ui_
                                        , sh
                                        , url, use_oauth2, use_credential_cache);

                                    if (def != null)
                                    {
                                        var uri = new Uri(url);
                                        this.set_default_server(uri.Host);
                                    }
                                }
                                catch (System.Net.WebException wex)
                                {
                                    // WebException, ArgumentNullException and UriFormatException are
                                    // caught per server. Any other SystemException ends the whole
                                    // load and falls through to the office import below.
                                    this.log_.TraceEvent(TraceEventType.Information, 1, "Can't communicate with server: \"" + url + "\"" + wex.Message);
                                }
                                catch (System.ArgumentNullException te)
                                {
                                    this.log_.TraceEvent(TraceEventType.Information, 1, "Can't communicate with server: \"" + url + "\"" + te.Message);
                                }
                                catch (System.UriFormatException ufe)
                                {
                                    this.log_.TraceEvent(TraceEventType.Information, 1, "Can't communicate with server: \"" + url + "\"" + ufe.Message);
                                }
                            }
                        }

                    xtr.Close();
                    reader.Close();
                }
            }
            catch (System.SystemException se)
            {
                log_.TraceData(TraceEventType.Information, 1, "Exceptions catched: " + se.Message);
                try
                {
                    log_.TraceData(TraceEventType.Information, 1, "There is no PowerPDF's server list.");
                    var l = get_office_server_list();
                    if( get_office_defaults && l.Count > 0 )
                    {
                        log_.TraceData(TraceEventType.Information, 1, String.Format("We have found {0} servers in the Office server lists.", l.Count));

                        if (DialogResult.Yes ==  ui_.AskImportOfficeServers())
                        {
                            log_.TraceData(TraceEventType.Information, 1, "user choosed to import them.");
                            foreach (var s in l)
                            {
                                // Servers imported from the office suite always get OAuth2 and the
                                // credential cache enabled.
                                add_server(ui_, sh, s, /*use_oauth2*/true, /*use_credentials_cache*/true);
                            }
                        }
                        else
                            log_.TraceData(TraceEventType.Information, 1, "user choosed not to import them.");
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Update the internal file if any changes occurs
        /// </summary>
        protected void flush_data_table()
        {
            // Without this guard, a collection that was never initialized would write an empty
            // list on dispose or finalization and wipe the saved servers.
            if (wasInit == false)
                return;
            try
            {
                // The file is rewritten from scratch on every flush, so a server that failed to
                // load, or was deleted, is dropped from the file. A failed write is logged, not
                // thrown, because Dispose and the finalizer flush too.
                XmlWriter xtw = XmlWriter.Create(datafilename_);
                xtw.WriteStartDocument();
                xtw.WriteStartElement("iManage_server_connections");
                xtw.WriteAttributeString("version", "2");

                CServer c = null;
                try
                {
                    c = get_default_server();
                }
                catch { }

                foreach (var it in servers_)
                {
                    xtw.WriteStartElement("server");

                    if (c != null && c.Host == it.Value.Host)
                        xtw.WriteAttributeString("default", "true");

                    xtw.WriteAttributeString("use_oauth2", it.Value.Use_Oauth2 ? "true" : "false");

                    xtw.WriteAttributeString("use_credential_cache", it.Value.Use_CredCache ? "true" : "false");

                    xtw.WriteString(it.Value.Url);
                    xtw.WriteEndElement();
                }

                xtw.WriteEndDocument();
                xtw.Close();
            }
            catch (Exception e)
            {
                log_.TraceEvent(TraceEventType.Error, 1, "Can't save the server list: \"" + datafilename_ + "\" " + e.Message);
            }
            }
            #endregion
    }
}
