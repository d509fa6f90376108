// Stand-in for the document-management desktop SDK: the sign-in window a session shows on Connect().
using System.Drawing;
using System.Windows.Forms;

namespace DesktopSdk
{
    /// <summary>Asks for user id and password; owner-less and TopMost, the title shows the server URL.</summary>
    internal class SignInForm : Form
    {
        private readonly TextBox user_id_;
        private readonly TextBox password_;

        internal SignInForm(string url)
        {
            Name = "sign_in";
            Text = "Sign in - " + url;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(360, 150);

            Controls.Add(new Label { Text = "Server: " + url, Location = new Point(12, 12), Size = new Size(336, 20) });
            Controls.Add(new Label { Text = "User ID:", Location = new Point(12, 42), Size = new Size(80, 20) });
            user_id_ = new TextBox { Name = "user_id", Location = new Point(100, 40), Size = new Size(248, 22) };
            Controls.Add(user_id_);
            Controls.Add(new Label { Text = "Password:", Location = new Point(12, 72), Size = new Size(80, 20) });
            password_ = new TextBox { Name = "password", PasswordChar = '*', Location = new Point(100, 70), Size = new Size(248, 22) };
            Controls.Add(password_);

            var ok = new Button { Name = "ok", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(192, 110), Size = new Size(75, 26) };
            var cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(273, 110), Size = new Size(75, 26) };
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        internal string UserId { get { return user_id_.Text; } }
        internal string Password { get { return password_.Text; } }
    }
}
