namespace ticker
{
    partial class TickerSetupForm
    {
        private System.ComponentModel.IContainer components = null;
        internal System.Windows.Forms.ListBox linesListBox;
        internal System.Windows.Forms.Button addLineButton;
        internal System.Windows.Forms.Button removeLineButton;
        internal System.Windows.Forms.RadioButton topEdgeRadio;
        internal System.Windows.Forms.RadioButton bottomEdgeRadio;
        internal System.Windows.Forms.Label slotLabel;
        internal System.Windows.Forms.NumericUpDown slotUpDown;
        internal System.Windows.Forms.Label backColorLabel;
        internal System.Windows.Forms.ComboBox backColorCombo;
        internal System.Windows.Forms.Label rssTextColorLabel;
        internal System.Windows.Forms.ComboBox rssTextColorCombo;
        internal System.Windows.Forms.Label stockNameColorLabel;
        internal System.Windows.Forms.ComboBox stockNameColorCombo;
        internal System.Windows.Forms.Label fontLabel;
        internal System.Windows.Forms.ComboBox fontNameCombo;
        internal System.Windows.Forms.NumericUpDown fontSizeUpDown;
        internal System.Windows.Forms.CheckBox boldCheckBox;
        internal System.Windows.Forms.Button okButton;
        internal System.Windows.Forms.Button cancelButton;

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
            this.linesListBox = new System.Windows.Forms.ListBox();
            this.addLineButton = new System.Windows.Forms.Button();
            this.removeLineButton = new System.Windows.Forms.Button();
            this.topEdgeRadio = new System.Windows.Forms.RadioButton();
            this.bottomEdgeRadio = new System.Windows.Forms.RadioButton();
            this.slotLabel = new System.Windows.Forms.Label();
            this.slotUpDown = new System.Windows.Forms.NumericUpDown();
            this.backColorLabel = new System.Windows.Forms.Label();
            this.backColorCombo = new System.Windows.Forms.ComboBox();
            this.rssTextColorLabel = new System.Windows.Forms.Label();
            this.rssTextColorCombo = new System.Windows.Forms.ComboBox();
            this.stockNameColorLabel = new System.Windows.Forms.Label();
            this.stockNameColorCombo = new System.Windows.Forms.ComboBox();
            this.fontLabel = new System.Windows.Forms.Label();
            this.fontNameCombo = new System.Windows.Forms.ComboBox();
            this.fontSizeUpDown = new System.Windows.Forms.NumericUpDown();
            this.boldCheckBox = new System.Windows.Forms.CheckBox();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // linesListBox
            // 
            this.linesListBox.Location = new System.Drawing.Point(12, 12);
            this.linesListBox.Name = "linesListBox";
            this.linesListBox.Size = new System.Drawing.Size(160, 160);
            this.linesListBox.TabIndex = 0;
            this.linesListBox.SelectedIndexChanged += new System.EventHandler(this.linesListBox_SelectedIndexChanged);
            // 
            // addLineButton
            // 
            this.addLineButton.Location = new System.Drawing.Point(12, 180);
            this.addLineButton.Name = "addLineButton";
            this.addLineButton.Size = new System.Drawing.Size(76, 26);
            this.addLineButton.TabIndex = 1;
            this.addLineButton.Text = "Add line";
            this.addLineButton.Click += new System.EventHandler(this.addLineButton_Click);
            // 
            // removeLineButton
            // 
            this.removeLineButton.Location = new System.Drawing.Point(96, 180);
            this.removeLineButton.Name = "removeLineButton";
            this.removeLineButton.Size = new System.Drawing.Size(76, 26);
            this.removeLineButton.TabIndex = 2;
            this.removeLineButton.Text = "Remove line";
            this.removeLineButton.Click += new System.EventHandler(this.removeLineButton_Click);
            // 
            // topEdgeRadio
            // 
            this.topEdgeRadio.Location = new System.Drawing.Point(190, 12);
            this.topEdgeRadio.Name = "topEdgeRadio";
            this.topEdgeRadio.Size = new System.Drawing.Size(90, 22);
            this.topEdgeRadio.TabIndex = 3;
            this.topEdgeRadio.Text = "Top edge";
            this.topEdgeRadio.CheckedChanged += new System.EventHandler(this.placement_Changed);
            // 
            // bottomEdgeRadio
            // 
            this.bottomEdgeRadio.Location = new System.Drawing.Point(290, 12);
            this.bottomEdgeRadio.Name = "bottomEdgeRadio";
            this.bottomEdgeRadio.Size = new System.Drawing.Size(110, 22);
            this.bottomEdgeRadio.TabIndex = 4;
            this.bottomEdgeRadio.Text = "Bottom edge";
            this.bottomEdgeRadio.CheckedChanged += new System.EventHandler(this.placement_Changed);
            // 
            // slotLabel
            // 
            this.slotLabel.Location = new System.Drawing.Point(190, 44);
            this.slotLabel.Name = "slotLabel";
            this.slotLabel.Size = new System.Drawing.Size(100, 20);
            this.slotLabel.TabIndex = 5;
            this.slotLabel.Text = "Slot from edge";
            // 
            // slotUpDown
            // 
            this.slotUpDown.Location = new System.Drawing.Point(300, 42);
            this.slotUpDown.Name = "slotUpDown";
            this.slotUpDown.Size = new System.Drawing.Size(60, 22);
            this.slotUpDown.TabIndex = 6;
            this.slotUpDown.ValueChanged += new System.EventHandler(this.placement_Changed);
            // 
            // backColorLabel
            // 
            this.backColorLabel.Location = new System.Drawing.Point(190, 76);
            this.backColorLabel.Name = "backColorLabel";
            this.backColorLabel.Size = new System.Drawing.Size(100, 20);
            this.backColorLabel.TabIndex = 7;
            this.backColorLabel.Text = "Background";
            // 
            // backColorCombo
            // 
            this.backColorCombo.Location = new System.Drawing.Point(300, 74);
            this.backColorCombo.Name = "backColorCombo";
            this.backColorCombo.Size = new System.Drawing.Size(150, 22);
            this.backColorCombo.TabIndex = 8;
            this.backColorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.backColorCombo.SelectedIndexChanged += new System.EventHandler(this.color_Changed);
            // 
            // rssTextColorLabel
            // 
            this.rssTextColorLabel.Location = new System.Drawing.Point(190, 106);
            this.rssTextColorLabel.Name = "rssTextColorLabel";
            this.rssTextColorLabel.Size = new System.Drawing.Size(100, 20);
            this.rssTextColorLabel.TabIndex = 9;
            this.rssTextColorLabel.Text = "Headlines";
            // 
            // rssTextColorCombo
            // 
            this.rssTextColorCombo.Location = new System.Drawing.Point(300, 104);
            this.rssTextColorCombo.Name = "rssTextColorCombo";
            this.rssTextColorCombo.Size = new System.Drawing.Size(150, 22);
            this.rssTextColorCombo.TabIndex = 10;
            this.rssTextColorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rssTextColorCombo.SelectedIndexChanged += new System.EventHandler(this.color_Changed);
            // 
            // stockNameColorLabel
            // 
            this.stockNameColorLabel.Location = new System.Drawing.Point(190, 136);
            this.stockNameColorLabel.Name = "stockNameColorLabel";
            this.stockNameColorLabel.Size = new System.Drawing.Size(100, 20);
            this.stockNameColorLabel.TabIndex = 11;
            this.stockNameColorLabel.Text = "Stock names";
            // 
            // stockNameColorCombo
            // 
            this.stockNameColorCombo.Location = new System.Drawing.Point(300, 134);
            this.stockNameColorCombo.Name = "stockNameColorCombo";
            this.stockNameColorCombo.Size = new System.Drawing.Size(150, 22);
            this.stockNameColorCombo.TabIndex = 12;
            this.stockNameColorCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.stockNameColorCombo.SelectedIndexChanged += new System.EventHandler(this.color_Changed);
            // 
            // fontLabel
            // 
            this.fontLabel.Location = new System.Drawing.Point(12, 222);
            this.fontLabel.Name = "fontLabel";
            this.fontLabel.Size = new System.Drawing.Size(100, 20);
            this.fontLabel.TabIndex = 13;
            this.fontLabel.Text = "Font (all lines)";
            // 
            // fontNameCombo
            // 
            this.fontNameCombo.Location = new System.Drawing.Point(120, 220);
            this.fontNameCombo.Name = "fontNameCombo";
            this.fontNameCombo.Size = new System.Drawing.Size(170, 22);
            this.fontNameCombo.TabIndex = 14;
            // 
            // fontSizeUpDown
            // 
            this.fontSizeUpDown.Location = new System.Drawing.Point(300, 220);
            this.fontSizeUpDown.Name = "fontSizeUpDown";
            this.fontSizeUpDown.Size = new System.Drawing.Size(60, 22);
            this.fontSizeUpDown.TabIndex = 15;
            this.fontSizeUpDown.DecimalPlaces = 2;
            this.fontSizeUpDown.Minimum = new decimal(new int[] { 6, 0, 0, 0 });
            this.fontSizeUpDown.Maximum = new decimal(new int[] { 72, 0, 0, 0 });
            // 
            // boldCheckBox
            // 
            this.boldCheckBox.Location = new System.Drawing.Point(370, 220);
            this.boldCheckBox.Name = "boldCheckBox";
            this.boldCheckBox.Size = new System.Drawing.Size(80, 22);
            this.boldCheckBox.TabIndex = 16;
            this.boldCheckBox.Text = "Bold";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(290, 260);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(76, 26);
            this.okButton.TabIndex = 17;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Location = new System.Drawing.Point(374, 260);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(76, 26);
            this.cancelButton.TabIndex = 18;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
            // 
            // TickerSetupForm
            // 
            this.AcceptButton = this.okButton;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(464, 300);
            this.Controls.Add(this.linesListBox);
            this.Controls.Add(this.addLineButton);
            this.Controls.Add(this.removeLineButton);
            this.Controls.Add(this.topEdgeRadio);
            this.Controls.Add(this.bottomEdgeRadio);
            this.Controls.Add(this.slotLabel);
            this.Controls.Add(this.slotUpDown);
            this.Controls.Add(this.backColorLabel);
            this.Controls.Add(this.backColorCombo);
            this.Controls.Add(this.rssTextColorLabel);
            this.Controls.Add(this.rssTextColorCombo);
            this.Controls.Add(this.stockNameColorLabel);
            this.Controls.Add(this.stockNameColorCombo);
            this.Controls.Add(this.fontLabel);
            this.Controls.Add(this.fontNameCombo);
            this.Controls.Add(this.fontSizeUpDown);
            this.Controls.Add(this.boldCheckBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TickerSetupForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Stocks Ticker Setup";
            this.ResumeLayout(false);
        }
    }
}
