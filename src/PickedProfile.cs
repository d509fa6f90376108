/*
 * Holds a document profile as a JSON token and reads each field from it by key on every property
 * access. The constructors chain: the server-profile one parses the profile's JSON and then
 * records the server, the string one parses and records trustee strings, and the JObject one only
 * stores the data.
 */
using System;
using Newtonsoft.Json.Linq;
using iManage.Work.SessionLib;

namespace iManage10
{
    /// <summary>
    /// A document profile as the server gives it (JSON), with the trustees chosen for a new document.
    /// </summary>
    public class PickedProfile
    {
        public CServer Server { get; private set; }
        public JToken DocProfile { get; private set; }
        public string UserTrustees { get; private set; }
        public string GroupTrustees { get; private set; }

        /// <summary>
        /// The chained constructors run first, so DocProfile is set before Server, and both trustee
        /// strings stay null on this path.
        /// </summary>
        public PickedProfile(CServer server, IWDocumentProfile profile)
            : this(profile.ProfileAsJson, null, null)
        {
            Server = server;
        }

        /// <summary>
        /// JObject.Parse throws on text that is not a JSON object, and Server stays null here.
        /// </summary>
        public PickedProfile(string profileJson, string userTrustees, string groupTrustees)
            : this(JObject.Parse(profileJson))
        {
            UserTrustees = userTrustees;
            GroupTrustees = groupTrustees;
        }

        /// <summary>
        /// data is null when an upload failed; every member is then null.
        /// </summary>
        public PickedProfile(JObject data)
        {
            DocProfile = data;
        }

        public string ID { get { return get_field("id"); } }
        public string LibraryID { get { return get_field("database"); } }
        /// <summary>
        /// LibraryID and Database read the same "database" key.
        /// </summary>
        public string Database { get { return get_field("database"); } }
        public string DocumentNumber { get { return get_field("document_number"); } }
        public string Version { get { return get_field("version"); } }
        public string Name { get { return get_field("name"); } }
        public string Workspace { get { return get_field("workspace_name"); } }
        public string Extension { get { return get_field("extension"); } }
        /// <summary>
        /// Unlike get_field, this has no null test, so it needs DocProfile set and an edit_date
        /// token convertible to DateTime.
        /// </summary>
        public DateTime EditDate { get { return (DateTime)DocProfile["edit_date"]; } }

        private string get_field(string name)
        {
            // A missing key yields a null token, and casting that to string gives null, so absent
            // fields read as null rather than throwing.
            return DocProfile == null ? null : (string)DocProfile[name];
        }
    }
}
