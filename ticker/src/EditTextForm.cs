using System;
using System.Windows.Forms;

namespace ticker
{
    /// <summary>
    /// Edits one multiline text; the caller reads textBox1 after ShowDialog.
    /// </summary>
    public partial class EditTextForm : Form
    {
        public EditTextForm()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
