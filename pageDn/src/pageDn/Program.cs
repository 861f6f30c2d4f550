/*
 * Saves the rendered HTML of a fund quote page for the ticker given on the command line into the
 * user's documents folder. Main builds the page name, mapping a known exchange prefix or suffix to
 * a country query. downloadPage loads that page in an off-screen ticker.Browser until HTML arrives
 * or time runs out.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

using ticker;

namespace pageDn
{
	static class Program
	{
		static Dictionary<string, string> _mktWatchCountries = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase) {
			{ ".L", "?countrycode=uk" },
			{ "LON:", "?countrycode=uk"},
			{ ".TO", "?countrycode=ca"},
			{ ".DE", "?countrycode=de"}, 
			{ ".PA", "?countrycode=fr"}, 
    	};
		static string downloadPage(string url, string endBrowserAfterResultFromUrl, int timeout)
		{
			var screenBounds=Screen.PrimaryScreen.Bounds;
			var browser=	new ticker.Browser() { Opacity=0.01, ShowInTaskbar=false, StartPosition= FormStartPosition.Manual, Location=new Point(screenBounds.Right+1,screenBounds.Bottom+1) }; 
			browser.Show();
			// Under a debugger the page is shown at the screen origin and the timeout grows
			// fivefold, so the default 9000 ms becomes 45000.
			if (Debugger.IsAttached) { browser.Opacity=1; browser.Location=Point.Empty; timeout*=5; } else
				browser.Visible=false;
			string html=null;
			EventHandler<string> onNavigated=(sender,atUrl)=>{
				if (!atUrl.Contains(endBrowserAfterResultFromUrl)) return;
				html=browser.FinalHTML;
			};
			browser.Navigated+=onNavigated;
			browser.Navigate(url);

			var sw=new Stopwatch();
			sw.Start();
			// The browser raises its events on this thread, so DoEvents must pump messages here or
			// html is never set.
			while (html==null) {
				Thread.Sleep(4);
				Application.DoEvents();
				if (sw.ElapsedMilliseconds>timeout) break;
			}
			browser.Navigated-=onNavigated;
			browser.Navigate("about:blank");
			browser.Close();
			browser.Dispose();
			return html;
		}

		[STAThread]
		static void Main()
		{
			var args=Environment.GetCommandLineArgs();
			if (args.Length<2) return;
			var separator=Path.DirectorySeparatorChar;
			var settings= new XSettings(Environment.GetFolderPath(Environment.SpecialFolder.Personal)+separator+"stocksTicker options.xml");
			var secSet=settings.GetSection("PageDn");
			var timeout=secSet.GetValue("timeout", 9000);
			string s=args[1];
			var tickerNoExt=s;
			var i=s.IndexOf('.');
			var j=s.IndexOf(':');
			string exch=null;
			if (j>=0) exch=s.Substring(0, j+1);
			// When both a colon and a dot are present, the dot suffix replaces the colon prefix as
			// the exchange key.
			if (i>=0) exch=s.Substring(i);
			// "LON:VOD" gives j=3, exch "LON:" and part 7, so the page name is
			// "VOD?countrycode=uk". "BP.L" gives i=2 and exch ".L", so it becomes
			// "BP?countrycode=uk". An unknown exchange leaves the ticker unchanged.
			if (exch!=null&&_mktWatchCountries.ContainsKey(exch)) {
				var part=i<0?s.Length:i;
				tickerNoExt=s.Substring(j+1, part-(j+1))+_mktWatchCountries[exch];
			}

			var html=downloadPage("http://www.marketwatch.com/investing/fund/"+tickerNoExt, "imrworldwide.com", timeout);
			if (html==null) return;
			// A colon cannot stand in a Windows file name, so "LON:VOD" is written as "LON_VOD.html".
			File.WriteAllText(Environment.GetFolderPath(Environment.SpecialFolder.Personal)+"\\"+s.Replace(':', '_')+".html", html);

		}

	}
}
