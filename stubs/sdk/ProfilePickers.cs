// Stand-in for the document-management desktop SDK: the new profile picker (name, class and folder of
// a new document) and the new version picker (confirms the original or asks for another document).
using System;
using System.Drawing;
using System.Windows.Forms;
using DesktopSdk;
using iManage.Work.SessionLib;
using iManage.Work.Tools.Host;
using iManage.Work.Tools.WPickerData;
using Newtonsoft.Json.Linq;

namespace iManage.Work.Tools
{
    public interface IWNewProfilePicker
    {
        string Caption { get; set; }
        string FileNameWithoutExtension { get; set; }
        WSaveTypeFilters TypeFilters { get; set; }
        int SelectedTypeFilterIndex { get; set; }
        void SetActions(WActions actions, bool replace);
        DialogResult ShowModal(IWin32Window owner);
        /// <summary>{"name","class","author","database"} of the new document.</summary>
        IWDocumentProfile NewDocument { get; }
        /// <summary>The chosen folder.</summary>
        IWSaveLocation SaveLocation { get; }
        /// <summary>Always null: no permissions are asked.</summary>
        IWPermissions NewDocumentPermissions { get; }
    }

    public interface IWSaveLocation
    {
        string ID { get; }
    }

    public interface IWPermissions
    {
        string UserTrustees { get; }
        string GroupTrustees { get; }
    }

    public interface IWNewVersionPicker
    {
        string OriginalDocumentID { get; set; }
        WSaveTypeFilters TypeFilters { get; set; }
        int SelectedTypeFilterIndex { get; set; }
        DialogResult ShowModal(IWin32Window owner);
        /// <summary>The original's profile from the server, or {"action":"new_version_select_document"}.</summary>
        IWDocumentProfile NewVersionDocument { get; }
    }
}

namespace DesktopSdk
{
    using iManage.Work.Tools;

    internal class SaveLocation : IWSaveLocation
    {
        internal SaveLocation(string id)
        {
            ID = id;
        }

        public string ID { get; }
    }

    internal class NewProfilePicker : IWNewProfilePicker
    {
        private readonly IWPickerServerList servers_;
        private readonly WActions actions_ = new WActions { new WAction("Save", 1) };

        internal NewProfilePicker(IWPickerServerList servers)
        {
            servers_ = servers;
            Caption = "Save";
            FileNameWithoutExtension = "";
        }

        public string Caption { get; set; }
        public string FileNameWithoutExtension { get; set; }
        public WSaveTypeFilters TypeFilters { get; set; }
        public int SelectedTypeFilterIndex { get; set; }
        public IWDocumentProfile NewDocument { get; private set; }
        public IWSaveLocation SaveLocation { get; private set; }
        public IWPermissions NewDocumentPermissions { get { return null; } }

        public void SetActions(WActions actions, bool replace)
        {
            PickerUi.SetActions(actions_, actions, replace);
        }

        public DialogResult ShowModal(IWin32Window owner)
        {
            NewDocument = null;
            SaveLocation = null;
            using (var form = new Form
            {
                Name = "new_profile_picker",
                Text = Caption,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(520, 420)
            })
            {
                var anchor_top = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                var sessions = new ComboBox { Name = "sessions", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 10), Size = new Size(428, 24), Anchor = anchor_top };
                var name = new TextBox { Name = "name", Text = FileNameWithoutExtension ?? "", Location = new Point(80, 40), Size = new Size(428, 22), Anchor = anchor_top };
                var doc_class = new ComboBox { Name = "doc_class", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 70), Size = new Size(428, 24), Anchor = anchor_top };
                doc_class.Items.Add("DOC");
                doc_class.SelectedIndex = 0;
                var type_label = new Label { Text = "Type:", Location = new Point(12, 104), Size = new Size(64, 20) };
                var type_filter = new ComboBox { Name = "type_filter", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 100), Size = new Size(428, 24), Anchor = anchor_top };
                var folders = new ListBox
                {
                    Name = "folders",
                    IntegralHeight = false,
                    Location = new Point(12, 154),
                    Size = new Size(496, 196),
                    Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
                };
                var status = new Label { Name = "status", Location = new Point(12, 356), Size = new Size(496, 20), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
                form.Controls.Add(new Label { Text = "Server:", Location = new Point(12, 14), Size = new Size(64, 20) });
                form.Controls.Add(sessions);
                form.Controls.Add(new Label { Text = "Name:", Location = new Point(12, 44), Size = new Size(64, 20) });
                form.Controls.Add(name);
                form.Controls.Add(new Label { Text = "Class:", Location = new Point(12, 74), Size = new Size(64, 20) });
                form.Controls.Add(doc_class);
                form.Controls.Add(type_label);
                form.Controls.Add(type_filter);
                form.Controls.Add(new Label { Text = "Folder:", Location = new Point(12, 132), Size = new Size(64, 20) });
                form.Controls.Add(folders);
                form.Controls.Add(status);
                PickerUi.FillSaveFilters(type_filter, type_label, TypeFilters, SelectedTypeFilterIndex);

                SessionChooser chooser = null;
                string author = null;
                Action reload = () =>
                {
                    folders.Items.Clear();
                    status.Text = "";
                    author = null;
                    try
                    {
                        author = (string)Rest.GetData(chooser.Current, "/users/me")["user_id"];
                        foreach (JObject f in (JArray)Rest.GetData(chooser.Current, "/folders"))
                        {
                            folders.Items.Add(new ListEntry((string)f["workspace_name"] + " / " + (string)f["name"], f));
                        }
                    }
                    catch (Exception ex)
                    {
                        status.Text = ex.Message;
                    }
                };
                chooser = new SessionChooser(sessions, servers_.Sessions, servers_.CurrentSession, status, reload);

                PickerUi.AddActionButtons(form, actions_, 424, 384, action =>
                {
                    var folder = (folders.SelectedItem as ListEntry)?.Value as JObject;
                    if (name.Text.Trim().Length == 0 || folder == null)
                    {
                        status.Text = "Enter a name and select a folder.";
                        return;
                    }
                    servers_.CurrentSession = chooser.Current;
                    NewDocument = new DocumentProfile(new JObject
                    {
                        ["name"] = name.Text.Trim(),
                        ["class"] = (string)doc_class.SelectedItem,
                        ["author"] = author,
                        ["database"] = (string)folder["database"]
                    });
                    SaveLocation = new SaveLocation((string)folder["id"]);
                    form.DialogResult = DialogResult.OK;
                });
                var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(424, 384), Size = new Size(84, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
                form.Controls.Add(cancel);
                form.CancelButton = cancel;

                if (chooser.EnsureConnected())
                {
                    reload();
                }
                return PickerUi.ShowModal(form, owner);
            }
        }
    }

    internal class NewVersionPicker : IWNewVersionPicker
    {
        private readonly IWHostSession2 session_;

        internal NewVersionPicker(IWHostSession2 session)
        {
            session_ = session;
        }

        public string OriginalDocumentID { get; set; }
        public WSaveTypeFilters TypeFilters { get; set; }
        public int SelectedTypeFilterIndex { get; set; }
        public IWDocumentProfile NewVersionDocument { get; private set; }

        public DialogResult ShowModal(IWin32Window owner)
        {
            NewVersionDocument = null;
            using (var form = new Form
            {
                Name = "new_version_picker",
                Text = "New version",
                StartPosition = FormStartPosition.CenterScreen,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(440, 150)
            })
            {
                var original_name = new Label { Name = "original_name", Location = new Point(140, 14), Size = new Size(288, 20) };
                var type_label = new Label { Text = "Type:", Location = new Point(12, 46), Size = new Size(120, 20) };
                var type_filter = new ComboBox { Name = "type_filter", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(140, 42), Size = new Size(288, 24) };
                var ok = new Button { Name = "ok", Text = "New version", Location = new Point(104, 112), Size = new Size(100, 26) };
                var select_document = new Button { Name = "select_document", Text = "Other document...", Location = new Point(210, 112), Size = new Size(128, 26) };
                var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(344, 112), Size = new Size(84, 26) };
                form.Controls.Add(new Label { Text = "Original document:", Location = new Point(12, 14), Size = new Size(124, 20) });
                form.Controls.Add(original_name);
                form.Controls.Add(type_label);
                form.Controls.Add(type_filter);
                form.Controls.Add(ok);
                form.Controls.Add(select_document);
                form.Controls.Add(cancel);
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                PickerUi.FillSaveFilters(type_filter, type_label, TypeFilters, SelectedTypeFilterIndex);

                JObject original = null;
                if (session_.Connected || session_.Connect())
                {
                    try
                    {
                        original = (JObject)Rest.GetData(session_, "/documents/" + OriginalDocumentID);
                        original_name.Text = (string)original["name"];
                    }
                    catch (Exception ex)
                    {
                        original_name.Text = ex.Message;
                    }
                }
                else
                {
                    original_name.Text = "Not connected to " + session_.Url;
                }
                ok.Enabled = original != null;

                ok.Click += (s, e) =>
                {
                    NewVersionDocument = new DocumentProfile(original);
                    form.DialogResult = DialogResult.OK;
                };
                select_document.Click += (s, e) =>
                {
                    NewVersionDocument = new DocumentProfile(new JObject { ["action"] = "new_version_select_document" });
                    form.DialogResult = DialogResult.OK;
                };
                return PickerUi.ShowModal(form, owner);
            }
        }
    }
}
