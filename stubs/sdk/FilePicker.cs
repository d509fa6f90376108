// Stand-in for the document-management desktop SDK: the file picker (lists the server's documents
// over the v1 REST paths and hands back the chosen profiles) and the picker factory.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DesktopSdk;
using iManage.Work.SessionLib;
using iManage.Work.Tools.Host;
using iManage.Work.Tools.WPickerData;
using Newtonsoft.Json.Linq;

namespace iManage.Work.Tools
{
    public class WPicker2Base
    {
        public enum StartingLocationNode { Favorites, Recent }
    }

    public interface IWFilePicker
    {
        string Caption { get; set; }
        WOpenTypeFilters TypeFilters { get; set; }
        /// <summary>The ID of the filter to select (not its position); no match or no filters shows all documents.</summary>
        int SelectedTypeFilterIndex { get; set; }
        bool MultipleSelection { get; set; }
        bool MultipleVersionSelection { get; set; }
        void SetActions(WActions actions, bool replace);
        /// <summary>The action button the user pressed.</summary>
        WAction SelectedAction { get; }
        IWDocumentProfile[] SelectedDocuments { get; }
        DialogResult ShowModal(IWin32Window owner);
    }

    /// <summary>A file picker over several sessions; the user may switch between them.</summary>
    public class WFilePicker2 : WPicker2Base, IDisposable
    {
        private readonly FilePicker picker_;

        public WFilePicker2(IWHostSession2[] sessions)
        {
            picker_ = new FilePicker(sessions);
        }

        /// <summary>The session shown first; after ShowModal the session the user ended on.</summary>
        public IWHostSession2 SelectedSession
        {
            get { return picker_.Current; }
            set { picker_.Current = value; }
        }

        /// <summary>Kept only: the stand-in server has no favorites or recent lists, all documents are shown.</summary>
        public void SetStartingLocation(StartingLocationNode node)
        {
            picker_.StartingLocation = node;
        }

        public IWFilePicker PickerObject { get { return picker_; } }

        public DialogResult ShowModal()
        {
            return picker_.ShowModal(null);
        }

        public IWDocumentProfile[] SelectedDocuments { get { return picker_.SelectedDocuments; } }

        public void Dispose()
        {
            picker_.Dispose();
        }
    }

    public static class WPickerFactory
    {
        public static IWNewProfilePicker CreateNewProfilePicker(IWPickerServerList servers)
        {
            return new NewProfilePicker(servers);
        }

        public static IWNewVersionPicker CreateNewVersionPicker(IWHostSession2 session)
        {
            return new NewVersionPicker(session);
        }

        public static IWFilePicker CreateFilePicker(IWHostSession2 session)
        {
            return new FilePicker(new[] { session });
        }
    }
}

namespace DesktopSdk
{
    using iManage.Work.Tools;

    internal class FilePicker : IWFilePicker, IDisposable
    {
        private readonly IWHostSession2[] sessions_;
        private readonly WActions actions_ = new WActions { new WAction("Open", 1) };
        private Form form_;

        internal FilePicker(IWHostSession2[] sessions)
        {
            sessions_ = sessions;
            Current = sessions.Length > 0 ? sessions[0] : null;
            Caption = "Open";
            MultipleVersionSelection = true;
            SelectedDocuments = new IWDocumentProfile[0];
        }

        internal IWHostSession2 Current { get; set; }
        internal WPicker2Base.StartingLocationNode StartingLocation { get; set; }

        public string Caption { get; set; }
        public WOpenTypeFilters TypeFilters { get; set; }
        public int SelectedTypeFilterIndex { get; set; }
        public bool MultipleSelection { get; set; }
        public bool MultipleVersionSelection { get; set; }
        public WAction SelectedAction { get; private set; }
        public IWDocumentProfile[] SelectedDocuments { get; private set; }

        public void SetActions(WActions actions, bool replace)
        {
            PickerUi.SetActions(actions_, actions, replace);
        }

        public DialogResult ShowModal(IWin32Window owner)
        {
            SelectedAction = null;
            SelectedDocuments = new IWDocumentProfile[0];
            form_?.Dispose();

            form_ = new Form
            {
                Name = "file_picker",
                Text = Caption,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(600, 420)
            };
            Form form = form_;
            var status = new Label { Name = "status", Location = new Point(12, 356), Size = new Size(576, 20), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            var sessions = new ComboBox { Name = "sessions", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 10), Size = new Size(508, 24), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var type_label = new Label { Text = "Type:", Location = new Point(12, 44), Size = new Size(64, 20) };
            var type_filter = new ComboBox { Name = "type_filter", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 40), Size = new Size(508, 24), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            var documents = new ListBox
            {
                Name = "documents",
                SelectionMode = MultipleSelection ? SelectionMode.MultiExtended : SelectionMode.One,
                IntegralHeight = false,
                Location = new Point(12, 72),
                Size = new Size(576, 278),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            form.Controls.Add(new Label { Text = "Server:", Location = new Point(12, 14), Size = new Size(64, 20) });
            form.Controls.Add(sessions);
            form.Controls.Add(type_label);
            form.Controls.Add(type_filter);
            form.Controls.Add(documents);
            form.Controls.Add(status);

            bool any_filter = TypeFilters != null && TypeFilters.Count > 0;
            if (any_filter)
            {
                foreach (var f in TypeFilters)
                {
                    type_filter.Items.Add(new ListEntry(f.Name, f));
                    if (f.ID == SelectedTypeFilterIndex)
                    {
                        type_filter.SelectedIndex = type_filter.Items.Count - 1;
                    }
                }
            }
            else
            {
                type_label.Visible = false;
                type_filter.Visible = false;
                documents.Location = new Point(12, 40);
                documents.Size = new Size(576, 310);
            }

            SessionChooser chooser = null;
            Action reload = () =>
            {
                documents.Items.Clear();
                status.Text = "";
                var filter = (type_filter.SelectedItem as ListEntry)?.Value as WOpenTypeFilter;
                try
                {
                    foreach (JObject d in (JArray)Rest.GetData(chooser.Current, "/documents"))
                    {
                        if (matches(d, filter))
                        {
                            string text = string.Format("{0}.{1} {2} ({3})", d["document_number"], d["version"], d["name"], d["type"]);
                            documents.Items.Add(new ListEntry(text, d));
                        }
                    }
                }
                catch (Exception ex)
                {
                    status.Text = ex.Message;
                }
            };
            chooser = new SessionChooser(sessions, sessions_, Current, status, reload);
            type_filter.SelectedIndexChanged += (s, e) => reload();

            PickerUi.AddActionButtons(form, actions_, 504, 384, action =>
            {
                var picked = documents.SelectedItems.Cast<ListEntry>().Select(x => (JObject)x.Value).ToList();
                if (picked.Count == 0)
                {
                    status.Text = "Select a document.";
                    return;
                }
                if (!MultipleVersionSelection
                    && picked.Select(d => (string)d["database"] + "!" + (string)d["document_number"]).Distinct().Count() < picked.Count)
                {
                    status.Text = "Select only one version of a document.";
                    return;
                }
                SelectedDocuments = picked.Select(d => (IWDocumentProfile)new DocumentProfile(d)).ToArray();
                SelectedAction = action;
                form.DialogResult = DialogResult.OK;
            });
            var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(504, 384), Size = new Size(84, 26), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            form.Controls.Add(cancel);
            form.CancelButton = cancel;

            if (chooser.EnsureConnected())
            {
                reload();
            }
            DialogResult result = PickerUi.ShowModal(form, owner);
            Current = chooser.Current;
            return result;
        }

        /// <summary>"*" or no filter: all; else the comma-separated ids/extensions against type or extension.</summary>
        private static bool matches(JObject doc, WOpenTypeFilter filter)
        {
            if (filter == null || filter.Pattern == null || filter.Pattern.Trim() == "*")
            {
                return true;
            }
            string type = (string)doc["type"] ?? "";
            string extension = (string)doc["extension"] ?? "";
            foreach (string part in filter.Pattern.Split(','))
            {
                string p = part.Trim().TrimStart('*', '.');
                if (string.Equals(p, type, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(p, extension, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
            form_?.Dispose();
            form_ = null;
        }
    }
}
