/*
 * Runs the connector's jobs (connect, open, save as, properties, close) against a document server
 * started on a loopback port, answering their dialogs with a DialogAnswerer. Each test queues its
 * dialog steps before the connector call that opens those dialogs, because that call blocks in
 * modal loops until they close. Each test then calls Verify and checks the outcome through the
 * server's REST API. The helpers Upload, Profile and Content reach the server directly, not
 * through the connector. The asserted ids expect a fresh server to number uploads in order, so the
 * first upload is 1001.1 and the next 1002.1.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DmsNetCommon;
using DMSConnector;
using iManage10;
using iManage10.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs, through the Connector as the example host calls it, with the document server stand-in and the
    /// dialogs answered as a user would.
    /// </summary>
    public partial class ConnectorTests
    {
        /// <summary>
        /// Answers the sign_in dialog by filling both fields and clicking ok. SignIn and Fetch use
        /// the same credentials.
        /// </summary>
        private static readonly string[] jdoe_ = { "user_id=jdoe", "password=secret", "ok" };

        [Fact]
        public void Connect_saves_the_server_added_in_the_property_sheet_as_default()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (Connector con = NewConnector(host))
            using (server_collection saved = Collection())
            {
                // The steps follow the order the dialogs appear, since the answerer only answers
                // the head of its queue. The add button opens connect_server_dlg, and connecting
                // asks for sign_in.
                a.On("PropertySheet", "add", "close").On("connect_server_dlg", "url=" + srv.Url, "ok").On("sign_in", jdoe_);
                con.OnMenuItem(ItemId.ID_IMCONNECT, null);
                a.Verify();
                // StartServer deleted any earlier list, so a count of 1 means only the added
                // server was saved.
                Assert.Equal(1, saved.count());
                Assert.Equal(srv.Url, saved.get_default_server().Url);
            }
        }

        [Fact]
        public void Open_downloads_and_checks_out_or_opens_read_only()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (Connector con = NewConnector(host))
            {
                // Memo becomes 1001.1 and Note 1002.1. SaveList makes this server the default, so
                // no server choice is queued.
                string memo = Upload(srv.Url, "Memo.pdf", "memo"), note = Upload(srv.Url, "Note.pdf", "note");
                SaveList(srv.Url);
                Document rw = OpenOne(con, a, "1001.1");
                // The second open queues no sign_in, so the session from the first open must carry
                // over. action_2 is the picker button that the assertions below show opens
                // read-only.
                a.On("file_picker", "documents=1002.1", "action_2");
                var opened = con.OnOpen(ItemId.ID_IMOPEN);
                a.Verify();
                Document ro = opened.Single();

                Assert.Equal(OpenMode.OPEN_READWRITE, rw.OpenMode);
                Assert.Equal("memo", File.ReadAllText(rw.LocalFileName));
                JToken p = Profile(srv.Url, memo);
                Assert.Equal("jdoe", (string)p["in_use_by"]);
                // The checkout records the connector's local file as its path.
                Assert.Equal(rw.LocalFileName, (string)p["checkout_path"]);
                Assert.Equal(OpenMode.OPEN_READONLY, ro.OpenMode);
                Assert.Equal("note", File.ReadAllText(ro.LocalFileName));
                // The read-only title carries the number and version and the read-only postfix.
                Assert.Equal("Note(1002.1) " + Resources.ReadOnlyPostfix, ro.Title);
                Assert.False((bool)Profile(srv.Url, note)["is_checked_out"]);
            }
        }

        [Fact]
        public void SaveAs_replaces_the_original_adds_a_version_and_a_new_document()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (Connector con = NewConnector(host))
            {
                string memo = Upload(srv.Url, "Memo.pdf", "memo");
                SaveList(srv.Url);
                string file = OpenOne(con, a, "1001.1").LocalFileName;

                // Each save writes new text first, so the downloaded content shows which save
                // reached the server.
                File.WriteAllText(file, "replaced");
                a.On("SaveAsOptionsDlg", "replace_original=true", "ok");
                Assert.Equal(memo, Save(con, a, file).DocID);
                Assert.Equal("replaced", Content(srv.Url, memo));

                File.WriteAllText(file, "version 2");
                a.On("SaveAsOptionsDlg", "new_version=true", "ok").On("new_version_picker", "ok");
                // The version is the highest version of 1001 plus one. The original version is no
                // longer checked out afterwards.
                Assert.Equal("DEMO!1001.2", Save(con, a, file).DocID);
                Assert.Equal("version 2", Content(srv.Url, "DEMO!1001.2"));
                Assert.False((bool)Profile(srv.Url, memo)["is_checked_out"]);

                // A file never opened from the server has no profile, so saving it asks for a
                // folder and gets the next number, 1002. The name comes from the file name without
                // its extension.
                string draft = TempFile("Draft.pdf", "draft");
                a.On("new_profile_picker", "folders=Contracts", "action_1");
                Assert.Equal("DEMO!1002.1", Save(con, a, draft).DocID);
                Assert.Equal("draft", Content(srv.Url, "DEMO!1002.1"));
                Assert.Equal("Draft", (string)Profile(srv.Url, "DEMO!1002.1")["name"]);
            }
        }

        // Mono's WebBrowser shows no page (Navigate does nothing), so the test reads the address the dialog navigates to.
        [Fact]
        public void DocumentProperties_shows_the_servers_properties_page_of_the_document()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (Connector con = NewConnector(host))
            {
                string memo = Upload(srv.Url, "Memo.pdf", "memo");
                SaveList(srv.Url);
                string file = OpenOne(con, a, "1001.1").LocalFileName;
                string title = null;
                Uri page = null;
                // The step reads the title and the private dialogURI through reflection. It then
                // closes the dialog itself, which ends the modal loop so OnMenuItem returns. If
                // the dialog never appears, Verify fails before page is used.
                a.On("DocPropertiesDlg", f =>
                {
                    title = f.Text;
                    page = (Uri)f.GetType().GetProperty("dialogURI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f);
                    f.Close();
                });
                con.OnMenuItem(ItemId.ID_IMPROPS, file);
                a.Verify();
                Assert.Equal(Resources.MenuDocProps, title);
                // The expected address is the server URL, the properties path, and the id of the
                // memo.
                Assert.Equal(srv.Url + "/dialogs/document-properties/?protocol=postmessage&id=" + memo, page.OriginalString);
            }
        }

        [Fact]
        public void Close_checks_the_document_in_and_removes_the_local_copy()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (Connector con = NewConnector(host))
            {
                string memo = Upload(srv.Url, "Memo.pdf", "memo");
                SaveList(srv.Url);
                string file = OpenOne(con, a, "1001.1").LocalFileName;
                Assert.True((bool)Profile(srv.Url, memo)["is_checked_out"]);
                // No dialogs are queued, so any dialog the close shows is cancelled after the
                // answerer's timeout and reported by Verify.
                con.Close(file, DMSConnector.CloseReason.CLOSE_NORMAL);
                a.Verify();
                Assert.False((bool)Profile(srv.Url, memo)["is_checked_out"]);
                Assert.False(File.Exists(file));
            }
        }

        // ---- helpers ----

        private static readonly TraceSource_decorated log_ = new TraceSource_decorated("Tests");
        private static readonly string app_data_ = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// These paths are the files Reset deletes.
        /// </summary>
        private static readonly string office_list_ = app_data_ + "\\imanage\\work\\configs\\user\\iManWork.config";
        private static readonly string ini_ = Path.Combine(app_data_, "iManage10", "connector.ini");

        /// <summary>A started document server on a free loopback port; no saved list, ini or working files are left.</summary>
        private static DocServer.Server StartServer()
        {
            // Reset runs before every server start, so each test begins without a saved list, ini,
            // office list or working folder.
            Reset();
            var srv = new DocServer.Server(FreePort(), "both");
            srv.Start();
            return srv;
        }

        /// <summary>
        /// Removes the saved server list, the ini, the office server list and the working folder, and puts the settings
        /// back to their defaults (a settings Save under Mono writes empty values for the settings it did not change).
        /// </summary>
        private static void Reset()
        {
            Settings.Default.Reset();
            File.Delete(imanage_globals.get_connections_dat().Item1);
            File.Delete(ini_);
            File.Delete(office_list_);
            if (Directory.Exists(working_folder.get_base_folder()))
                Directory.Delete(working_folder.get_base_folder(), true);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port. Its number is read, then the listener is
            // stopped so the server can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The connector as the example host makes it, owned by the host window.</summary>
        private static Connector NewConnector(Form host)
        {
            // Showing the host creates its window, so Handle is a real owner for the connector's
            // dialogs.
            host.Show();
            return new Connector { ParentWindowToGet = host.Handle };
        }

        private static server_collection Collection()
        {
            var sh = new server_handler(log_);
            // The collection and its UI_Impl share one server_handler.
            return new server_collection(log_, new UI_Impl(sh, log_, false), sh);
        }

        /// <summary>Saves a server list of this server as the default.</summary>
        private static void SaveList(string url)
        {
            // The list holds one server marked default, with OAuth2 and the credential cache
            // turned off. The first open then answers a sign_in dialog.
            File.WriteAllText(imanage_globals.get_connections_dat().Item1, "<iManage_server_connections version=\"2\"><server default=\"true\" "
                + "use_oauth2=\"false\" use_credential_cache=\"false\">" + url + "</server></iManage_server_connections>");
        }

        /// <summary>Signs in and opens one document read-write through the connector.</summary>
        private static Document OpenOne(Connector con, DialogAnswerer a, string number)
        {
            // The picker's list entry is chosen by containment, so "1001.1" selects the entry
            // whose text contains it. action_1 is the button that opens read-write.
            a.On("sign_in", jdoe_).On("file_picker", "documents=" + number, "action_1");
            var opened = con.OnOpen(ItemId.ID_IMOPEN);
            // Verifying here makes a missing or unexpected dialog fail at the open, not at a later
            // step.
            a.Verify();
            return opened.Single();
        }

        private static Document Save(Connector con, DialogAnswerer a, string file)
        {
            // The caller queues the save dialogs before this call, since OnSave blocks in them.
            Document saved = con.OnSave(ItemId.ID_IMSAVEAS, file);
            a.Verify();
            Assert.NotNull(saved);
            return saved;
        }

        private static string TempFile(string name, string content)
        {
            // CreateDirectory also succeeds when the folder exists. A second file with the same
            // name overwrites the first.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "connector-tests")).FullName, name);
            File.WriteAllText(file, content);
            return file;
        }

        /// <summary>Uploads a new document as jdoe into DEMO!F1 through a signed-in test_server; returns its id.</summary>
        private static string Upload(string url, string name, string content)
        {
            server_handler sh;
            // The upload uses its own server_handler and session, separate from the connector
            // under test.
            CServer server = SignIn(url, "jdoe", "secret", out sh);
            // The profile names the document after the file without its extension, with class DOC
            // in library DEMO.
            var pp = new PickedProfile("{\"name\":\"" + Path.GetFileNameWithoutExtension(name) + "\",\"class\":\"DOC\",\"database\":\"DEMO\"}", null, null);
            // The returned ID is the full id, for example DEMO!1001.1 for the first upload.
            return sh.UploadFile(TempFile(name, content), server, pp, "DEMO!F1", SAVEASOPTION.SA_NEWDOCUMENT).ID;
        }

        private static CServer SignIn(string url, string user, string password, out server_handler sh)
        {
            sh = new server_handler(log_);
            var server = new test_server(url, null, sh);
            sh.connect_with_usercred(server, user, password);
            return server;
        }

        /// <summary>GET {url}/api/v1{path} as jdoe: the answer's bytes.</summary>
        private static byte[] Fetch(string url, string path)
        {
            using (var wc = new WebClient())
            {
                // Every fetch logs in anew with a PUT and sends the returned token in the
                // X-Auth-Token header of the GET.
                string login = wc.UploadString(url + "/api/v1/session/login", "PUT", "{\"user_id\":\"jdoe\",\"password\":\"secret\"}");
                wc.Headers["X-Auth-Token"] = (string)JObject.Parse(login)["X-Auth-Token"];
                return wc.DownloadData(url + "/api/v1" + path);
            }
        }

        private static JToken Profile(string url, string id)
        {
            // The profile is the data member of the document's JSON. The id may name a version, as
            // in DEMO!1001.2.
            return JObject.Parse(Encoding.UTF8.GetString(Fetch(url, "/documents/" + id)))["data"];
        }

        private static string Content(string url, string id)
        {
            // The download is decoded as UTF-8, which matches the File.WriteAllText default used
            // to write the originals.
            return Encoding.UTF8.GetString(Fetch(url, "/documents/" + id + "/download"));
        }
    }
}
