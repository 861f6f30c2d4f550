/*
 * A WebBrowser form used as a page loader. Navigate runs on the GUI thread. Once a document
 * completes and the control is no longer busy, its source is stored in FinalHTML and the Navigated
 * event reports the completed URL. Closing detaches every handler, releases the DOM COM objects,
 * disposes the control through reflection, nulls its reference fields recursively and trims the
 * process working set.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;

using System.Linq;
using System.Reflection;

namespace ticker
{
	public partial class Browser : Form
	{
		public long Progress;
		public long ProgressMaximum;
		public string FinalHTML;
		public string LastNavigatedUrl;

		[DllImport("kernel32.dll", EntryPoint="SetProcessWorkingSetSize", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
		/// <summary>
		/// Collecting garbage and running finalizers first frees memory before the working set is
		/// trimmed.
		/// </summary>
		public static void FlushMemory ()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				// Calling with both sizes set to -1 indicates 
				// that the OS should decide
				SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, -1, -1);
		}
		protected override bool ShowWithoutActivation { get { return true; } }

		public Browser () 
		{
			InitializeComponent();
			textBox1.KeyDown+=Browser_KeyDown;
			webBrowser1.ScriptErrorsSuppressed=true;
			webBrowser1.Navigated+=WebBrowser1_Navigated;
			webBrowser1.DocumentCompleted+=WebBrowser1_DocumentCompleted;
			webBrowser1.DocumentTitleChanged +=WebBrowser1_DocumentTitleChanged;
			webBrowser1.NewWindow	+=WebBrowser1_NewWindow;
			webBrowser1.ProgressChanged+=WebBrowser1_ProgressChanged;
		}
		protected override void OnClosing (CancelEventArgs e) 
		{
			webBrowser1.Navigated-=WebBrowser1_Navigated;
			webBrowser1.DocumentCompleted-=WebBrowser1_DocumentCompleted;
			webBrowser1.DocumentTitleChanged -=WebBrowser1_DocumentTitleChanged;
			webBrowser1.NewWindow -=WebBrowser1_NewWindow;
			webBrowser1.ProgressChanged -=WebBrowser1_ProgressChanged;

			clearMemLk();
			base.OnClosing(e);

			// Invokes the control's one-parameter Dispose overload by reflection with true, as a
			// disposing call.
			webBrowser1.GetType().GetMethods(BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance)
				.Where(m=>m.Name=="Dispose" && m.GetParameters().Length==1).FirstOrDefault().Invoke(webBrowser1, new object[]{true});
			shredO(webBrowser1);
			webBrowser1=null;
			Marshal.CleanupUnusedObjectsInCurrentContext();
			FinalHTML=null;
			FlushMemory();
		}
		/// <summary>
		/// Nulls each reference-type instance field and disposes it if it is disposable. It then
		/// releases a COM object or recurses into anything else, swallowing errors from those
		/// steps. Because a field is nulled before recursing, a cycle back to an object finds that
		/// field already empty.
		/// </summary>
		static void shredO( object o) {
			if (o==null)
				return;
			var oType=o.GetType();
			var fields=oType.GetFields(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic);
			foreach (var f in fields) {
				if (f.FieldType.IsValueType) continue;
				var subO=f.GetValue(o);
				if (subO==null) continue;
				f.SetValue(o, null);

				var disposable=subO as IDisposable;
				if (disposable!=null) disposable.Dispose();
				try {
					if (Marshal.IsComObject(subO))
						Marshal.ReleaseComObject(subO);
					else shredO(subO);
				} catch {}
			}
		}
		void callOnGui (Action a)
		{
			if (InvokeRequired)
				Invoke(a);
			else a();
		}

		public void Navigate (string url)
		{
			callOnGui(()=>{
				// Stops the current load and releases the old document's COM objects before
				// loading the new URL.
				webBrowser1.Stop();
				clearMemLk();
				textBox1.Text=url;
				webBrowser1.Navigate(url);
			});
		}

		private void WebBrowser1_ProgressChanged (object sender, WebBrowserProgressChangedEventArgs e)
		{
			Progress=e.CurrentProgress;
			ProgressMaximum=e.MaximumProgress;
		}

		void WebBrowser1_NewWindow (object sender, CancelEventArgs e)
		{
			e.Cancel=true;
		}

		void WebBrowser1_DocumentTitleChanged (object sender, EventArgs e)
		{
			Text= "browser:"+webBrowser1.DocumentTitle;
		}

		public event EventHandler<string> Navigated;
		/// <summary>
		/// DocumentCompleted fires for each frame. While IsBusy is true the top page is still
		/// loading, so FinalHTML is set only after the whole page finishes.
		/// </summary>
		void WebBrowser1_DocumentCompleted (object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (webBrowser1.IsBusy)
				return ;
			FinalHTML=webBrowser1.DocumentText;
			clearMemLk();

			// A missing URL is reported as an empty string, so handlers such as the one in
			// downloadPage can call Contains on it.
			Navigated?.Invoke(this, e.Url?.ToString()??"");
		}
		void clearMemLk () 
		{
			var doc=webBrowser1.Document;
			if (doc== null) return;
			doc.Click+=click_handler; doc.Click-=click_handler;
			var bod=doc.Body;
			if (bod!=null) {
				bod.Click+=click_handler; bod.Click-=click_handler;
				Marshal.ReleaseComObject(bod.DomElement);
				bod=null;
			}
			if(doc.DomDocument!=null)
				Marshal.ReleaseComObject(doc.DomDocument);
		}
		void click_handler (object sender, HtmlElementEventArgs e) {	}

		void WebBrowser1_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
			LastNavigatedUrl=e.Url?.ToString()??"";
			textBox1.Text= webBrowser1.Url?.ToString()??"";
		}

		/// <summary>
		/// Enter in the address box, which is wired here as well as on the form, navigates to the
		/// box's text. Marking the key handled stops further processing.
		/// </summary>
		void Browser_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode== Keys.Return) {
				e.Handled=true;
				webBrowser1.Navigate(textBox1.Text);
				return;
			}
		}
	}
}
