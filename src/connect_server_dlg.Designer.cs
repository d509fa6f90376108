namespace iManage10
{
    partial class connect_server_dlg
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
            this.url_label = new System.Windows.Forms.Label();
            this.url = new System.Windows.Forms.TextBox();
            this.oauth2 = new System.Windows.Forms.CheckBox();
            this.use_cache = new System.Windows.Forms.CheckBox();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // url_label
            // 
            this.url_label.Location = new System.Drawing.Point(12, 12);
            this.url_label.Name = "url_label";
            this.url_label.Size = new System.Drawing.Size(376, 16);
            this.url_label.TabIndex = 0;
            this.url_label.Text = "Server URL:";
            // 
            // url
            // 
            this.url.Location = new System.Drawing.Point(12, 32);
            this.url.Name = "url";
            this.url.Size = new System.Drawing.Size(376, 20);
            this.url.TabIndex = 1;
            this.url.Leave += new System.EventHandler(this.url_Leave);
            // 
            // oauth2
            // 
            this.oauth2.Location = new System.Drawing.Point(12, 62);
            this.oauth2.Name = "oauth2";
            this.oauth2.Size = new System.Drawing.Size(376, 20);
            this.oauth2.TabIndex = 2;
            this.oauth2.Text = "Sign in with OAuth2";
            this.oauth2.UseVisualStyleBackColor = true;
            // 
            // use_cache
            // 
            this.use_cache.Location = new System.Drawing.Point(12, 86);
            this.use_cache.Name = "use_cache";
            this.use_cache.Size = new System.Drawing.Size(376, 20);
            this.use_cache.TabIndex = 3;
            this.use_cache.Text = "Remember sign-in";
            this.use_cache.UseVisualStyleBackColor = true;
            // 
            // ok
            // 
            this.ok.Location = new System.Drawing.Point(232, 120);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 4;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            this.ok.Click += new System.EventHandler(this.ok_Click);
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(313, 120);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 5;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // connect_server_dlg
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(400, 155);
            this.Controls.Add(this.url_label);
            this.Controls.Add(this.url);
            this.Controls.Add(this.oauth2);
            this.Controls.Add(this.use_cache);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "connect_server_dlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Connect to Server";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label url_label;
        private System.Windows.Forms.TextBox url;
        private System.Windows.Forms.CheckBox oauth2;
        private System.Windows.Forms.CheckBox use_cache;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
