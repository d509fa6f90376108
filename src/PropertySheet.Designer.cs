namespace iManage10
{
    partial class PropertySheet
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
            this.servers_label = new System.Windows.Forms.Label();
            this.servers = new System.Windows.Forms.ListView();
            this.host_column = new System.Windows.Forms.ColumnHeader();
            this.url_column = new System.Windows.Forms.ColumnHeader();
            this.status_column = new System.Windows.Forms.ColumnHeader();
            this.default_column = new System.Windows.Forms.ColumnHeader();
            this.add = new System.Windows.Forms.Button();
            this.remove = new System.Windows.Forms.Button();
            this.set_default = new System.Windows.Forms.Button();
            this.connect = new System.Windows.Forms.Button();
            this.disconnect = new System.Windows.Forms.Button();
            this.doc_id_in_title = new System.Windows.Forms.CheckBox();
            this.close = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // servers_label
            // 
            this.servers_label.Location = new System.Drawing.Point(12, 12);
            this.servers_label.Name = "servers_label";
            this.servers_label.Size = new System.Drawing.Size(440, 16);
            this.servers_label.TabIndex = 0;
            this.servers_label.Text = "Servers:";
            // 
            // host_column
            // 
            this.host_column.Text = "Host";
            this.host_column.Width = 110;
            // 
            // url_column
            // 
            this.url_column.Text = "URL";
            this.url_column.Width = 170;
            // 
            // status_column
            // 
            this.status_column.Text = "Status";
            this.status_column.Width = 90;
            // 
            // default_column
            // 
            this.default_column.Text = "Default";
            this.default_column.Width = 60;
            // 
            // servers
            // 
            this.servers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.host_column,
            this.url_column,
            this.status_column,
            this.default_column});
            this.servers.FullRowSelect = true;
            this.servers.HideSelection = false;
            this.servers.Location = new System.Drawing.Point(12, 32);
            this.servers.MultiSelect = false;
            this.servers.Name = "servers";
            this.servers.Size = new System.Drawing.Size(440, 180);
            this.servers.TabIndex = 1;
            this.servers.UseCompatibleStateImageBehavior = false;
            this.servers.View = System.Windows.Forms.View.Details;
            // 
            // add
            // 
            this.add.Location = new System.Drawing.Point(464, 32);
            this.add.Name = "add";
            this.add.Size = new System.Drawing.Size(100, 23);
            this.add.TabIndex = 2;
            this.add.Text = "Add...";
            this.add.UseVisualStyleBackColor = true;
            this.add.Click += new System.EventHandler(this.add_Click);
            // 
            // remove
            // 
            this.remove.Location = new System.Drawing.Point(464, 61);
            this.remove.Name = "remove";
            this.remove.Size = new System.Drawing.Size(100, 23);
            this.remove.TabIndex = 3;
            this.remove.Text = "Remove";
            this.remove.UseVisualStyleBackColor = true;
            this.remove.Click += new System.EventHandler(this.remove_Click);
            // 
            // set_default
            // 
            this.set_default.Location = new System.Drawing.Point(464, 90);
            this.set_default.Name = "set_default";
            this.set_default.Size = new System.Drawing.Size(100, 23);
            this.set_default.TabIndex = 4;
            this.set_default.Text = "Set as default";
            this.set_default.UseVisualStyleBackColor = true;
            this.set_default.Click += new System.EventHandler(this.set_default_Click);
            // 
            // connect
            // 
            this.connect.Location = new System.Drawing.Point(464, 131);
            this.connect.Name = "connect";
            this.connect.Size = new System.Drawing.Size(100, 23);
            this.connect.TabIndex = 5;
            this.connect.Text = "Connect";
            this.connect.UseVisualStyleBackColor = true;
            this.connect.Click += new System.EventHandler(this.connect_Click);
            // 
            // disconnect
            // 
            this.disconnect.Location = new System.Drawing.Point(464, 160);
            this.disconnect.Name = "disconnect";
            this.disconnect.Size = new System.Drawing.Size(100, 23);
            this.disconnect.TabIndex = 6;
            this.disconnect.Text = "Disconnect";
            this.disconnect.UseVisualStyleBackColor = true;
            this.disconnect.Click += new System.EventHandler(this.disconnect_Click);
            // 
            // doc_id_in_title
            // 
            this.doc_id_in_title.Location = new System.Drawing.Point(12, 224);
            this.doc_id_in_title.Name = "doc_id_in_title";
            this.doc_id_in_title.Size = new System.Drawing.Size(440, 20);
            this.doc_id_in_title.TabIndex = 7;
            this.doc_id_in_title.Text = "Show the document ID in the window title";
            this.doc_id_in_title.UseVisualStyleBackColor = true;
            this.doc_id_in_title.CheckedChanged += new System.EventHandler(this.doc_id_in_title_CheckedChanged);
            // 
            // close
            // 
            this.close.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.close.Location = new System.Drawing.Point(464, 256);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(100, 23);
            this.close.TabIndex = 8;
            this.close.Text = "Close";
            this.close.UseVisualStyleBackColor = true;
            // 
            // PropertySheet
            // 
            this.AcceptButton = this.close;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.close;
            this.ClientSize = new System.Drawing.Size(576, 291);
            this.Controls.Add(this.servers_label);
            this.Controls.Add(this.servers);
            this.Controls.Add(this.add);
            this.Controls.Add(this.remove);
            this.Controls.Add(this.set_default);
            this.Controls.Add(this.connect);
            this.Controls.Add(this.disconnect);
            this.Controls.Add(this.doc_id_in_title);
            this.Controls.Add(this.close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PropertySheet";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Settings";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label servers_label;
        private System.Windows.Forms.ListView servers;
        private System.Windows.Forms.ColumnHeader host_column;
        private System.Windows.Forms.ColumnHeader url_column;
        private System.Windows.Forms.ColumnHeader status_column;
        private System.Windows.Forms.ColumnHeader default_column;
        private System.Windows.Forms.Button add;
        private System.Windows.Forms.Button remove;
        private System.Windows.Forms.Button set_default;
        private System.Windows.Forms.Button connect;
        private System.Windows.Forms.Button disconnect;
        private System.Windows.Forms.CheckBox doc_id_in_title;
        private System.Windows.Forms.Button close;
    }
}
