using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DmsNetCommon;
using DMSConnector;
using iManage10;

namespace ExampleHost
{
    /// <summary>
    /// Plays the host application's part: loads the connector, shows its menu and the open documents, and calls the
    /// connector for each menu item, when a document is closed and when the host ends.
    /// </summary>
    public class HostWindow : Form
    {
        private readonly Connector connector_ = new Connector();
        private readonly ToolStrip menu_ = new ToolStrip();
        private readonly ListView documents_ = new ListView { Name = "documents", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly List<ToolStripButton> document_items_ = new List<ToolStripButton>();

        public HostWindow()
        {
            Text = "Example host";
            Width = 1100;
            Height = 400;
            connector_.ParentWindowToGet = Handle;
            foreach (MenuItemDefinition def in connector_.Menu)
            {
                if (!def.Visible)
                    continue;
                MenuItemDefinition item = def;
                var button = new ToolStripButton(connector_.ResourceLoader.GetString(def.Text), connector_.ResourceLoader.GetBitmap(def.Icons16[0]),
                    (s, e) => call(item)) { Name = def.Id.ToString(), ToolTipText = connector_.ResourceLoader.GetString(def.Tooltip), DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
                if (!def.NoDocumentNeeded)
                    document_items_.Add(button);
                menu_.Items.Add(button);
            }
            menu_.Items.Add(new ToolStripSeparator());
            menu_.Items.Add(new ToolStripButton("Open local file...", null, (s, e) => open_local()) { Name = "open_local" });
            menu_.Items.Add(new ToolStripButton("Close document", null, (s, e) => close_current()) { Name = "close_document" });
            document_items_.Add((ToolStripButton)menu_.Items["close_document"]);
            documents_.Columns.Add("Title", 300);
            documents_.Columns.Add("Local file", 350);
            documents_.Columns.Add("Open mode", 120);
            documents_.SelectedIndexChanged += (s, e) => enable_items();
            Controls.Add(documents_);
            Controls.Add(menu_);
            FormClosed += (s, e) => connector_.Dispose();
            enable_items();
        }

        private string current_file { get { return documents_.SelectedItems.Count == 0 ? null : (string)documents_.SelectedItems[0].Tag; } }

        private void enable_items()
        {
            foreach (ToolStripButton b in document_items_)
                b.Enabled = current_file != null;
        }

        private void call(MenuItemDefinition def)
        {
            switch (def.Callback)
            {
                case CallbackType.CALLBACK_OPEN:
                    foreach (Document doc in connector_.OnOpen(def.Id) ?? new List<Document>())
                        show(doc.LocalFileName, doc.Title, doc.OpenMode);
                    break;
                case CallbackType.CALLBACK_SAVE:
                    Document saved = connector_.OnSave(def.Id, current_file);
                    if (saved != null)
                        show(saved.LocalFileName, saved.Title, OpenMode.OPEN_READWRITE);
                    break;
                case CallbackType.CALLBACK_MENUITEM:
                    connector_.OnMenuItem(def.Id, current_file);
                    break;
            }
        }

        // The host's own File > Open.
        private void open_local()
        {
            using (var dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    show(dlg.FileName, Path.GetFileName(dlg.FileName), OpenMode.OPEN_READWRITE);
            }
        }

        private void close_current()
        {
            string file = current_file;
            connector_.Close(file, DMSConnector.CloseReason.CLOSE_NORMAL);
            documents_.Items.RemoveByKey(file);
            enable_items();
        }

        private void show(string file, string title, OpenMode mode)
        {
            documents_.Items.RemoveByKey(file);
            var item = new ListViewItem(new[] { title, file, mode.ToString() }) { Name = file, Tag = file };
            documents_.Items.Add(item);
            item.Selected = true;
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new HostWindow());
        }
    }
}
