namespace iManage10
{
    public enum DOCSTATE
    {
        NOT_EXIST,
        DEFAULT,
        SELECTED,
        OPENED,
        MODIFIED
    }

    public enum SaveasMode
    {
        NEWDOCUMENT
    }

    /// <summary>
    /// Stored as the last_used setting, whose default 0 means a new document.
    /// </summary>
    public enum SAVEASOPTION
    {
        SA_NEWDOCUMENT = 0,
        SA_NEWVERSION,
        SA_REPLACEORIGINAL
    }

    /// <summary>
    /// Cookie states that wininet's InternetSetCookieEx returns.
    /// </summary>
    public enum InternetCookieState
    {
        COOKIE_STATE_UNKNOWN = 0,
        COOKIE_STATE_ACCEPT = 1,
        COOKIE_STATE_PROMPT = 2,
        COOKIE_STATE_LEASH = 3,
        COOKIE_STATE_DOWNGRADE = 4,
        COOKIE_STATE_REJECT = 5
    }
}

namespace Galtarix.PowerPDF.globals
{
    public static class globals
    {
        /// <summary>
        /// Name of the host application, sent with a checkout.
        /// </summary>
        public const string appname = "PDF Desktop";
    }
}
