using System.Windows.Forms;

using iManage10.Properties;

namespace iManage10
{
    /// <summary>
    /// Tells that an older version of a document was opened and asks whether the latest version
    /// should be opened from now on; answers Yes or No.
    /// </summary>
    public partial class OpenFromServerDlg : Form
    {
        public OpenFromServerDlg(string serverName, string docName, string docVersion, string docLatestVersion)
        {
            InitializeComponent();
            server_name.Text = "Server: " + serverName;
            doc_name.Text = "Document: " + docName;
            doc_version.Text = string.Format("Version: {0} (latest: {1})", docVersion, docLatestVersion);
            message.Text = Resources.MsgLatestDocVersion;
        }
    }
}
