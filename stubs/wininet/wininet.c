/* Stand-in for wininet's InternetSetCookieEx, which Linux lacks: DocPropertiesDlg sets the session cookie through it
   before it opens the properties page. Mono loads this file as libwininet.so from beside the assembly. There is no
   system cookie store here, so the cookie is only accepted. Returns COOKIE_STATE_ACCEPT (1), or
   COOKIE_STATE_UNKNOWN (0) when the URL or the cookie data is missing. */
int InternetSetCookieEx(const char *url, const char *name, const char *data, int flags, int reserved)
{
    (void)name;
    (void)flags;
    (void)reserved;
    return (url && *url && data && *data) ? 1 : 0;
}
