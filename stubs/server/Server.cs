// Stand-in for the document-management REST server: an HttpListener on loopback that serves the REST
// contract (login, /api, users, documents, folders, checkouts, versions, security, types, config and the
// document properties page) from the in-memory Store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DocServer
{
    public class Server : IDisposable
    {
        private class Req
        {
            public HttpListenerRequest Http;
            public User User;
            public byte[] Body;
            public Match M;
            public JObject Json { get { return Body.Length == 0 ? new JObject() : Store.ParseJson(Encoding.UTF8.GetString(Body)); } }
        }

        private class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            public byte[] Bytes = new byte[0];
        }

        private class HttpError : Exception
        {
            public int Status; public string Code;
            public HttpError(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        private delegate Reply Handler(Req r);

        private class Route
        {
            public string Method; public Regex Path; public Handler Run;
        }

        private readonly int port_;
        private readonly string versions_;
        private readonly Store store_;
        private readonly List<Route> routes_ = new List<Route>();
        private HttpListener listener_;
        private Thread thread_;

        public Server(int port, string versions = "both", string seedFile = null)
        {
            port_ = port;
            versions_ = versions ?? "both";
            store_ = new Store(seedFile ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json"));

            Add("GET", "/users/me", r => Ok(new JObject { ["user_id"] = r.User.Id, ["full_name"] = r.User.FullName, ["preferred_library"] = r.User.PreferredLibrary }));
            Add("GET", "/documents", r => Ok(new JArray(store_.Docs.OrderBy(d => d.Number).ThenBy(d => d.Version).Select(d => store_.ProfileOf(d)))));
            Add("GET", "/folders", r => Ok(new JArray(store_.Folders.Select(f => new JObject
                { ["id"] = f.Id, ["name"] = f.Name, ["workspace_id"] = f.WorkspaceId, ["workspace_name"] = f.WorkspaceName, ["database"] = store_.Library }))));
            Add("GET", "/system/config", r => Ok(store_.Config));
            Add("GET", "/types", Types);
            Add("GET", "/documents/{id}", r => Ok(store_.ProfileOf(DocOf(r))));
            Add("DELETE", "/documents/{id}", DeleteDoc);
            Add("GET", "/documents/{id}/checkout", CheckoutInfo);
            Add("POST", "/documents/{id}/checkout", r => Checkout(r, true));
            Add("GET", "/documents/{id}/operations", DocOperations);
            Add("POST", "/documents/{id}/lock", r => Checkout(r, false));
            Add("DELETE", "/documents/{id}/lock", Unlock);
            Add("POST", "/documents/{id}/versions", NewVersion);
            Add("GET", "/documents/{id}/versions/latest", r => Ok(store_.ProfileOf(store_.Latest(DocOf(r).Number))));
            Add("GET", "/documents/{id}/download", r => FileReply(DocOf(r).Content));
            Add("PUT", "/documents/{id}/file", ReplaceFile);
            Add("GET", "/documents/{id}/security", r => Ok(DocOf(r).Security));
            Add("GET", "/documents/{id}/path", DocPath);
            Add("POST", "/documents/{id}/related-documents", Relate);
            Add("GET", "/folders/{id}/operations", r => Ok(new JObject { ["add_content"] = Store.CanWrite(FolderOf(r).Security, r.User) }));
            Add("GET", "/folders/{id}/security", r => Ok(FolderOf(r).Security));
            Add("POST", "/folders/{id}/documents", NewDocument);
        }

        public string Url { get { return "http://127.0.0.1:" + port_; } }

        public void Start()
        {
            listener_ = new HttpListener();
            listener_.Prefixes.Add("http://127.0.0.1:" + port_ + "/");
            listener_.Prefixes.Add("http://localhost:" + port_ + "/");
            listener_.Start();
            thread_ = new Thread(Loop) { IsBackground = true, Name = "DocServer" };
            thread_.Start();
        }

        public void Dispose()
        {
            if (listener_ == null) return;
            HttpListener l = listener_;
            listener_ = null;
            l.Stop();
            l.Close();
        }

        private void Loop()
        {
            while (true)
            {
                HttpListener l = listener_;
                if (l == null) return;
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
            }
        }

        private void Add(string method, string path, Handler run)
        {
            routes_.Add(new Route { Method = method, Path = new Regex("^" + path.Replace("{id}", "(?<id>[^/]+)") + "$"), Run = run });
        }

        private void Serve(HttpListenerContext ctx)
        {
            Reply reply;
            try
            {
                Req r = new Req { Http = ctx.Request };
                using (MemoryStream ms = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(ms);
                    r.Body = ms.ToArray();
                }
                lock (store_)
                    reply = Dispatch(r);
            }
            catch (HttpError e) { reply = Error(e.Status, e.Code, e.Message); }
            catch (Exception e) { reply = Error(500, "NFM_ERROR_SERVER", e.Message); }
            try
            {
                HttpListenerResponse resp = ctx.Response;
                resp.StatusCode = reply.Status;
                resp.ContentType = reply.ContentType;
                resp.ContentLength64 = reply.Bytes.Length;
                resp.OutputStream.Write(reply.Bytes, 0, reply.Bytes.Length);
                resp.OutputStream.Close();
                resp.Close();
            }
            catch (Exception) { /* the client went away */ }
        }

        private Reply Dispatch(Req r)
        {
            string path = Uri.UnescapeDataString(r.Http.RawUrl.Split('?')[0]);
            string method = r.Http.HttpMethod;
            r.User = store_.ByToken(TokenOf(r.Http));

            if (method == "GET" && path == "/api") return ApiInfo(r);
            if (method == "PUT" && path == "/api/v1/session/login") return Login(r);
            if (method == "GET" && path.TrimEnd('/') == "/dialogs/document-properties") return PropertiesPage(r);

            Match m = Regex.Match(path, "^/api/v2/customers/(?<c>[^/]+)(?<lib>/libraries/(?<l>[^/]+))?(?<rest>/.*)$");
            string rest;
            if (m.Success)
            {
                if (m.Groups["c"].Value != store_.CustomerId || (m.Groups["lib"].Success && m.Groups["l"].Value != store_.Library))
                    throw NotFound("Unknown customer or library.");
                rest = m.Groups["rest"].Value;
                if (!m.Groups["lib"].Success && rest != "/system/config") throw NotFound("Unknown path: " + path);
            }
            else if (path.StartsWith("/api/v1/")) rest = path.Substring("/api/v1".Length);
            else throw NotFound("Unknown path: " + path);

            foreach (Route route in routes_)
            {
                if (route.Method != method) continue;
                Match rm = route.Path.Match(rest);
                if (!rm.Success) continue;
                RequireUser(r);
                r.M = rm;
                return route.Run(r);
            }
            throw NotFound("Unknown path: " + path);
        }

        // ---- helpers ----

        private static string TokenOf(HttpListenerRequest http)
        {
            string t = http.Headers["X-Auth-Token"];
            if (!string.IsNullOrEmpty(t)) return t;
            Cookie c = http.Cookies["X-Auth-Token"];
            if (c != null) return c.Value;
            Match m = Regex.Match(http.Headers["Cookie"] ?? "", "X-Auth-Token=([^;\\s]+)");
            return m.Success ? m.Groups[1].Value : null;
        }

        private static void RequireUser(Req r)
        {
            if (r.User == null) throw new HttpError(401, "NFM_ERROR_AUTH", "Missing or invalid authentication token.");
        }

        private static HttpError NotFound(string message) { return new HttpError(404, "NFM_ERROR_NOT_FOUND", message); }
        private static HttpError Forbidden(string message) { return new HttpError(403, "NFM_ERROR_ACCESS_DENIED", message); }
        private static HttpError Conflict(Doc d) { return new HttpError(409, "NFM_ERROR_CHECKED_OUT", "Document " + d.Id + " is checked out by " + d.InUseBy + "."); }

        private static Reply Json(JToken o, int status = 200)
        {
            return new Reply { Status = status, Bytes = Encoding.UTF8.GetBytes(o.ToString(Formatting.None)) };
        }

        private static Reply Ok(JToken data, int status = 200) { return Json(new JObject { ["data"] = data }, status); }

        private static Reply Empty(int status = 200) { return new Reply { Status = status }; }

        private static Reply FileReply(byte[] bytes)
        {
            return new Reply { ContentType = "application/octet-stream", Bytes = bytes ?? new byte[0] };
        }

        private static Reply Error(int status, string code, string message)
        {
            return Json(new JObject { ["error"] = new JObject { ["code"] = code, ["message"] = message } }, status);
        }

        private Doc DocOf(Req r)
        {
            string id = r.M.Groups["id"].Value;
            Doc d = store_.FindDoc(id);
            if (d == null) throw NotFound("Unknown document: " + id);
            return d;
        }

        private Folder FolderOf(Req r)
        {
            string id = r.M.Groups["id"].Value;
            Folder f = store_.FindFolder(id);
            if (f == null) throw NotFound("Unknown folder: " + id);
            return f;
        }

        private static void RequireWrite(Doc d, User u)
        {
            if (!Store.CanWrite(d.Security, u)) throw Forbidden("No write access to " + d.Id + ".");
        }

        // ---- handlers ----

        private Reply ApiInfo(Req r)
        {
            JArray versions = new JArray();
            if (versions_ != "v2") versions.Add(new JObject { ["name"] = "v1" });
            if (versions_ != "v1") versions.Add(new JObject { ["name"] = "v2" });
            JObject data = new JObject { ["versions"] = versions };
            if (r.User != null)
                data["user"] = new JObject { ["customer_id"] = store_.CustomerId, ["preferred_library"] = r.User.PreferredLibrary, ["user_id"] = r.User.Id };
            return Ok(data);
        }

        private Reply Login(Req r)
        {
            JObject body = r.Json;
            User u = store_.Login((string)body["user_id"], (string)body["password"]);
            if (u == null) throw new HttpError(401, "NFM_ERROR_LOGIN", "Invalid user name or password.");
            return Json(new JObject
            {
                ["X-Auth-Token"] = store_.NewToken(u),
                ["customer_id"] = store_.CustomerId,
                ["user"] = new JObject { ["user_id"] = u.Id, ["full_name"] = u.FullName, ["preferred_library"] = u.PreferredLibrary }
            });
        }

        private Reply Types(Req r)
        {
            if (r.Http.QueryString["total"] == "true") return Json(new JObject { ["total_count"] = store_.Types.Count });
            int limit;
            if (!int.TryParse(r.Http.QueryString["limit"], out limit)) limit = store_.Types.Count;
            return Ok(new JArray(store_.Types.Take(limit)));
        }

        private Reply DeleteDoc(Req r)
        {
            Doc d = DocOf(r);
            if (Store.ByOther(d, r.User)) throw Forbidden("Document " + d.Id + " is checked out by " + d.InUseBy + ".");
            store_.Docs.Remove(d);
            return Empty();
        }

        private Reply CheckoutInfo(Req r)
        {
            Doc d = DocOf(r);
            if (d.InUseBy == "") return Ok(new JObject());
            return Ok(new JObject { ["checkout_location"] = d.Profile["checkout_location"], ["checkout_path"] = d.Profile["checkout_path"], ["in_use_by"] = d.InUseBy });
        }

        private Reply Checkout(Req r, bool withContent)
        {
            Doc d = DocOf(r);
            if (Store.ByOther(d, r.User)) throw Conflict(d);
            RequireWrite(d, r.User);
            store_.Checkout(d, r.User, r.Json);
            return withContent ? FileReply(d.Content) : Ok(store_.ProfileOf(d));
        }

        private Reply DocOperations(Req r)
        {
            Doc d = DocOf(r);
            bool write = Store.CanWrite(d.Security, r.User), other = Store.ByOther(d, r.User), mine = Store.ByMe(d, r.User);
            return Ok(new JObject { ["lock"] = write && !other, ["unlock"] = mine, ["create_new_version"] = write && !other, ["replace"] = mine });
        }

        private Reply Unlock(Req r)
        {
            Doc d = DocOf(r);
            if (Store.ByOther(d, r.User)) throw Forbidden("Document " + d.Id + " is checked out by " + d.InUseBy + ".");
            store_.Checkin(d);
            return Empty();
        }

        private Reply NewVersion(Req r)
        {
            Doc d = DocOf(r);
            RequireWrite(d, r.User);
            if (Store.ByOther(d, r.User)) throw Conflict(d);
            JObject profile; byte[] file;
            Multipart.Parse(r.Http.ContentType, r.Body, out profile, out file);
            return Ok(store_.ProfileOf(store_.AddVersion(d, r.User, profile, file)), 201);
        }

        private Reply ReplaceFile(Req r)
        {
            Doc d = DocOf(r);
            if (!Store.ByMe(d, r.User)) throw Forbidden("Document " + d.Id + " is not checked out by " + r.User.Id + ".");
            JObject profile; byte[] file;
            Multipart.Parse(r.Http.ContentType, r.Body, out profile, out file);
            store_.Replace(d, profile, file);
            return Ok(store_.ProfileOf(d));
        }

        private Reply DocPath(Req r)
        {
            Doc d = DocOf(r);
            Folder f = store_.FindFolder((string)d.Profile["folder_id"]);
            JArray path = new JArray(
                new JObject { ["id"] = f.WorkspaceId, ["name"] = f.WorkspaceName },
                new JObject { ["id"] = f.Id, ["name"] = f.Name });
            return Ok(new JArray { path });
        }

        private Reply Relate(Req r)
        {
            Doc d = DocOf(r);
            string other = (string)r.Json["id"];
            Doc o = other == null ? null : store_.FindDoc(other);
            if (o == null) throw NotFound("Unknown document: " + other);
            if (!d.Related.Contains(o.Id)) d.Related.Add(o.Id);
            return Empty(201);
        }

        private Reply NewDocument(Req r)
        {
            Folder f = FolderOf(r);
            if (!Store.CanWrite(f.Security, r.User)) throw Forbidden("No right to add content to " + f.Id + ".");
            JObject profile; byte[] file;
            Multipart.Parse(r.Http.ContentType, r.Body, out profile, out file);
            return Ok(store_.ProfileOf(store_.AddDocument(f, r.User, profile, file)), 201);
        }

        private Reply PropertiesPage(Req r)
        {
            RequireUser(r);
            string id = r.Http.QueryString["id"] ?? "";
            Doc d = store_.FindDoc(id);
            if (d == null) throw NotFound("Unknown document: " + id);
            StringBuilder sb = new StringBuilder();
            sb.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Document properties</title></head><body>");
            sb.Append("<h1>").Append(HttpUtility.HtmlEncode(d.Id)).Append("</h1><table>");
            foreach (JProperty p in store_.ProfileOf(d).Properties())
                sb.Append("<tr><th>").Append(HttpUtility.HtmlEncode(p.Name)).Append("</th><td>")
                  .Append(HttpUtility.HtmlEncode(p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None)))
                  .Append("</td></tr>");
            sb.Append("</table></body></html>");
            return new Reply { ContentType = "text/html; charset=utf-8", Bytes = Encoding.UTF8.GetBytes(sb.ToString()) };
        }
    }
}
