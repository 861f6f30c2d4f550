/*
 * Runs the ticker program. Main refuses to start beside another instance, settles where the XML
 * settings live, builds a ScrollerForm for the root settings and one for each ExtraLine section,
 * then spins its own message loop until Quit is set. The live forms are kept in static lists
 * (Screens, CustomPositioned, DefaultScroller) that CleanupForms empties and loadForms refills.
 * Setting Reset rebuilds everything from a fresh read of the settings file, while ResetTopMost
 * only reapplies placement. EnterSocket and ExitSocket form a counting gate that limits concurrent
 * TCP work to MaxTcpSockets, and BlogPost.PostToTip turns post HTML into at most 15 plain lines.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ticker
{
	internal static class Program
	{
        public static string SettingsFilePath = null;
        public static XSettings ApplicationSetup = null;
        public static ScrollerForm DefaultScroller = null;
        /// <summary>
        /// Holds one ScreenLines before Main runs, so Screens[0], which backs TopLines and
        /// BottomLines, exists even with a single monitor; Main appends one entry for each further
        /// monitor.
        /// </summary>
        public static List<ScreenLines> Screens = new List<ScreenLines>(new ScreenLines[] { new ScreenLines() });
        /// <summary>
        /// Screens[0] serves both monitor 0 and forms whose AtMonitorNumber is negative, since
        /// activateScroller files both there.
        /// </summary>
        public static List<ScrollerForm> TopLines { get { return Screens[0].TopLines; } }
        public static List<ScrollerForm> BottomLines { get { return Screens[0].BottomLines; } }
        public static List<ScrollerForm> CustomPositioned = new List<ScrollerForm>();
        /// <summary>
        /// The order is each screen's bottom lines, then its top lines, then the custom-positioned
        /// forms. A form that is both ordered and custom-positioned is yielded twice.
        /// </summary>
        public static IEnumerable<ScrollerForm> AllScrollers
        {
            get
            {
                foreach (ScreenLines scr in Screens)
                {
                    foreach (ScrollerForm f in scr.BottomLines)
                        yield return f;
                    foreach (ScrollerForm f in scr.TopLines)
                        yield return f;
                }
                foreach (ScrollerForm f in CustomPositioned)
                    yield return f;
            }
        }
        /// <summary>
        /// Flags polled by runForms on every pass. Setting one only requests the work, which then
        /// runs on the loop's thread.
        /// </summary>
        public static bool Reset = false, ResetTopMost = false;
        public static bool Quit = false;
        /// <summary>
        /// Created signaled. It is also the lock that guards _socketsCount, and ExitSocket sets it
        /// to release one thread waiting in EnterSocket.
        /// </summary>
        readonly static AutoResetEvent _socketsCountEvent = new AutoResetEvent(true);
        static int _socketsCount;
        private static TickerSetupForm _tickerSetupDlg;
        /// <summary>
        /// Defaults to 5 when the setting is absent, and is read once per EnterSocket call.
        /// </summary>
        static int MaxTcpSockets { get { return ApplicationSetup.GetValue("MaxTcpSockets", 5); } }

        /// <summary>
        /// Usage counters live in an INI under ApplicationData, apart from the XML settings, so
        /// reloading or moving that file leaves them untouched.
        /// </summary>
        public static INI SettingsIni = new INI(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\stocksTicker.ini");
        internal static bool DidDonate 
        { 
            get { return SettingsIni["Usage"].GetFlag("DidDonate", false); } 
            set { SettingsIni["Usage"].PutFlag("DidDonate", value); }
        }
        internal static int UsageCount
        {
            get { return SettingsIni["Usage"].GetInt("Count"); }
            set { SettingsIni["Usage"].PutInt("Count", value); }
        }
        internal static DateTime LastDonateAsk
        {
            // A missing or unparsable value yields DateTime.MinValue, which never blocks the daily
            // check in nagForDonation. The date is stored in the current culture's short format.
            get { DateTime value; return DateTime.TryParse(SettingsIni["Usage"].Get("LastDonateAsk", DateTime.MinValue.ToShortDateString()), out value) ? value : DateTime.MinValue; }
            set { SettingsIni["Usage"].Put("LastDonateAsk", value.ToShortDateString()); }
        }

		[STAThread]
		static void Main()
		{
			// Leaves quietly, before any window is created, when another process already holds
			// this name.
			if (WinApi.ThisProcessIsAlreadyRunning("freeStocksTicker"))
				return;

			// Initialize settings
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

            // Gives every monitor present at startup its own ScreenLines, so a valid
            // AtMonitorNumber can index Screens directly.
            while (Screens.Count < Screen.AllScreens.Length)
                Screens.Add(new ScreenLines());

			// Must come before loadForms, which reads SettingsFilePath.
			setSettingsFilePath();

			// Initialize and run the scroll form
			loadForms();
			runForms();

			// Reached only once the loop in runForms has ended.
			WinApi.FreeUniqueProcessMutex();

			CleanupForms();
		}

		/// <summary>
		/// With no file beside the executable, the My Documents path is taken even if no file is
		/// there. Otherwise the path switches to My Documents whenever a file lands or already sits
		/// there, and stays local only if the local copy could be neither moved nor copied.
		/// </summary>
		private static void setSettingsFilePath()
		{
			const string settingsName = "stocksTicker options.xml";
			string separator = Path.DirectorySeparatorChar.ToString();
			SettingsFilePath = Application.StartupPath + separator + settingsName;
			// if application file is deployed read only, use My Documents for settings
			var myDocsSettings = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + separator + settingsName;
			if (!File.Exists(SettingsFilePath))
				SettingsFilePath = myDocsSettings;
			else
			{
				try
				{
					// When both copies exist, the one in My Documents wins and the local one is
					// deleted unread.
					if (File.Exists(myDocsSettings))
					{
						File.Delete(SettingsFilePath);
						SettingsFilePath = myDocsSettings;
					}
					else
					{
						File.Move(SettingsFilePath, myDocsSettings);
						SettingsFilePath = myDocsSettings;
					}
				}
				catch
				{
					// Move or delete failed, for example on a read-only install folder: copy and
					// delete are each tried on their own. Only once My Documents holds the file is
					// the original deleted and the path switched there.
					try
					{
						File.Copy(SettingsFilePath, myDocsSettings);
					}
					catch
					{ }
					if (!File.Exists(myDocsSettings))
						return;
					try
					{
						File.Delete(SettingsFilePath);
					}
					catch
					{ }
					SettingsFilePath = myDocsSettings;
				}
			}
		}
		
		/// <summary>
		/// Hand-written message loop: each pass pumps messages, pauses 4 ms, then acts on the Reset
		/// and ResetTopMost flags, so a flag set from an event handler takes effect within one
		/// pass.
		/// </summary>
		private static void runForms()
		{
			DateTime start = DateTime.Now;
			bool nagDone = false;
			while (!Quit)
			{
				// Window messages, including the setup dialog's FormClosed handler, are dispatched
				// here on the main thread.
				Application.DoEvents();

				// nagForDonation runs once per process, about five seconds after the loop starts,
				// when the forms already exist to own the message box.
				if (!nagDone && DateTime.Now.Subtract(start).TotalSeconds > 5)
				{
					nagDone = true;
					nagForDonation();
				}

				// The pause keeps the loop from spinning at full CPU; under Mono the managed
				// Thread.Sleep is used instead of the WinApi call.
				if (ScrollerForm.IsMono)
					Thread.Sleep(4);
				else
					WinApi.SleepEx(4, true);

				// Forms are closed and the lists emptied before loadForms reads the settings file
				// again, so no old form stays listed beside the new ones.
				if (Reset)
				{
					CleanupForms();
					Reset = false;
					loadForms();
				}
				if (ResetTopMost)
					applyTopOrBottomMost();
			}
		}

		/// <summary>
		/// True from the opening of the setup dialog until its FormClosed handler runs.
		/// </summary>
		public static bool RunningSetup = false;
		/// <summary>
		/// A second call only focuses the open dialog. Otherwise settings are saved before the
		/// scrollers are closed, and closing the dialog sets Reset so runForms recreates them.
		/// </summary>
		internal static void ShowSetupDialog()
		{
			if (_tickerSetupDlg != null)
				_tickerSetupDlg.Focus();
			else
			{
				SaveAllSettings();
				RunningSetup = true;
                CleanupForms();
				_tickerSetupDlg = new TickerSetupForm();
				_tickerSetupDlg.Show();
                _tickerSetupDlg.FormClosed += (s, e2) => { Reset = true; _tickerSetupDlg = null; RunningSetup = false; };
			}
		}

        /// <summary>
        /// Clears its flag first. With BottomMost, the default, every form goes to the bottom;
        /// otherwise nothing happens unless IsAppBar is set. Forms on monitor 1 or higher then
        /// become app bars one by one, while the rest are made top-most and their rectangles merged
        /// per edge.
        /// </summary>
        private static void applyTopOrBottomMost()
		{
			ResetTopMost = false;
			if (ApplicationSetup.GetValue("BottomMost", true))
			{
				foreach (ScrollerForm sf in AllScrollers)
					sf.SetToBottom();
			}
			else
            {
                if (!ApplicationSetup.GetValue("IsAppBar", false))
                    return;
                Rectangle unionTopMost = Rectangle.Empty, unionBottomMost = Rectangle.Empty;
                ScrollerForm topEdgeForm = null, bottomEdgeForm = null;
                foreach (ScrollerForm sf in AllScrollers)
                {
                    if(sf.AtMonitorNumber >= 1)
                    {
                        sf.SetAsAppBar();
                    }
                    else
                    {
                        Rectangle r = sf.SetAsTopMost();
                        if (sf.IsTopLine)
                        {
                            if (topEdgeForm == null)
                            {
                                topEdgeForm = sf;
                                unionTopMost = r;
                            }
                            else
                                unionTopMost = GdiEx.merge(r, unionTopMost);
                        }
                        else if (BottomLines.Contains(sf))
                        {
                            if (bottomEdgeForm == null)
                            {
                                bottomEdgeForm = sf;
                                unionBottomMost = r;
                            }
                            else
                                unionBottomMost = GdiEx.merge(r, unionBottomMost);
                        }
                    }
                }
                // Only the first form found at each edge calls ForceAppBar, passing the rectangle
                // merged from all forms at that edge, so one reservation covers the stacked lines.
                if (topEdgeForm != null)
                    topEdgeForm.ForceAppBar(unionTopMost);
                if (bottomEdgeForm != null)
                    bottomEdgeForm.ForceAppBar(unionBottomMost);
            }
        }
        /// <summary>
        /// Builds every form from a fresh read of SettingsFilePath. The root settings become
        /// DefaultScroller and each ExtraLine section adds one more form, then placement is applied
        /// to all of them.
        /// </summary>
        private static void loadForms()
		{
			// Read in App Settings
			ApplicationSetup = new XSettings(SettingsFilePath);
			// create each scroller page selecting scroller top/bottom
			DefaultScroller = activateScroller(ApplicationSetup);
			foreach (XSettings extraLine in ApplicationSetup.Sections("ExtraLine"))
				activateScroller(extraLine);

            applyTopOrBottomMost();
		}
        public static void CleanupForms()
        {
            // DefaultScroller is closed separately because it appears in AllScrollers only when it
            // is ordered or custom-positioned.
            if(DefaultScroller != null)
                DefaultScroller.Close();
            foreach (ScrollerForm scrl in AllScrollers)
                try { scrl.Close(); }catch { }
            // Ten DoEvents passes let the close messages run before the lists are dropped.
            // Exceptions from closing or pumping are swallowed.
            for (int i = 0; i < 10; i++)
                try { Application.DoEvents(); }catch { }
            DefaultScroller = null;
            TopLines.Clear();
            BottomLines.Clear();
            CustomPositioned.Clear();
            // Screens[0] was already emptied through TopLines and BottomLines, so this loop starts
            // at 1; the ScreenLines entries themselves are kept.
            for (int scr = 1; scr < Screens.Count; scr++)
            {
                Screens[scr].BottomLines.Clear();
                Screens[scr].TopLines.Clear();
            }
        }
        /// <summary>
        /// Creates a single scroller form based on the XSettings passed.
        /// </summary>
        /// <param name="scrollerSetup">The setup to base the new scroller from.</param>
        /// <returns>The scroller form created.</returns>
        private static ScrollerForm activateScroller(XSettings scrollerSetup)
        {
            ScrollerForm sf = new ScrollerForm();
            sf.ScrollerSetup = scrollerSetup;
            sf.Show();
            // A form can go to CustomPositioned and, if it is also ordered, to a monitor's list as
            // well.
            if (sf.CustomPosition)
                CustomPositioned.Add(sf);
            if (sf.IsOrdered)
            {
                // A monitor number beyond the screens found at startup falls back to -1. With two
                // monitors, 2 becomes -1 and the form joins Screens[0]'s lists.
                if (sf.AtMonitorNumber >= Screens.Count)
                    sf.AtMonitorNumber = -1;
                if(sf.AtMonitorNumber < 0)
                {
                    if (sf.IsTopLine)
                        TopLines.Add(sf);
                    else
                        BottomLines.Add(sf);
                }
                else
                {
                    if (sf.IsTopLine)
                        Screens[sf.AtMonitorNumber].TopLines.Add(sf);
                    else
                        Screens[sf.AtMonitorNumber].BottomLines.Add(sf);
                }
            }
            // Reads the placement flags from scrollerSetup.Root rather than from the section. This
            // runs before the applyTopOrBottomMost pass in loadForms.
            if (scrollerSetup.Root.GetValue("IsAppBar", false))
                sf.SetAsTopMost();
            else if (scrollerSetup.Root.GetValue("BottomMost", true))
                sf.SetToBottom();
            return sf;
        }

        public static HttpWebRequest CreateWebRequest(string url)
        {
            if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase)
                && !url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                url = "http://" + url;

            var result = (HttpWebRequest)WebRequest.Create(url);
            result.Method = "GET";
            result.ContentType = "application/x-www-form-urlencoded";
            result.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64; Trident/7.0; rv:11.0) like Gecko";
            result.Accept = "text/html, application/xhtml+xml, image/jxr, */*";
            result.Proxy = WebRequest.DefaultWebProxy;
            if (result.CookieContainer == null)
                result.CookieContainer = new CookieContainer();
            // Credentials come from the Proxy section's user and pass only when SetUser is true.
            // Before settings load, or otherwise, the default credentials are used.
            if(ApplicationSetup != null && ApplicationSetup.HasSection("Proxy") && ApplicationSetup.GetSection("Proxy").GetValue("SetUser", false))
            {
                result.Proxy.Credentials = new NetworkCredential(ApplicationSetup.GetSection("Proxy")["user"], ApplicationSetup.GetSection("Proxy")["pass"]);
            }
            else
                result.Proxy.Credentials = CredentialCache.DefaultCredentials;
            return result;
        }
        /// <summary>
        /// Called once per run, so UsageCount counts launches lasting over five seconds. The
        /// question comes at counts 5, 10, 15 and so on, at most once a day and never after
        /// DidDonate is set. Under Mono both the count and the question are skipped.
        /// </summary>
        private static void nagForDonation()
        {
            if (ScrollerForm.IsMono)
                return;
            UsageCount++;
            if (!DidDonate && LastDonateAsk < DateTime.Today && UsageCount > 1 && (UsageCount % 5) == 0)
            {
                LastDonateAsk = DateTime.Today;
                // A Yes runs DefaultScroller's donate menu handler as if the item had been
                // clicked.
                if (MessageBox.Show(DefaultScroller, "You seem to benefit from using this software.\r\n\r\nMake a small donation?", "Free Stocks Ticker", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
                    DefaultScroller.donateToolStripMenuItem_Click(null, null);
            }
        }

		public static void SaveAllSettings()
		{
            foreach (ScrollerForm sf in AllScrollers)
                sf.SaveSettings();
		}

		public static string MakeYahooLink(string stockTicker)
		{
			return "http://finance.yahoo.com/q?s=" + stockTicker;
		}

		/// <summary>
		/// Blocks until fewer than maxSockets slots are taken, then takes one. The unlocked check
		/// skips the lock while the gate is full, and the repeat under the lock stops two threads
		/// from both taking the last slot. Each wait ends on ExitSocket's signal or after 3 ms, so
		/// a missed signal only costs a retry. With a limit of 5 and five slots held, a sixth
		/// caller loops until an ExitSocket drops the count to 4.
		/// </summary>
		public static void EnterSocket()
		{
			int maxSockets = MaxTcpSockets;
			while (true)
			{
				if (_socketsCount < maxSockets)
					lock (_socketsCountEvent)
						if (_socketsCount < maxSockets)
						{
							_socketsCount++;
							break;
						}
				_socketsCountEvent.WaitOne(3);
			}
		}
		/// <summary>
		/// Call exactly once for each EnterSocket. The decrement shares EnterSocket's lock, and Set
		/// wakes a single waiter.
		/// </summary>
		public static void ExitSocket()
		{
			lock (_socketsCountEvent)
				_socketsCount--;
			_socketsCountEvent.Set();
		}
		/// <summary>
		/// Ordered forms on one monitor, split by screen edge.
		/// </summary>
		public class ScreenLines
		{
            public List<ScrollerForm> BottomLines = new List<ScrollerForm>(), TopLines = new List<ScrollerForm>();
        }
	}
    public class BlogPost
    {
        public string Title { get; set; }
        public DateTime Published { get; set; }
        public string Url { get; set; }
        public int NumComments { get; set; }
        public List<string> Tags { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Null gives null. Otherwise tags are stripped, four entities are decoded and the text is
        /// wrapped into at most 15 lines of at most 65 characters each.
        /// </summary>
        public static string PostToTip(string post)
        {
            if (post == null)
                return null;
            // Source line breaks are dropped first, so only <br>, <br/> and </p> start new lines.
            post = post.Replace("\n", "").Replace("\r", "");
            post = post.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("</p>", "\n");
            // Copies only the text outside <...> pairs, so "a<b>c</b>d" becomes "acd".
            int i1 = post.IndexOf('<');
            if (i1 >= 0)
            {
                StringBuilder sb = new StringBuilder();
                int lst = 0, i2 = -1;
                while (i1 >= 0)
                {
                    sb.Append(post.Substring(lst, i1 - lst));
                    i2 = post.IndexOf('>', i1 + 1);
                    if (i2 < 0)
                        break;
                    lst = i2 + 1;
                    i1 = post.IndexOf('<', i2 + 1);
                }
                if (i2 > 0) sb.Append(post.Substring(lst));
                post = sb.ToString();
            }
            // &amp; is decoded first, so "&amp;lt;" becomes "<" and not "&lt;".
            string[] repl = new string[] { "&amp;", "&", "&lt;", "<", "&gt;", ">", "&quot;", "\"" };
            for (int i = 0; i < repl.Length; i += 2)
                post = post.Replace(repl[i], repl[i + 1]);
            StringBuilder result = new StringBuilder();
            string[] lns = post.Split('\n');
            int countLines = 0;
            // Every added line is trimmed and counted toward the 15-line cap, empty lines
            // included.
            Action<string> appendLine = (line) => { result.AppendLine(line.Trim()); countLines++; };
            foreach (string ln in lns)
            {
                string ln2 = ln;
                // A 150-character line with no spaces is split into pieces of 65, 65 and 20.
                while (ln2.Length > 65 && countLines < 15)
                {
                    // Breaks at the last space within the first 66 characters, or hard at 65 if
                    // there is none past the first; the space starts the next piece and is
                    // trimmed when added.
                    int lst = ln2.LastIndexOf(' ', 65);
                    if (lst <= 0) lst = 65;
                    appendLine(ln2.Substring(0, lst));
                    ln2 = ln2.Substring(lst);
                }
                // Once 15 lines are written, the rest of the post is dropped, including the tail
                // of a line still being split.
                if (countLines >= 15)
                    break;
                appendLine(ln2);
                if (countLines >= 15)
                    break;
            }
            // Each line, the last one included, ends with Environment.NewLine.
            return result.ToString();
        }
    }
}
