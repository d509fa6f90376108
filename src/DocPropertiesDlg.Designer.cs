namespace iManage10
{
    partial class DocPropertiesDlg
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
            this.webBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // webBrowser
            // 
            this.webBrowser.AllowNavigation = false;
            this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.Size = new System.Drawing.Size(454, 510);
            this.webBrowser.TabIndex = 0;
            // 
            // DocPropertiesDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(454, 510);
            this.Controls.Add(this.webBrowser);
            this.MinimumSize = new System.Drawing.Size(400, 200);
            this.Name = "DocPropertiesDlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Document Properties";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DocPropertiesDlg_FormClosing);
            this.Load += new System.EventHandler(this.DocPropertiesDlg_Load);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.WebBrowser webBrowser;
    }
}
