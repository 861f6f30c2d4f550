using System.Windows.Forms;

using System.Drawing;
using System.ComponentModel;

namespace ticker
{
	public partial class Browser
	{
		IContainer components;
		WebBrowser webBrowser1;

		protected override void
		Dispose (bool disposing)
		{
			if (disposing && (components!=null)) components.Dispose();
			base.Dispose(disposing);
		}
		void	InitializeComponent ()
		{
			webBrowser1=new WebBrowser();
			textBox1=new TextBox();
			SuspendLayout();
			// 
			// webBrowser1
			// 
			webBrowser1.Dock=DockStyle.Fill;
			webBrowser1.Location=new Point(0, 20);
			webBrowser1.MinimumSize=new Size(20, 20);
			webBrowser1.Name="webBrowser1";
			webBrowser1.Size=new Size(800, 430);
			webBrowser1.TabIndex=0;
			// 
			// textBox1
			// 
			textBox1.Dock=DockStyle.Top;
			textBox1.Location=new Point(0, 0);
			textBox1.Name="textBox1";
			textBox1.Size=new Size(800, 20);
			textBox1.TabIndex=1;
			// 
			// Browser
			// 
			AutoScaleDimensions=new SizeF(6F, 13F);
			AutoScaleMode=AutoScaleMode.Font;
			ClientSize=new Size(800, 450);
			Controls.Add(webBrowser1);
			Controls.Add(textBox1);
			Name	 ="Browser";
			Text	 ="Browser";
			KeyDown+=this.Browser_KeyDown;
			ResumeLayout(false);
			PerformLayout();
		}
		TextBox textBox1;
	}
}
