/*
 * Tests of a document-management connector's rules and error paths, each run against a local
 * DocServer.Server or a bare HttpListener on a free port. Tests sign in through server_handler,
 * upload documents and then check what server_collection, working_folder, Document, server_handler
 * and UI_Impl report. Dialog answers are scripted on a DialogAnswerer before the call that raises
 * the dialogs, and Verify is called afterwards to check that each scripted answer was used. Server
 * lists persist through the connections file between separate server_collection instances. The
 * Opened and Operations helpers at the end set up documents and summarise permissions.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using DmsNetCommon;
using DMSConnector;
using iManage.Work.Tools.Host;
using iManage10;
using iManage10.Properties;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The rules and error paths the jobs rest on.
    /// </summary>
    public partial class ConnectorTests
    {
        /// <summary>
        /// Profile of DEMO document 1001, version 2. The stale-profile test reuses it by replacing
        /// "1001.2" in the id, which leaves the document_number and version fields as they are.
        /// </summary>
        private const string memo_profile_ = "{\"id\":\"DEMO!1001.2\",\"document_number\":1001,\"version\":2,\"database\":\"DEMO\",\"name\":\"Memo\",\"extension\":\"pdf\",\"workspace_name\":\"Matters\"}";

        /// <summary>
        /// Four server shapes. In the cases shown, the V2 schema is chosen exactly when V2 is among
        /// the versions read, and an answer with only data.auth_status counts as V1.
        /// </summary>
        [Theory]
        [InlineData("v1", "V1", typeof(V1_schema))]
        [InlineData("both", "V1 V2", typeof(V2_schema))]
        [InlineData("auth_status", "V1", typeof(V1_schema))]
        [InlineData("chunked", "V1 V2", typeof(V2_schema))]
        public void ServerIdentifier_reads_the_versions_and_picks_the_schema(string versions, string expected, Type schema)
        {
            using (var srv = new DocServer.Server(FreePort(), versions))
            using (var listener = new HttpListener())
            {
                string url = srv.Url;
                // The listener cases never start srv and only borrow its Url, so the HttpListener
                // can take that port.
                if (versions == "v1" || versions == "both")
                    srv.Start();
                else
                {
                    // An older server: its /api answer has no version list, only data.auth_status. Or a server that
                    // sends its answer chunked, without a length.
                    listener.Prefixes.Add(url + "/");
                    listener.Start();
                    // Every request gets the same body. The loop ends only when the listener is
                    // disposed at the end of the using block, which makes GetContext throw.
                    Task.Run(() =>
                    {
                        byte[] answer = Encoding.UTF8.GetBytes(versions == "chunked"
                            ? "{\"data\":{\"versions\":[{\"name\":\"v1\"},{\"name\":\"v2\"}]}}" : "{\"data\":{\"auth_status\":\"ok\"}}");
                        while (true)
                        {
                            HttpListenerContext c = listener.GetContext();
                            // With SendChunked no Content-Length is sent, so the client must read
                            // the body to the end of the stream rather than by length.
                            if (versions == "chunked")
                                c.Response.SendChunked = true;
                            else
                                c.Response.ContentLength64 = answer.Length;
                            c.Response.OutputStream.Write(answer, 0, answer.Length);
                            // Closing the response is what completes each answer. Without it the
                            // client would wait for more data.
                            c.Response.Close();
                        }
                    });
                }
                // The versions are sorted before joining, so the server's list order does not
                // matter: v2 then v1 still gives "V1 V2".
                Assert.Equal(expected, string.Join(" ", server_identifier.get_versions(url, log_).OrderBy(v => v)));
                Assert.IsType(schema, server_identifier.get_schema(url, log_));
            }
        }

        [Fact]
        public void ServerCollection_reads_back_the_written_list_with_its_default_but_not_a_list_without_version()
        {
            using (var srv = StartServer())
            {
                // This is the same server under a second host name, so the collection holds two
                // entries that differ only by host.
                string other = srv.Url.Replace("127.0.0.1", "localhost");
                // Disposing the collection writes the list to disk. The second collection then
                // reads it back from that file.
                using (server_collection st = Collection())
                {
                    // The trailing slash is passed here, but the later check expects srv.Url
                    // without it, so the stored Url is trimmed. The assertions show that the
                    // fourth argument sets Use_Oauth2 and the fifth sets Use_CredCache.
                    st.add_server(null, null, srv.Url + "/", false, true);
                    st.add_server(null, null, other, true, false);
                    // The mixed-case "LocalHost" still selects the localhost entry, so
                    // default-server lookup by host ignores case.
                    st.set_default_server("LocalHost");
                }
                // Item1 is the path of the connections file, which the steps below rewrite in
                // place.
                string list = imanage_globals.get_connections_dat().Item1;
                using (server_collection st = Collection())
                {
                    Assert.Equal(2, st.count());
                    Assert.Equal(other, st.get_default_server().Url);
                    Assert.True(st.get_server("localhost").Use_Oauth2 && !st.get_server("localhost").Use_CredCache);
                    Assert.True(st.get_server("127.0.0.1").Use_CredCache && !st.get_server("127.0.0.1").Use_Oauth2);
                    Assert.Equal(srv.Url, st.get_server("127.0.0.1").Url);
                }
                // A malformed entry is skipped; the servers after it still load.
                File.WriteAllText(list, File.ReadAllText(list).Replace("<server ", "<server>not a url</server><server "));
                // A bogus server element inserted before the first real one is skipped, and both
                // real servers still load.
                using (server_collection st = Collection())
                    Assert.Equal(2, st.count());
                // Once the version="2" attribute is removed, the whole list is rejected and no
                // servers load.
                File.WriteAllText(list, File.ReadAllText(list).Replace(" version=\"2\"", ""));
                using (server_collection st = Collection())
                    Assert.Equal(0, st.count());
            }
        }

        [Fact]
        public void ServerCollection_delete_server_moves_or_clears_the_default()
        {
            using (var srv = StartServer())
            using (server_collection st = Collection())
            {
                st.add_server(null, null, srv.Url, false, false);
                st.add_server(null, null, srv.Url.Replace("127.0.0.1", "localhost"), false, false);
                st.set_default_server("127.0.0.1");
                // Deleting the default server makes the remaining server the default.
                st.delete_server("127.0.0.1");
                Assert.Equal("localhost", st.get_default_server().Host);
                st.delete_server("localhost");
                // Deleting the last server leaves an empty collection.
                Assert.Equal(0, st.count());
                st.add_server(null, null, srv.Url, false, false);
                // The first server added to an empty collection becomes the default.
                Assert.Equal("127.0.0.1", st.get_default_server().Host);
            }
        }

        [Fact]
        public void ServerCollection_imports_the_office_servers_when_there_is_no_list()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (NewConnector(host))
            {
                // The user config folder must exist before the office server list can be written
                // into it.
                Directory.CreateDirectory(app_data_ + "\\imanage\\work\\configs\\user");
                // The URL is padded with spaces and ends in a slash, and the assertion below
                // expects srv.Url, so both are trimmed on import.
                File.WriteAllText(office_list_, "<config><servers><url> " + srv.Url + "/ </url></servers></config>");
                // Yes is the scripted answer to the import prompt. The prompt appears while the
                // collection is being built, before Verify runs.
                a.Box(DialogResult.Yes);
                using (server_collection st = Collection())
                {
                    int count = st.count();
                    a.Verify();
                    Assert.Equal(1, count);
                    Assert.Equal(Resources.MsgImportOfficeServers, a.Boxes.Single());
                    CServer s = st.get_default_server();
                    Assert.Equal(srv.Url, s.Url);
                    // An imported office server gets both OAuth2 and the credential cache turned
                    // on.
                    Assert.True(s.Use_Oauth2 && s.Use_CredCache);
                }
            }
        }

        [Fact]
        public void WorkingFolder_renames_reserved_and_invalid_names_and_avoids_another_databases_folder()
        {
            // Reset clears earlier working folders, so the paths below are the first ones handed
            // out.
            Reset();
            string base_folder = working_folder.get_base_folder();
            // The workspace "CON" is a reserved Windows device name, so its folder becomes
            // "WS_CON". Files are named name(number.version).extension.
            Assert.Equal(base_folder + "\\WS_CON\\Memo(1001.1).pdf", working_folder.get_new_localfilename(log_, "DEMO", "CON", "Memo", "pdf", "1001", "1"));
            // A name made only of characters that Windows forbids is replaced by a GUID, which is
            // checked by parsing the 36 characters after the last backslash.
            string odd = working_folder.get_new_localfilename(log_, "DEMO", "Matters", "<>:?*", "pdf", "1001", "1");
            Guid guid;
            Assert.StartsWith(base_folder + "\\Matters\\", odd);
            Assert.True(Guid.TryParse(odd.Substring(odd.LastIndexOf('\\') + 1, 36), out guid), odd);
            Assert.EndsWith("(1001.1).pdf", odd);
            // The desktop.ini profile says the Matters folder belongs to database OTHER. A DEMO
            // document therefore goes to "Matters(DEMO)" instead.
            File.WriteAllText(base_folder + "\\Matters\\desktop.ini", "[imanage.prf]\nprf={\"workspace_profile\":{\"database\":\"OTHER\"}}\n");
            Assert.Equal(base_folder + "\\Matters(DEMO)\\Memo(1001.1).pdf", working_folder.get_new_localfilename(log_, "DEMO", "Matters", "Memo", "pdf", "1001", "1"));
        }

        [Fact]
        public void Document_title_with_or_without_the_number_and_the_read_only_postfix()
        {
            var pf = new PickedProfile(memo_profile_, null, null);
            CServer server = new test_server("http://127.0.0.1:1", null, new server_handler(log_));
            // With the fourth argument true, the title includes the number and database: "#1001v2
            // <DEMO> - Memo".
            Assert.Equal("#1001v2 <DEMO> - Memo", new Document(log_, server, pf, true, OpenMode.OPEN_READWRITE).Title);
            string file = TempFile("Memo(1001.2).pdf", "memo");
            var doc = new Document(log_, server, DOCSTATE.OPENED, pf, false, OpenMode.OPEN_NONE, file);
            // Without the number, the title is the local file name without its extension.
            Assert.Equal("Memo(1001.2)", doc.Title);
            new FileInfo(file).IsReadOnly = true;
            // The read-only postfix appears after the file attribute changes, so the title is
            // worked out on each read rather than stored.
            Assert.Equal("Memo(1001.2) " + Resources.ReadOnlyPostfix, doc.Title);
            File.Delete(file);
        }

        [Fact]
        public void Document_open_never_lowers_read_write_and_close_removes_the_files_unless_LocalSaveNoConn()
        {
            var pf = new PickedProfile(memo_profile_, null, null);
            CServer server = new test_server("http://127.0.0.1:1", null, new server_handler(log_));
            var doc = new Document(log_, server, pf, false, OpenMode.OPEN_READWRITE);
            string file = TempFile("Memo(1001.2).pdf", "memo");
            doc.Open(log_, OpenMode.OPEN_READWRITE, file);
            // Reopening read-only with no file keeps the stronger READWRITE mode and the earlier
            // local file.
            doc.Open(log_, OpenMode.OPEN_READONLY, null);
            Assert.Equal(OpenMode.OPEN_READWRITE, doc.OpenMode);
            Assert.Equal(file, doc.LocalFileName);
            // Close deletes the local file of a normal document.
            doc.Close();
            Assert.False(File.Exists(file));

            file = TempFile("Memo(1001.2).pdf", "memo");
            // When LocalSaveNoConn is set, Close leaves the local file in place, so the test
            // deletes it itself.
            var kept = new Document(log_, server, DOCSTATE.OPENED, pf, false, OpenMode.OPEN_READWRITE, file) { LocalSaveNoConn = true };
            kept.Close();
            Assert.True(File.Exists(file));
            File.Delete(file);
        }

        [Fact]
        public void ServerHandler_reads_types_trustees_and_the_parent_folder()
        {
            using (var srv = StartServer())
            {
                server_handler sh;
                CServer server = SignIn(srv.Url, "jdoe", "secret", out sh);
                var types = sh.get_types(server);
                // Type keys are lower-case extensions with a leading dot, and each value is
                // "description|code".
                Assert.Equal(new[] { ".docx", ".pdf", ".txt" }, types.Keys.OrderBy(k => k));
                Assert.Equal("Adobe Acrobat|ACROBAT", types[".pdf"]);
                // Looking up ".DOCX" still finds the ".docx" type, so the lookup ignores case.
                Assert.Equal("Word|WORDX", server.get_type(".DOCX"));
                Assert.Equal("jdoe", (string)JArray.Parse(sh.get_trustees(server, "DEMO", "DEMO!F1", "user")).Single()["id"]);
                Assert.Equal("staff", (string)JArray.Parse(sh.get_trustees(server, "DEMO", "DEMO!F1", "group")).Single()["id"]);
                string memo = Upload(srv.Url, "Memo.pdf", "memo");
                // Upload places documents in folder DEMO!F1, which is reported back here as the
                // parent.
                Assert.Equal("DEMO!F1", sh.get_doc_parent(server, server.CustomerID, "DEMO", memo));
                server.disconnect();
                // After disconnect, the parent lookup returns an empty string instead of throwing.
                Assert.Equal("", sh.get_doc_parent(server, server.CustomerID, "DEMO", memo));
            }
        }

        [Fact]
        public void ServerHandler_tells_who_checked_out_and_the_operations_allowed()
        {
            using (var srv = StartServer())
            {
                string memo = Upload(srv.Url, "Memo.pdf", "memo");
                server_handler sh, anna_sh;
                Document doc = Opened(SignIn(srv.Url, "jdoe", "secret", out sh), srv.Url, memo, "mine.pdf");
                Document annas = Opened(SignIn(srv.Url, "asmith", "secret2", out anna_sh), srv.Url, memo, "annas.pdf");
                // A document that is only opened is not checked out, so nobody is reported.
                Assert.Equal("", sh.WhoCheckOuted(doc));
                // UndoCheckout succeeds even when there is no checkout to undo.
                Assert.True(sh.UndoCheckout(doc));
                // The order is CanLock, CanUndoCheckout, CanCreateNewVersion, CanReplaceOriginal.
                Assert.Equal("True False True False", Operations(sh, doc));

                Assert.True(sh.DownloadAndCheckout(doc));
                // Once jdoe checks the document out, the second user's handler reports jdoe as the
                // holder and every operation is refused for that user.
                Assert.Equal("jdoe", anna_sh.WhoCheckOuted(annas));
                Assert.True(sh.is_it_mine(doc));
                Assert.False(anna_sh.is_it_mine(annas));
                Assert.Equal("True True True True", Operations(sh, doc));
                Assert.Equal("False False False False", Operations(anna_sh, annas));
            }
        }

        [Fact]
        public void ServerHandler_finds_the_latest_version_checks_up_to_date_relates_and_deletes()
        {
            using (var srv = StartServer())
            {
                string memo = Upload(srv.Url, "Memo.pdf", "memo");
                server_handler sh;
                CServer server = SignIn(srv.Url, "jdoe", "secret", out sh);
                Document doc = Opened(server, srv.Url, memo, "memo.pdf");
                // Saving as a new version of 1001.1 yields id DEMO!1001.2.
                string v2 = sh.UploadFile(TempFile("Memo.pdf", "v2"), server, doc.Profile, memo, SAVEASOPTION.SA_NEWVERSION).ID;
                Assert.Equal("DEMO!1001.2", v2);
                Assert.Equal(v2, sh.GetLatestVersionOfDoc(server, "DEMO", memo));

                Assert.True(sh.IsDocUpToDate(doc));
                // An older version id with an edit date in 2000 is not up to date against the
                // server's copy.
                JObject stale = JObject.Parse(memo_profile_.Replace("1001.2", "1001.1"));
                stale["edit_date"] = "2000-01-01T00:00:00Z";
                Assert.False(sh.IsDocUpToDate(new Document(log_, server, new PickedProfile(stale), false, OpenMode.OPEN_NONE)));

                sh.set_related(doc, v2);
                // set_related records v2 in the "related" list of memo's profile on the server.
                Assert.Equal(v2, (string)Profile(srv.Url, memo)["related"].Single());

                sh.DocDelete(Opened(server, srv.Url, v2, "v2.pdf"));
                // After v2 is deleted, the latest version falls back to memo, and fetching v2's
                // profile answers 404.
                Assert.Equal(memo, sh.GetLatestVersionOfDoc(server, "DEMO", memo));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)Assert.Throws<WebException>(() => Profile(srv.Url, v2)).Response).StatusCode);
            }
        }

        [Fact]
        public void ServerHandler_refuses_to_upload_a_profile_that_is_not_ASCII_to_a_server_without_unicode()
        {
            using (var srv = StartServer())
            {
                server_handler sh;
                CServer server = SignIn(srv.Url, "jdoe", "secret", out sh);
                var pp = new PickedProfile("{\"name\":\"Caf\u00e9\",\"class\":\"DOC\",\"database\":\"DEMO\"}", null, null);
                // The name "Café" is not ASCII. UploadFile returns null and nothing reaches the
                // server, so the documents list stays empty.
                Assert.Null(sh.UploadFile(TempFile("Cafe.pdf", "x"), server, pp, "DEMO!F1", SAVEASOPTION.SA_NEWDOCUMENT));
                Assert.Empty(JObject.Parse(Encoding.UTF8.GetString(Fetch(srv.Url, "/documents")))["data"]);
            }
        }

        [Fact]
        public void TryConnect_answers_cancel_for_a_cancelled_sign_in_and_shows_json_and_url_errors()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (NewConnector(host))
            {
                var ui = new UI_Impl(new server_handler(log_), log_, false);
                // Cancelling the sign-in dialog gives Cancel with no message box.
                a.On("sign_in", "cancel");
                Assert.Equal(DialogResult.Cancel, ui.try_connect(session_factory.session_creator(srv.Url, false, false)));
                a.Verify();
                Assert.Empty(a.Boxes);

                // A wrong password raises a box whose text is the server message plus its code.
                // try_connect returns whichever button answered that box.
                a.On("sign_in", "user_id=jdoe", "password=wrong", "ok").Box(DialogResult.Retry);
                Assert.Equal(DialogResult.Retry, ui.try_connect(session_factory.session_creator(srv.Url, false, false)));
                a.Verify();
                Assert.Equal("Invalid user name or password.\nNFM_ERROR_LOGIN", a.Boxes.Single());

                // Nobody answers at this URL: the box shows the session's own error text.
                IWHostSession2 nowhere = session_factory.session_creator("http://127.0.0.1:" + FreePort(), false, false);
                // With nothing listening on the port, the session sets LastErrorCode to -1, and
                // its LastError is shown as the last box.
                a.On("sign_in", jdoe_).Box(DialogResult.Cancel);
                Assert.Equal(DialogResult.Cancel, ui.try_connect(nowhere));
                a.Verify();
                Assert.Equal(-1, nowhere.LastErrorCode);
                Assert.Equal(nowhere.LastError, a.Boxes.Last());

                // No server: there is no session to sign in to, the box tells so and no session comes back.
                a.Box(DialogResult.OK);
                // A null server gets an OK box and no session.
                Assert.Null(ui.CreateSession(null));
                a.Verify();
            }
        }

        [Fact]
        public void PickFiles_offers_the_type_filters_of_the_ini_and_hands_the_sessions_back_when_cancelled()
        {
            using (var srv = StartServer())
            using (var host = new Form())
            using (var a = new DialogAnswerer())
            using (NewConnector(host))
            {
                Upload(srv.Url, "Memo.pdf", "memo");
                string notes = Upload(srv.Url, "Notes.txt", "notes");
                // PDFOpenFilter lists name;pattern pairs. "Text;txt;All;*" gives the filters Text
                // and All, and Text is selected first.
                File.WriteAllText(ini_, "[Settings]\nPDFOpenFilter=Text;txt;All;*\n");
                var sh = new server_handler(log_);
                var ui = new UI_Impl(sh, log_, false);
                using (var st = new server_collection(log_, ui, sh))
                {
                    st.add_server(ui, sh, srv.Url, false, false);
                    st.add_server(ui, sh, srv.Url.Replace("127.0.0.1", "localhost"), false, false);
                    st.set_default_server("127.0.0.1");
                    a.On("sign_in", jdoe_).On("file_picker", f =>
                    {
                        var filter = DialogAnswerer.Find<ComboBox>(f, "type_filter");
                        Assert.Equal("Text All", string.Join(" ", filter.Items.Cast<object>()));
                        Assert.Equal("Text", filter.Text);
                        // Only the .txt upload passes the Text filter. Its list entry reads
                        // "1002.1 Notes (ANSI)".
                        Assert.Equal("1002.1 Notes (ANSI)", DialogAnswerer.Find<ListBox>(f, "documents").Items.Cast<object>().Single().ToString());
                        // This selects Notes and presses the first action button, so the picker
                        // returns that document.
                        DialogAnswerer.Fill(f, "documents=1002.1", "action_1");
                    });
                    bool read_only;
                    var picked = ui.PickFiles(st, true, true, false, out read_only);
                    a.Verify();
                    Assert.Equal(notes, picked.Single().ID);

                    // Signed in to the other server inside the picker, then cancelled: the server still learns its customer.
                    a.On("file_picker", "sessions=localhost", "cancel").On("sign_in", jdoe_);
                    // Cancelling returns an empty list. Signing in to localhost inside the picker
                    // still stores its CustomerID on the collection's server.
                    Assert.Empty(ui.PickFiles(st, true, true, false, out read_only));
                    a.Verify();
                    Assert.NotNull(st.get_server("localhost").CustomerID);
                }
            }
        }

        // ---- helpers ----

        /// <summary>A document of the server as the signed-in server sees it, opened read-write to a local file.</summary>
        private static Document Opened(CServer server, string url, string id, string file)
        {
            // The profile is read from the server, so the document matches what the server holds
            // for that id.
            var doc = new Document(log_, server, new PickedProfile(Profile(url, id).ToString(), null, null), false, OpenMode.OPEN_READWRITE);
            // An empty temp file is enough to stand as the local copy for read-write opening.
            doc.Open(log_, OpenMode.OPEN_READWRITE, TempFile(file, ""));
            return doc;
        }

        private static string Operations(server_handler sh, Document doc)
        {
            // The four permission answers are joined in a fixed order, so tests can compare them
            // as one string like "True False True False".
            return string.Join(" ", sh.CanLock(doc), sh.CanUndoCheckout(doc), sh.CanCreateNewVersion(doc), sh.CanReplaceOriginal(doc));
        }
    }
}
