/*
 * Shows the server collection in a list view and applies each button's action to the collection.
 * Every action then rebuilds the list, so the Status and Default columns follow the collection.
 * Remove, set default, connect and disconnect look up the selected row's key through selected_host
 * and return early when no row is selected. The checkbox writes its state to the saved settings.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using iManage10.Properties;

namespace iManage10
{
    /// <summary>
    /// Settings of the add-in: the list of servers with their state, and the title option.
    /// </summary>
    public partial class PropertySheet : Form
    {
        private readonly Connector con_;
        private readonly server_collection st_;
        private readonly server_handler sh_;
        /// <summary>
        /// Handed to create_session and add_session when a server is added.
        /// </summary>
        private readonly IiManage_UI ui_;
        private readonly bool standalone_;

        public PropertySheet(Connector con, server_collection st, server_handler sh, IiManage_UI ui, bool standalone)
        {
            InitializeComponent();
            con_ = con;
            st_ = st;
            sh_ = sh;
            ui_ = ui;
            standalone_ = standalone;
            doc_id_in_title.Checked = Settings.Default.DocIdInTitle;
            // On the first fill no row exists yet, so no row comes up selected.
            refresh_servers();
        }

        /// <summary>
        /// Fills the list from the collection again, keeping the selected host selected.
        /// </summary>
        private void refresh_servers()
        {
            // The key is read before Items.Clear, which removes the rows and their selection.
            string selected = selected_host();
            string default_host = null;
            try
            {
                // Any exception leaves default_host null, so no row shows Yes.
                default_host = st_.get_default_server().Host;
            }
            catch (Exception)
            {
                // An empty list has no default server.
            }

            // Redrawing is suspended until EndUpdate while the rows are rebuilt.
            servers.BeginUpdate();
            servers.Items.Clear();
            foreach (KeyValuePair<string, CServer> kv in st_)
            {
                // Hosts that differ only in letter case still count as the default.
                bool is_default = string.Equals(kv.Value.Host, default_host, StringComparison.OrdinalIgnoreCase);
                ListViewItem item = new ListViewItem(new string[] {
                    kv.Value.Host,
                    kv.Value.Url,
                    kv.Value.Connected ? "Connected" : "Not connected",
                    is_default ? "Yes" : string.Empty });
                // The actions use this collection key, not the text of the Host column.
                item.Tag = kv.Key;
                servers.Items.Add(item);
                // This key match is case-sensitive, unlike the default test above.
                if (kv.Key == selected)
                {
                    item.Selected = true;
                }
            }
            servers.EndUpdate();
        }

        /// <summary>
        /// Collection key of the selected row, null when no row is selected.
        /// </summary>
        private string selected_host()
        {
            // MultiSelect is off, so at most one row can be selected.
            return servers.SelectedItems.Count > 0 ? (string)servers.SelectedItems[0].Tag : null;
        }

        private void show_error(Exception ex)
        {
            MessageBox.Show(this, ex.Message, Resources.DialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void add_Click(object sender, EventArgs e)
        {
            try
            {
                var t = sh_.create_session(ui_, null);
                // A null tuple or a null first item means nothing is added.
                if (t != null && t.Item1 != null)
                {
                    st_.add_session(ui_, sh_, t.Item1, t.Item2, t.Item3, true);
                }
            }
            catch (WebException ex)
            {
                // The URL could not be reached; the list stays as it was.
                show_error(ex);
            }
            // Runs after success or a WebException; any other exception skips it and propagates.
            refresh_servers();
        }

        private void remove_Click(object sender, EventArgs e)
        {
            string host = selected_host();
            if (host == null) return;
            st_.delete_server(host);
            refresh_servers();
        }

        private void set_default_Click(object sender, EventArgs e)
        {
            string host = selected_host();
            if (host == null) return;
            st_.set_default_server(host);
            refresh_servers();
        }

        private void connect_Click(object sender, EventArgs e)
        {
            string host = selected_host();
            if (host == null) return;
            try
            {
                // A COMException is dropped silently, while a WebException is shown. The list is
                // refreshed afterwards either way.
                sh_.make_connection(st_, st_.get_server(host));
            }
            catch (COMException)
            {
                // The user cancelled the sign-in; the server stays as it was.
            }
            catch (WebException ex)
            {
                show_error(ex);
            }
            refresh_servers();
        }

        private void disconnect_Click(object sender, EventArgs e)
        {
            string host = selected_host();
            if (host == null) return;
            st_.disconnect(host);
            refresh_servers();
        }

        private void doc_id_in_title_CheckedChanged(object sender, EventArgs e)
        {
            // The constructor sets the box from the setting, which needs no save.
            if (Settings.Default.DocIdInTitle != doc_id_in_title.Checked)
            {
                // Save persists the value, so later reads of DocIdInTitle see it.
                Settings.Default.DocIdInTitle = doc_id_in_title.Checked;
                Settings.Default.Save();
            }
        }
    }
}
