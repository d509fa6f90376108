namespace iManage10
{
    partial class OpenFromServerDlg
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.server_name = new System.Windows.Forms.Label();
            this.doc_name = new System.Windows.Forms.Label();
            this.doc_version = new System.Windows.Forms.Label();
            this.message = new System.Windows.Forms.Label();
            this.yes = new System.Windows.Forms.Button();
            this.no = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // server_name
            // 
            this.server_name.AutoEllipsis = true;
            this.server_name.Location = new System.Drawing.Point(12, 12);
            this.server_name.Name = "server_name";
            this.server_name.Size = new System.Drawing.Size(376, 16);
            this.server_name.TabIndex = 0;
            // 
            // doc_name
            // 
            this.doc_name.AutoEllipsis = true;
            this.doc_name.Location = new System.Drawing.Point(12, 32);
            this.doc_name.Name = "doc_name";
            this.doc_name.Size = new System.Drawing.Size(376, 16);
            this.doc_name.TabIndex = 1;
            // 
            // doc_version
            // 
            this.doc_version.AutoEllipsis = true;
            this.doc_version.Location = new System.Drawing.Point(12, 52);
            this.doc_version.Name = "doc_version";
            this.doc_version.Size = new System.Drawing.Size(376, 16);
            this.doc_version.TabIndex = 2;
            // 
            // message
            // 
            this.message.Location = new System.Drawing.Point(12, 80);
            this.message.Name = "message";
            this.message.Size = new System.Drawing.Size(376, 48);
            this.message.TabIndex = 3;
            // 
            // yes
            // 
            this.yes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.yes.Location = new System.Drawing.Point(232, 140);
            this.yes.Name = "yes";
            this.yes.Size = new System.Drawing.Size(75, 23);
            this.yes.TabIndex = 4;
            this.yes.Text = global::iManage10.Properties.Resources.MsgYes;
            this.yes.UseVisualStyleBackColor = true;
            // 
            // no
            // 
            this.no.DialogResult = System.Windows.Forms.DialogResult.No;
            this.no.Location = new System.Drawing.Point(313, 140);
            this.no.Name = "no";
            this.no.Size = new System.Drawing.Size(75, 23);
            this.no.TabIndex = 5;
            this.no.Text = global::iManage10.Properties.Resources.MsgNo;
            this.no.UseVisualStyleBackColor = true;
            // 
            // OpenFromServerDlg
            // 
            this.AcceptButton = this.yes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.no;
            this.ClientSize = new System.Drawing.Size(400, 175);
            this.Controls.Add(this.server_name);
            this.Controls.Add(this.doc_name);
            this.Controls.Add(this.doc_version);
            this.Controls.Add(this.message);
            this.Controls.Add(this.yes);
            this.Controls.Add(this.no);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OpenFromServerDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Open Document";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label server_name;
        private System.Windows.Forms.Label doc_name;
        private System.Windows.Forms.Label doc_version;
        private System.Windows.Forms.Label message;
        private System.Windows.Forms.Button yes;
        private System.Windows.Forms.Button no;
    }
}
