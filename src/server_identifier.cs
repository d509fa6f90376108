/*
 * Asks a server which REST API versions it offers by reading the JSON returned from its /api path.
 * get_versions turns the reply into a set of upper-case version names. get_schema picks V2_schema
 * when v2 is listed and V1_schema otherwise. Each public call sends its own request through
 * get_api_version, and that method's network and parse errors reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using DmsNetCommon;
using iManage10.Properties;
using iManage.Work.Tools;

namespace iManage10
{
    public class server_identifier
    {
        /// <summary>
        /// Event id used for every log entry in this class.
        /// </summary>
        private const int LogID = 1;

        /// <summary>
        /// Collects every name under any versions array at any depth, upper-cased and without
        /// duplicates, so the names "v1", "v2" and "V2" give {"V1", "V2"}. Returns an empty set
        /// when there is no reply.
        /// </summary>
        public static HashSet<string> get_versions(String server_url, TraceSource_decorated log = null)
        {
            HashSet<String> result = new HashSet<string>();
            JObject version_response = get_api_version(server_url, log);
            if (null != version_response)
            {
                foreach (JToken ver in version_response.SelectTokens("$..versions[*].name"))
                {
                    result.Add(((string)ver).ToUpper());
                }
                // A reply with no version names but with data.auth_status is taken as a V1 server.
                if (0 == result.Count)
                {
                    if (null != version_response.SelectToken("$.data.auth_status"))
                    {
                        result.Add("V1");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the parsed /api reply, or null when the status is not OK or the body is reported
        /// empty.
        /// </summary>
        protected static JObject get_api_version(String server_url, TraceSource_decorated log = null)
        {
            // ensure that we can connect via SSL
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            // make request
            HttpWebRequest request;
            // Setting ServicePointManager.SecurityProtocol above changes it for the whole process,
            // so all later requests are limited to TLS 1.2. Any failure to build the request is
            // rethrown as a WebException that names the URL.
            try
            {
                request = (HttpWebRequest)WebRequest.Create(server_url + "/api");
            }
            catch (UriFormatException um)
            {
                throw new WebException("Can't connect to: " + server_url + " -> " + um.Message);
            }
            catch (Exception e)
            {
                throw new WebException("Can't connect to: " + server_url + " -> " + e.Message);
            }
            request.Method = "GET";
            request.ContentType = "application/json";
            HttpWebResponse response = null;
            try
            {
                using (response = (HttpWebResponse)request.GetResponse())
                if (HttpStatusCode.OK == response.StatusCode)
                {
                    //Application will load specific IDMSNet-Schema by checking response from/api of serverURL-- if V2 is present load IDMSNet-Schema v2
                    if (0 == response.ContentLength)
                        return null;
                    // The body is parsed as a JSON object. A body that is not JSON throws out of
                    // this method, since only WebException is caught. An unknown length of -1 is
                    // not zero, so such a body is still read.
                    return JObject.Parse(new StreamReader(response.GetResponseStream()).ReadToEnd());
                }
            }
            catch (WebException exc)
            {
                if (null != log)
                {
                    // Frame 0 is this method, so the log line names it.
                    string service_path = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().ToString();
                    log.TraceEvent(System.Diagnostics.TraceEventType.Error, LogID, service_path + "(GET " + server_url + ") -> exception: " + exc.Message);
                }
                // Rethrown after logging, so get_versions and get_schema fail as well.
                throw;
            }
            return null;
        }

        /// <summary>
        /// Starts from V1_schema and switches to V2_schema at the first version name equal to "v2"
        /// in any letter case.
        /// </summary>
        public static ischema get_schema(String server_url, TraceSource_decorated log)
        {
            ischema result = new V1_schema();
            //Get the API versions and if only (v1) then load XML schema v1, if multiple response then choose v2 and load XML schema v2
            JObject version_response = get_api_version(server_url, log);
            if (null != version_response)
            {
                foreach (JToken ver in version_response.SelectTokens("$..versions[*].name"))
                {
                    if (ver.ToString().ToLower() == "v2")
                    {
                        result = new V2_schema();
                        break;
                    }
                }
            }
            return result;
        }
    }
}
