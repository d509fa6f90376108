using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Plays the user. A WinForms timer, which ticks inside every modal loop of the test thread, takes the innermost
    /// open modal dialog and answers it with the next queued step, once per dialog. A step names the dialog (its Form
    /// Name, or "box" for a message box) and what to do: "control=value" sets a TextBox, a CheckBox or RadioButton
    /// ("true"/"false") or selects the list entry containing the value; a plain control name clicks that button;
    /// a DialogResult closes a message box with it. The text of every message box is kept in Boxes.
    /// A dialog that is not the next step, or stays open after its step, is closed with Cancel after a timeout.
    /// </summary>
    public sealed class DialogAnswerer : IDisposable
    {
        private static readonly FieldInfo box_text_ = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly TimeSpan timeout_ = TimeSpan.FromSeconds(20);

        private readonly Queue<KeyValuePair<string, Action<Form>>> steps_ = new Queue<KeyValuePair<string, Action<Form>>>();
        private readonly HashSet<Form> answered_ = new HashSet<Form>();
        private readonly List<string> errors_ = new List<string>();
        private readonly Timer timer_ = new Timer { Interval = 50 };
        private Form top_;
        private DateTime since_;

        public readonly List<string> Boxes = new List<string>();

        public DialogAnswerer()
        {
            timer_.Tick += tick;
            timer_.Start();
        }

        public DialogAnswerer On(string dialog, Action<Form> act)
        {
            steps_.Enqueue(new KeyValuePair<string, Action<Form>>(dialog, act));
            return this;
        }

        public DialogAnswerer On(string dialog, params string[] input)
        {
            return On(dialog, f => Fill(f, input));
        }

        public DialogAnswerer Box(DialogResult answer)
        {
            return On("box", f => f.DialogResult = answer);
        }

        public static T Find<T>(Form f, string name) where T : Control
        {
            Control[] found = f.Controls.Find(name, true);
            if (found.Length != 1)
                throw new InvalidOperationException("no control " + name);
            return (T)found[0];
        }

        /// <summary>Every step was taken, and nothing unexpected was shown.</summary>
        public void Verify()
        {
            foreach (var s in steps_)
                errors_.Add("the dialog \"" + s.Key + "\" never appeared");
            steps_.Clear();
            Assert.True(errors_.Count == 0, string.Join("\n", errors_));
        }

        public void Dispose()
        {
            timer_.Dispose();
        }

        /// <summary>Sets and clicks the controls of an open dialog, in order (see the class).</summary>
        public static void Fill(Form f, params string[] inputs)
        {
            foreach (string input in inputs)
                fill(f, input);
        }

        private static void fill(Form f, string input)
        {
            int eq = input.IndexOf('=');
            Control c = Find<Control>(f, eq < 0 ? input : input.Substring(0, eq));
            if (!c.Enabled || !c.Visible)
                throw new InvalidOperationException(c.Name + " cannot be used: it is disabled or hidden");
            if (eq < 0)
            {
                ((Button)c).PerformClick();
                return;
            }
            string value = input.Substring(eq + 1);
            if (c is CheckBox) ((CheckBox)c).Checked = bool.Parse(value);
            else if (c is RadioButton) ((RadioButton)c).Checked = bool.Parse(value);
            else if (c is ListBox) ((ListBox)c).SetSelected(entry(((ListBox)c).Items, value), true);
            else if (c is ComboBox) ((ComboBox)c).SelectedIndex = entry(((ComboBox)c).Items, value);
            else c.Text = value;
        }

        private static int entry(System.Collections.IList items, string value)
        {
            int i = items.Cast<object>().ToList().FindIndex(x => x.ToString().Contains(value));
            if (i < 0)
                throw new InvalidOperationException("no entry with \"" + value + "\" in: " + string.Join(", ", items.Cast<object>()));
            return i;
        }

        private void tick(object sender, EventArgs e)
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (top != top_)
            {
                top_ = top;
                since_ = DateTime.Now;
            }
            if (top == null)
                return;
            bool box = top.GetType() == box_text_.DeclaringType;
            string name = box ? "box" : top.Name;
            if (!answered_.Contains(top) && steps_.Count > 0 && steps_.Peek().Key == name)
            {
                answered_.Add(top);
                if (box)
                    Boxes.Add((string)box_text_.GetValue(top));
                Action<Form> act = steps_.Dequeue().Value;
                // Run outside the tick, so that a click that opens another dialog lets the timer answer it too.
                top.BeginInvoke((MethodInvoker)(() =>
                {
                    try { act(top); }
                    catch (Exception ex) { errors_.Add(name + ": " + ex.Message); top.DialogResult = DialogResult.Cancel; }
                }));
            }
            else if (DateTime.Now - since_ > timeout_)
            {
                errors_.Add((answered_.Contains(top) ? "still open after its step: " : "unexpected dialog: ") + name + " \"" + top.Text + "\""
                    + (box ? " " + box_text_.GetValue(top) : "") + (steps_.Count > 0 ? ", waiting for " + steps_.Peek().Key : ""));
                top.DialogResult = DialogResult.Cancel;
                since_ = DateTime.Now;
            }
        }
    }
}
