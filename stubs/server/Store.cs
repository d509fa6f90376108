// Stand-in for the document-management REST server: the in-memory data (users, library, workspaces with
// folders, document types, documents with versions, file contents, checkouts, security, relations),
// seeded from seed.json, and the parser of the multipart upload bodies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DocServer
{
    public class User
    {
        public string Id, Password, FullName, PreferredLibrary;
        public List<string> Groups;
    }

    public class Folder
    {
        public string Id, Name, WorkspaceId, WorkspaceName;
        public JArray Security;
    }

    public class Doc
    {
        public JObject Profile;
        public byte[] Content;
        public JArray Security;
        public List<string> Related = new List<string>();
        public string Id { get { return (string)Profile["id"]; } }
        public int Number { get { return (int)Profile["document_number"]; } }
        public int Version { get { return (int)Profile["version"]; } }
        public string InUseBy { get { return (string)Profile["in_use_by"] ?? ""; } }
    }

    public class Store
    {
        public string CustomerId, Library;
        public Dictionary<string, User> Users = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, User> Tokens = new Dictionary<string, User>();
        public List<Folder> Folders = new List<Folder>();
        public List<Doc> Docs = new List<Doc>();
        public JArray Types;
        public JObject Config;
        private int next_number = 1001;

        public Store(string seedFile)
        {
            JObject seed = ParseJson(File.ReadAllText(seedFile, Encoding.UTF8));
            CustomerId = (string)seed["customer_id"];
            Library = (string)seed["library"];
            foreach (JObject u in seed["users"])
                Users[(string)u["user_id"]] = new User
                {
                    Id = (string)u["user_id"], Password = (string)u["password"], FullName = (string)u["full_name"],
                    PreferredLibrary = (string)u["preferred_library"], Groups = u["groups"].Select(g => (string)g).ToList()
                };
            foreach (JObject w in seed["workspaces"])
                foreach (JObject f in w["folders"])
                    Folders.Add(new Folder
                    {
                        Id = (string)f["id"], Name = (string)f["name"], WorkspaceId = (string)w["id"],
                        WorkspaceName = (string)w["name"], Security = (JArray)f["security"]
                    });
            Types = (JArray)seed["types"];
            Config = (JObject)seed["config"];
        }

        public static JObject ParseJson(string text)
        {
            return JsonConvert.DeserializeObject<JObject>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
        }

        public static string Now()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

        public User Login(string user_id, string password)
        {
            User u;
            if (user_id == null || !Users.TryGetValue(user_id, out u) || u.Password != password) return null;
            return u;
        }

        public string NewToken(User u)
        {
            string token = Guid.NewGuid().ToString("N");
            Tokens[token] = u;
            return token;
        }

        public User ByToken(string token)
        {
            User u;
            return token != null && Tokens.TryGetValue(token, out u) ? u : null;
        }

        public Folder FindFolder(string id)
        {
            return Folders.FirstOrDefault(f => string.Equals(f.Id, id, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Exact id "LIB!number.version"; an id without version means the latest version.</summary>
        public Doc FindDoc(string id)
        {
            Doc d = Docs.FirstOrDefault(x => string.Equals(x.Id, id, StringComparison.OrdinalIgnoreCase));
            if (d != null || id.Contains(".")) return d;
            return Docs.Where(x => string.Equals(x.Id.Substring(0, x.Id.LastIndexOf('.')), id, StringComparison.OrdinalIgnoreCase))
                       .OrderBy(x => x.Version).LastOrDefault();
        }

        public Doc Latest(int number)
        {
            return Docs.Where(x => x.Number == number).OrderBy(x => x.Version).LastOrDefault();
        }

        /// <summary>True when the user (or one of its groups) has full_access or read_write in the security list.</summary>
        public static bool CanWrite(JArray security, User u)
        {
            foreach (JToken t in security)
            {
                string id = (string)t["id"], type = (string)t["type"], level = (string)t["access_level"];
                bool mine = type == "group" ? u.Groups.Any(g => string.Equals(g, id, StringComparison.OrdinalIgnoreCase))
                                            : string.Equals(u.Id, id, StringComparison.OrdinalIgnoreCase);
                if (mine && (level == "full_access" || level == "read_write")) return true;
            }
            return false;
        }

        public static bool ByOther(Doc d, User u)
        {
            return d.InUseBy != "" && !string.Equals(d.InUseBy, u.Id, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ByMe(Doc d, User u)
        {
            return d.InUseBy != "" && string.Equals(d.InUseBy, u.Id, StringComparison.OrdinalIgnoreCase);
        }

        public JObject ProfileOf(Doc d)
        {
            JObject p = (JObject)d.Profile.DeepClone();
            if (d.Related.Count > 0) p["related"] = new JArray(d.Related);
            return p;
        }

        public void Checkout(Doc d, User u, JObject body)
        {
            d.Profile["is_checked_out"] = true;
            d.Profile["in_use_by"] = u.Id;
            d.Profile["checkout_location"] = (string)body["location"] ?? "";
            d.Profile["checkout_path"] = (string)body["path"] ?? "";
            d.Profile["checkout_due_date"] = (string)body["due_date"] ?? "";
        }

        public void Checkin(Doc d)
        {
            d.Profile["is_checked_out"] = false;
            d.Profile["in_use_by"] = "";
            d.Profile["checkout_location"] = "";
            d.Profile["checkout_path"] = "";
            d.Profile["checkout_due_date"] = "";
        }

        /// <summary>New document (next number, version 1) in the folder, from the upload's profile JSON.</summary>
        public Doc AddDocument(Folder f, User u, JObject upload, byte[] content)
        {
            JObject dp = (JObject)upload["doc_profile"] ?? new JObject();
            JArray security = TrusteesOf(upload);
            Doc d = new Doc { Profile = new JObject(), Security = security.Count > 0 ? security : (JArray)f.Security.DeepClone() };
            Fill(d, next_number++, 1, dp, u, content, f);
            Docs.Add(d);
            return d;
        }

        /// <summary>New version of the document's number (highest + 1), same workspace, folder and security.</summary>
        public Doc AddVersion(Doc src, User u, JObject upload, byte[] content)
        {
            JObject dp = (JObject)upload["doc_profile"] ?? new JObject();
            Doc d = new Doc { Profile = (JObject)src.Profile.DeepClone(), Security = (JArray)src.Security.DeepClone() };
            Fill(d, src.Number, Latest(src.Number).Version + 1, dp, u, content, null);
            Docs.Add(d);
            return d;
        }

        public void Replace(Doc d, JObject upload, byte[] content)
        {
            JObject dp = (JObject)upload["doc_profile"] ?? new JObject();
            d.Content = content;
            d.Profile["edit_date"] = Now();
            d.Profile["file_edit_date"] = (string)dp["file_edit_date"] ?? Now();
            d.Profile["size"] = content.Length;
        }

        /// <summary>Sets the profile fields; f is the target folder of a new document, null for a new version.</summary>
        private void Fill(Doc d, int number, int version, JObject dp, User u, byte[] content, Folder f)
        {
            JObject p = d.Profile;
            string lib = (string)dp["database"] ?? (string)p["database"] ?? Library;
            p["id"] = lib + "!" + number + "." + version;
            p["document_number"] = number;
            p["version"] = version;
            p["database"] = lib;
            foreach (string key in new[] { "name", "extension", "type", "class" })
                p[key] = (string)dp[key] ?? (string)p[key] ?? "";
            p["author"] = (string)dp["author"] ?? u.Id;
            p["operator"] = u.Id;
            if (f != null)
            {
                p["workspace_id"] = f.WorkspaceId;
                p["workspace_name"] = f.WorkspaceName;
                p["folder_id"] = f.Id;
            }
            p["edit_date"] = Now();
            p["file_edit_date"] = (string)dp["file_edit_date"] ?? Now();
            p["size"] = content.Length;
            if (dp["comment"] != null) p["comment"] = dp["comment"].DeepClone();
            foreach (JProperty c in dp.Properties().Where(x => x.Name.StartsWith("custom")))
                p[c.Name] = c.Value.DeepClone();
            d.Content = content;
            Checkin(d);
        }

        /// <summary>Document security from "user_trustees" / "group_trustees" ({user|id, privileges|access_level}).</summary>
        private static JArray TrusteesOf(JObject upload)
        {
            JArray sec = new JArray();
            foreach (string type in new[] { "user", "group" })
            {
                JArray list = upload[type + "_trustees"] as JArray;
                if (list == null) continue;
                foreach (JToken t in list)
                    sec.Add(new JObject
                    {
                        ["id"] = (string)(t[type] ?? t["id"]),
                        ["type"] = type,
                        ["access_level"] = (string)(t["privileges"] ?? t["access_level"])
                    });
            }
            return sec;
        }
    }

    /// <summary>Reads the multipart body of an upload: the "profile" JSON part and the file part, as bytes.</summary>
    public static class Multipart
    {
        public static void Parse(string contentType, byte[] body, out JObject profile, out byte[] file)
        {
            profile = new JObject();
            file = new byte[0];
            Match bm = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!bm.Success) throw new FormatException("multipart body without boundary");
            byte[] delim = Encoding.ASCII.GetBytes("\r\n--" + bm.Groups[1].Value);
            byte[] data = new byte[body.Length + 2];
            data[0] = (byte)'\r'; data[1] = (byte)'\n';
            Buffer.BlockCopy(body, 0, data, 2, body.Length);

            List<int> cuts = new List<int>();
            for (int i = IndexOf(data, delim, 0); i >= 0; i = IndexOf(data, delim, i + delim.Length)) cuts.Add(i);
            for (int k = 0; k + 1 < cuts.Count; k++)
            {
                int start = cuts[k] + delim.Length, end = cuts[k + 1];
                int hend = IndexOf(data, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (hend < 0 || hend > end) continue;
                string headers = Encoding.UTF8.GetString(data, start, hend - start);
                byte[] content = new byte[end - (hend + 4)];
                Buffer.BlockCopy(data, hend + 4, content, 0, content.Length);
                Match nm = Regex.Match(headers, "(?<![a-zA-Z])name\\s*=\\s*\"([^\"]*)\"");
                if (headers.Contains("filename=")) file = content;
                else if (nm.Success && nm.Groups[1].Value == "profile") profile = Store.ParseJson(Encoding.UTF8.GetString(content));
            }
        }

        private static int IndexOf(byte[] data, byte[] pat, int from)
        {
            for (int i = from; i <= data.Length - pat.Length; i++)
            {
                int j = 0;
                while (j < pat.Length && data[i + j] == pat[j]) j++;
                if (j == pat.Length) return i;
            }
            return -1;
        }
    }
}
