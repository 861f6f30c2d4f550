/*
 * An empty 800 by 450 form that appears without taking focus from the active window and disposes
 * its component container together with itself.
 */
using System.ComponentModel;
using System.Windows.Forms;

using ticker;

namespace pageDn
{
	public class Form1 : Form
	{
		private System.ComponentModel.IContainer components;
		public Form1()
		{
			this.InitializeComponent();
		}
		protected override bool
		ShowWithoutActivation {get { return true; } }
		protected override void
		Dispose(bool disposing) {
			if (disposing && (this.components!=null)) {
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void
		InitializeComponent() {
			this.components=new System.ComponentModel.Container();
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize=new System.Drawing.Size(800, 450);
			this.Text="Form1";
		}
	}
}
