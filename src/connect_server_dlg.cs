using System;
using System.Windows.Forms;

namespace iManage10
{
    /// <summary>
    /// Asks for the URL of a new server and how to sign in to it.
    /// </summary>
    public partial class connect_server_dlg : Form
    {
        private readonly Func<string, bool> support_oauth_;

        public connect_server_dlg(string defurl, bool oauth2_default, bool use_cache_default, Func<string, bool> support_oauth)
        {
            InitializeComponent();
            support_oauth_ = support_oauth;
            url.Text = defurl ?? string.Empty;
            oauth2.Checked = oauth2_default;
            use_cache.Checked = use_cache_default;
        }

        /// <summary>
        /// (URL without surrounding blanks, OAuth2 checked, remember sign-in checked).
        /// </summary>
        public Tuple<string, bool, bool> get_result()
        {
            return new Tuple<string, bool, bool>(url.Text.Trim(), oauth2.Checked, use_cache.Checked);
        }

        private void ok_Click(object sender, EventArgs e)
        {
            // Without a URL there is nothing to connect to, so the dialog stays open.
            DialogResult = string.IsNullOrEmpty(url.Text.Trim()) ? DialogResult.None : DialogResult.OK;
        }

        private void url_Leave(object sender, EventArgs e)
        {
            // A server that cannot be asked, or answers with an error, is taken as not supporting
            // OAuth2.
            bool supported;
            try
            {
                supported = support_oauth_(url.Text.Trim());
            }
            catch (Exception)
            {
                supported = false;
            }
            oauth2.Enabled = supported;
            if (!supported)
            {
                oauth2.Checked = false;
            }
        }
    }
}
