namespace iManage10
{
    partial class AskCheckout_dlg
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
            this.question = new System.Windows.Forms.Label();
            this.yes = new System.Windows.Forms.Button();
            this.no = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // question
            // 
            this.question.Location = new System.Drawing.Point(12, 16);
            this.question.Name = "question";
            this.question.Size = new System.Drawing.Size(296, 32);
            this.question.TabIndex = 0;
            this.question.Text = "Do you want to check out the document?";
            // 
            // yes
            // 
            this.yes.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.yes.Location = new System.Drawing.Point(152, 60);
            this.yes.Name = "yes";
            this.yes.Size = new System.Drawing.Size(75, 23);
            this.yes.TabIndex = 1;
            this.yes.Text = global::iManage10.Properties.Resources.MsgYes;
            this.yes.UseVisualStyleBackColor = true;
            // 
            // no
            // 
            this.no.DialogResult = System.Windows.Forms.DialogResult.No;
            this.no.Location = new System.Drawing.Point(233, 60);
            this.no.Name = "no";
            this.no.Size = new System.Drawing.Size(75, 23);
            this.no.TabIndex = 2;
            this.no.Text = global::iManage10.Properties.Resources.MsgNo;
            this.no.UseVisualStyleBackColor = true;
            // 
            // AskCheckout_dlg
            // 
            this.AcceptButton = this.yes;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.no;
            this.ClientSize = new System.Drawing.Size(320, 95);
            this.Controls.Add(this.question);
            this.Controls.Add(this.yes);
            this.Controls.Add(this.no);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AskCheckout_dlg";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Check Out";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label question;
        private System.Windows.Forms.Button yes;
        private System.Windows.Forms.Button no;
    }
}
