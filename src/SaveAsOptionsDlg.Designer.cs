namespace iManage10
{
    partial class SaveAsOptionsDlg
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
            this.doc_info = new System.Windows.Forms.Label();
            this.new_document = new System.Windows.Forms.RadioButton();
            this.new_version = new System.Windows.Forms.RadioButton();
            this.replace_original = new System.Windows.Forms.RadioButton();
            this.ok = new System.Windows.Forms.Button();
            this.cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // doc_info
            // 
            this.doc_info.AutoEllipsis = true;
            this.doc_info.Location = new System.Drawing.Point(12, 12);
            this.doc_info.Name = "doc_info";
            this.doc_info.Size = new System.Drawing.Size(336, 32);
            this.doc_info.TabIndex = 0;
            // 
            // new_document
            // 
            this.new_document.Location = new System.Drawing.Point(12, 52);
            this.new_document.Name = "new_document";
            this.new_document.Size = new System.Drawing.Size(336, 20);
            this.new_document.TabIndex = 1;
            this.new_document.TabStop = true;
            this.new_document.Text = "Save as a new document";
            this.new_document.UseVisualStyleBackColor = true;
            // 
            // new_version
            // 
            this.new_version.Location = new System.Drawing.Point(12, 76);
            this.new_version.Name = "new_version";
            this.new_version.Size = new System.Drawing.Size(336, 20);
            this.new_version.TabIndex = 2;
            this.new_version.Text = "Save as a new version";
            this.new_version.UseVisualStyleBackColor = true;
            // 
            // replace_original
            // 
            this.replace_original.Location = new System.Drawing.Point(12, 100);
            this.replace_original.Name = "replace_original";
            this.replace_original.Size = new System.Drawing.Size(336, 20);
            this.replace_original.TabIndex = 3;
            this.replace_original.Text = "Replace the original";
            this.replace_original.UseVisualStyleBackColor = true;
            // 
            // ok
            // 
            this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ok.Location = new System.Drawing.Point(192, 134);
            this.ok.Name = "ok";
            this.ok.Size = new System.Drawing.Size(75, 23);
            this.ok.TabIndex = 4;
            this.ok.Text = "OK";
            this.ok.UseVisualStyleBackColor = true;
            // 
            // cancel
            // 
            this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel.Location = new System.Drawing.Point(273, 134);
            this.cancel.Name = "cancel";
            this.cancel.Size = new System.Drawing.Size(75, 23);
            this.cancel.TabIndex = 5;
            this.cancel.Text = "Cancel";
            this.cancel.UseVisualStyleBackColor = true;
            // 
            // SaveAsOptionsDlg
            // 
            this.AcceptButton = this.ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel;
            this.ClientSize = new System.Drawing.Size(360, 169);
            this.Controls.Add(this.doc_info);
            this.Controls.Add(this.new_document);
            this.Controls.Add(this.new_version);
            this.Controls.Add(this.replace_original);
            this.Controls.Add(this.ok);
            this.Controls.Add(this.cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SaveAsOptionsDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save As";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label doc_info;
        private System.Windows.Forms.RadioButton new_document;
        private System.Windows.Forms.RadioButton new_version;
        private System.Windows.Forms.RadioButton replace_original;
        private System.Windows.Forms.Button ok;
        private System.Windows.Forms.Button cancel;
    }
}
