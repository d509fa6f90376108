/*
 * Creates a host session for a server URL in one of four kinds, chosen by two flags: OAuth2 or
 * not, and with or without a credential cache. Cacheable kinds get the vendor GUID, and OAuth2
 * kinds get the client id, both from imanage_globals.
 */
using System;
using iManage.Work.Tools.Host;
using iManage.Work.Tools;
using System.Windows.Forms;
using iManage10.Properties;
using DmsNetCommon;

namespace iManage10
{
    public class session_factory
    {
        public static IWHostSession2 session_creator(string url, bool use_oauth2, bool use_credcache, TraceSource_decorated log=null)
        {
            // A null or empty URL yields no session instead of an exception.
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                if (use_oauth2)
                {
                    if (use_credcache)
                    {
                        return WHostFactory.CreateOAuth2CacheableSession(imanage_globals.get_vendor_guid(), url, imanage_globals.get_oauth2_clientid());
                    }
                    else
                    {
                        return WHostFactory.CreateOAuth2Session(url, imanage_globals.get_oauth2_clientid());
                    }
                }
                else
                {
                    if (use_credcache)
                    {
                        return WHostFactory.CreateCacheableSession(imanage_globals.get_vendor_guid(), url);
                    }
                    else
                    {
                        return WHostFactory.CreateSession2(url);
                    }
                }
            }
            catch (ArgumentOutOfRangeException aoor)
            {
                // Only ArgumentOutOfRangeException is handled: it is shown in an error box and
                // null is returned. Other exceptions reach the caller.
                MessageBox.Show(aoor.Message, aoor.Source, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
		    }
        }
    }
}
