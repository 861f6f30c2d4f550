namespace ticker
{
    partial class EditTextForm
    {
        private System.ComponentModel.IContainer components = null;
        public System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button okButton;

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
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox1
            // 
            this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBox1.TabIndex = 0;
            // 
            // okButton
            // 
            this.okButton.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(400, 28);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // EditTextForm
            // 
            this.AcceptButton = this.okButton;
            this.ClientSize = new System.Drawing.Size(400, 200);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.okButton);
            this.Name = "EditTextForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "EditTextForm";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
