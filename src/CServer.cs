using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using iManage.Work.Tools.Host;

namespace iManage10
{
    /// <summary>
    /// One document server of the collection: its URL, schema, sign-in state and the handler that talks to it.
    /// </summary>
    public abstract class CServer
    {
        protected string url_;
        protected string authtoken_;

        public string Url { get { return url_; } }
        /// <summary>
        /// The URL's host in lower case, the key of the server collection.
        /// </summary>
        public string Host { get { return new Uri(url_).Host.ToLower(); } }
        public bool Use_Oauth2 { get; protected set; }
        public bool Use_CredCache { get; protected set; }
        public IiManage_UI UI { get; protected set; }
        public server_handler Handler { get; protected set; }
        public ischema Schema { get; set; }
        public string CustomerID { get; set; }
        public string Preferred_library { get; set; }
        public virtual string Authtoken { get { return authtoken_; } }
        public bool Connected { get { return !string.IsNullOrEmpty(Authtoken); } }
        public string Version { get { return Handler.get_version(this); } }
        /// <summary>
        /// User id of the signed-in user (get_user answers "id:full name").
        /// </summary>
        public string User { get { return Handler.get_user(this).Split(':')[0]; } }
        public bool Unicode
        {
            get
            {
                bool unicode;
                return bool.TryParse(Handler.get_unicode_support(this), out unicode) && unicode;
            }
        }

        public void connect(string token)
        {
            authtoken_ = token;
        }

        public virtual void disconnect()
        {
            authtoken_ = null;
        }

        /// <summary>
        /// "description|id" of the server's document type for a file extension such as ".pdf", empty when unknown.
        /// </summary>
        public string get_type(string extension)
        {
            string type;
            return Handler.get_types(this).TryGetValue(extension.ToLower(), out type) ? type : string.Empty;
        }
    }

    /// <summary>
    /// A server signed in through a desktop SDK session.
    /// </summary>
    public class IWServer : CServer
    {
        private IWHostSession2 session_;

        public IWServer(IWHostSession2 session, ischema schema, HashSet<string> versions, server_handler sh, IiManage_UI ui, bool use_oauth2, bool use_cred_cache)
        {
            url_ = session.Url;
            Schema = schema;
            Handler = sh;
            UI = ui;
            Use_Oauth2 = use_oauth2;
            Use_CredCache = use_cred_cache;
            Session = session;
        }

        /// <summary>
        /// Setting a connected session reads the customer and preferred library from the server's /api answer.
        /// </summary>
        public IWHostSession2 Session
        {
            get { return session_; }
            set
            {
                session_ = value;
                if (Connected)
                {
                    read_user_info();
                }
            }
        }

        public override string Authtoken { get { return (session_ != null && session_.Connected) ? session_.AuthToken : null; } }

        public void connect()
        {
            Session = UI.CreateSession(this);
        }

        /// <summary>
        /// Forgets the sign-in: the server keeps a new session that is not connected.
        /// </summary>
        public override void disconnect()
        {
            session_ = session_factory.session_creator(Url, Use_Oauth2, Use_CredCache);
        }

        private void read_user_info()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url.TrimEnd('/') + "/api");
            request.Headers["X-Auth-Token"] = Authtoken;
            using (WebResponse response = request.GetResponse())
            {
                JObject o = JObject.Parse(new StreamReader(response.GetResponseStream()).ReadToEnd());
                CustomerID = (string)o.SelectToken("data.user.customer_id");
                Preferred_library = (string)o.SelectToken("data.user.preferred_library");
            }
        }
    }

    /// <summary>
    /// A server without UI, signed in with user name and password by server_handler.connect_with_usercred.
    /// </summary>
    public class test_server : CServer
    {
        public test_server(string url, HashSet<string> versions, server_handler sh)
        {
            url_ = url;
            Handler = sh;
        }
    }
}
