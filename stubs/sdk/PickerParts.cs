// Stand-in for the document-management desktop SDK: parts shared by the picker windows (server
// chooser, list entries, action buttons, showing a window modally).
using System;
using System.Drawing;
using System.Windows.Forms;
using iManage.Work.Tools.Host;
using iManage.Work.Tools.WPickerData;

namespace DesktopSdk
{
    /// <summary>A list or combo entry: the shown text and the object behind it.</summary>
    internal class ListEntry
    {
        internal ListEntry(string text, object value)
        {
            Text = text;
            Value = value;
        }

        internal string Text { get; }
        internal object Value { get; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Fills the "sessions" combo (one entry per session, its URL). Choosing a session that is not
    /// connected connects it; when that fails the previous choice comes back and the error is shown.
    /// </summary>
    internal class SessionChooser
    {
        private readonly ComboBox combo_;
        private readonly IWHostSession2[] sessions_;
        private readonly Label status_;
        private readonly Action reload_;
        private int current_;
        private bool reverting_;

        internal SessionChooser(ComboBox combo, IWHostSession2[] sessions, IWHostSession2 initial, Label status, Action reload)
        {
            combo_ = combo;
            sessions_ = sessions;
            status_ = status;
            reload_ = reload;
            current_ = Math.Max(0, Array.IndexOf(sessions, initial));
            foreach (var s in sessions)
            {
                combo.Items.Add(new ListEntry(s.Url, s));
            }
            combo.SelectedIndex = current_;
            combo.SelectedIndexChanged += on_changed;
        }

        internal IWHostSession2 Current { get { return sessions_[current_]; } }

        /// <summary>Connects the current session when needed; shows the error when that fails.</summary>
        internal bool EnsureConnected()
        {
            if (Current.Connected || Current.Connect())
            {
                return true;
            }
            status_.Text = Current.LastError == null
                ? "Not connected to " + Current.Url
                : "Not connected to " + Current.Url + ": " + Current.LastError;
            return false;
        }

        private void on_changed(object sender, EventArgs e)
        {
            if (reverting_ || combo_.SelectedIndex < 0 || combo_.SelectedIndex == current_)
            {
                return;
            }
            int previous = current_;
            current_ = combo_.SelectedIndex;
            if (EnsureConnected())
            {
                reload_();
                return;
            }
            string error = status_.Text;
            current_ = previous;
            reverting_ = true;
            combo_.SelectedIndex = previous;
            reverting_ = false;
            status_.Text = error;
        }
    }

    internal static class PickerUi
    {
        /// <summary>One button per action, named "action_ID", placed right to left ending at x_right, at y.</summary>
        internal static void AddActionButtons(Form form, WActions actions, int x_right, int y, Action<WAction> clicked)
        {
            int x = x_right;
            for (int i = actions.Count - 1; i >= 0; --i)
            {
                WAction action = actions[i];
                int width = Math.Min(160, Math.Max(84, TextRenderer.MeasureText(action.Name ?? "", form.Font).Width + 20));
                x -= width + 6;
                var button = new Button
                {
                    Name = "action_" + action.ID,
                    Text = action.Name,
                    Location = new Point(x, y),
                    Size = new Size(width, 26),
                    AutoEllipsis = true,
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right
                };
                button.Click += (s, e) => clicked(action);
                form.Controls.Add(button);
            }
        }

        /// <summary>Replaces or extends the actions list, as SetActions asks.</summary>
        internal static void SetActions(WActions target, WActions actions, bool replace)
        {
            if (replace)
            {
                target.Clear();
            }
            target.AddRange(actions);
        }

        /// <summary>Fills a "type_filter" combo with save filters (selected by ID); hidden when there are none.</summary>
        internal static void FillSaveFilters(ComboBox combo, Label label, WSaveTypeFilters filters, int selected_id)
        {
            bool any = filters != null && filters.items.Count > 0;
            combo.Visible = any;
            label.Visible = any;
            if (!any)
            {
                return;
            }
            foreach (var f in filters.items)
            {
                combo.Items.Add(new ListEntry(f.Name, f));
                if (f.ID == selected_id)
                {
                    combo.SelectedIndex = combo.Items.Count - 1;
                }
            }
        }

        /// <summary>Shows the form modally, above the owner when there is one.</summary>
        internal static DialogResult ShowModal(Form form, IWin32Window owner)
        {
            if (owner == null || owner.Handle == IntPtr.Zero)
            {
                return form.ShowDialog();
            }
            return form.ShowDialog(owner);
        }
    }
}
