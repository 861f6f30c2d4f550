/*
 * Draws one borderless strip that scrolls stock quotes or RSS headlines and lets the user switch
 * between them from a context menu. Only the default strip's timer runs, and each tick calls
 * timerTick and Refresh on every strip in Program.Screens and Program.CustomPositioned. Settings
 * come from an XSettings node through loadSetup and are written back by SaveSettings when the form
 * closes. Worker threads fetch quotes into _quotes and posts into _rssItems, which lock(this)
 * guards. Paint then pulls the next item into the TickingList whenever it expects more. Hovering
 * slows the scroll and shows a tooltip, and dragging moves the items sideways.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ShellLib;
using ticker.Properties;
using ticker.Quotes;

namespace ticker
{
    public sealed partial class ScrollerForm : Form
    {
        /// <summary>
        /// Shared by all strips; picks which post to show next in the two random modes.
        /// </summary>
        private static readonly Random _rnd = new Random();
        /// <summary>
        /// Used until a stocksList option replaces it; DefaultStocksList joins these with commas.
        /// </summary>
        private static readonly string[] _defaultStocks = { "SPY", "DIA", "XLF", "XLE", "XLY", "XLK", "XLV", "XLB", "XLI", "XLP", "XLU" };
        /// <summary>
        /// Static, so every strip's loadSetup overwrites it and the last strip loaded decides the
        /// age limit passed to SimpleRSS.
        /// </summary>
        private static int _maxDaysOld = 5;
        private static bool _showQuoteNames = true;
        /// <summary>
        /// Maps a ticker to its display name, case-insensitively. It is filled once from
        /// renameStock elements and read by quoteName ahead of any company name.
        /// </summary>
        private static readonly Dictionary<string, string> _renameStocks = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Pixel height of one strip line, computed in loadSetup from the font size and screen DPI.
        /// It is static, so the strip loaded last sets the value that every later CreateBounds call
        /// uses.
        /// </summary>
        private static int _linesHeight = 16;
        /// <summary>
        /// Tickers whose headline feed returned no post list. updateTooltip never tries them again
        /// during this run.
        /// </summary>
        private static readonly HashSet<string> _failedTickerHeadlines = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// On Mono, limits the forced focus and tooltip update during a hover to one every 2
        /// seconds.
        /// </summary>
        private readonly Stopwatch _monoTimer = new Stopwatch();
        /// <summary>
        /// Spaces the hover slowdown steps at least 80 ms apart.
        /// </summary>
        private readonly Stopwatch _slowedStopwatch = new Stopwatch();
        /// <summary>
        /// Time since the context menu began opening; contextMenuStrip1_Closing refuses to close it
        /// within the first 150 ms.
        /// </summary>
        private readonly Stopwatch _swContextMenu = new Stopwatch();
        /// <summary>
        /// Time since the last fetch finished. timerTick resets it when a fetch starts, and only
        /// the worker restarts it, so Elapsed stays at zero and no second fetch starts while one is
        /// running.
        /// </summary>
        private readonly Stopwatch _swRefresh = new Stopwatch();
        /// <summary>
        /// Holds the items on the strip, their positions and the scroll speed.
        /// </summary>
        private readonly TickingList _ticks = new TickingList();
        /// <summary>
        /// Started when a non-empty tooltip is shown. In headline modes the tooltip is not replaced
        /// within 1 second of that.
        /// </summary>
        private readonly Stopwatch _toolTipStopwatch = new Stopwatch();
        /// <summary>
        /// Icon drawn after each headline; null adds no icon.
        /// </summary>
        private Image _addImageAfterRssText;
        private Brush _backBrush;
        private Image _cnnImage;
        private IQuoteSource _quoteSource;
        private Image _foxImage;
        private ShellLib.AppBar _appBar;
        private float _minutesToRefreshRss = 10f;
        /// <summary>
        /// Running counter of items handed to the strip. Stock mode and in-order RSS take it modulo
        /// the list length, and AllRssInOrder waits until it passes the list count before fetching
        /// again.
        /// </summary>
        public int NextTickingItemIndex;
        /// <summary>
        /// Pointer position at the previous drag event; null when no drag is under way.
        /// </summary>
        private Point? _lastMouseDn;
        /// <summary>
        /// Time of the last drag step larger than 4 px. A click within 0.2 s of it opens no link,
        /// so releasing a drag does not follow one.
        /// </summary>
        private DateTime? _lastMoveTickersTs;
        /// <summary>
        /// Round number that the shared post list was last cleared for. It catches up to
        /// _nextRssItemsVersion on the first append of each round.
        /// </summary>
        private int _lastRssItemsVersion = 0;
        private bool _lowQuality;
        private bool _mouseHovering;
        /// <summary>
        /// Raised once for each multi-feed fetch round.
        /// </summary>
        private int _nextRssItemsVersion = 0;
        /// <summary>
        /// Replaced as a whole by readQuotes on a worker thread; null until the first fetch
        /// succeeds and again after switching to stocks.
        /// </summary>
        private Dictionary<string, QuoteResult> _quotes;
        private Brush _rssTextBrush = Brushes.Yellow;
        private Color _rssTextColor = Color.Yellow;
        private Image _rssImage;
        private string _rssUrl = "http://rss.cnn.com/rss/cnn_topstories.rss";
        /// <summary>
        /// All posts available to show, guarded by lock(this); null means nothing is loaded yet or
        /// the last single-feed read failed.
        /// </summary>
        private List<BlogPost> _rssItems;
        /// <summary>
        /// Raised by every showTooltip call and whenever the menu opens. The Mono retry loop in
        /// showTooltip stops once this no longer matches the number it started with.
        /// </summary>
        private int _showingTooltipVersion = 1;

        private XSettings _scrollerSetup;
        private float _secondsToRefreshStocks = 120f;
        private bool _setupLoaded;
        /// <summary>
        /// True from when the "Reading headlines" tip is shown until the headline download ends.
        /// </summary>
        private bool _showingStockHeadlinesTip;
        /// <summary>
        /// Ticker whose headlines tooltip is showing or being read; updateTooltip skips a new
        /// download for the same ticker.
        /// </summary>
        private string _showingTickerTooltip;
        private Brush _stockNameBrush = Brushes.LightGray;
        private Color _stockNameColor = Color.LightGray;
        /// <summary>
        /// Replaced as a whole by loadSetup and the edit dialog rather than changed in place, so
        /// addNextTickingQuote can take a copy of the reference and index it.
        /// </summary>
        private string[] _stocks = _defaultStocks;
        private TickerOption _tickingOption = TickerOption.Quotes;
        /// <summary>
        /// Set once SetBottom has run; OnActivated then pushes the window back down instead of
        /// activating it.
        /// </summary>
        private bool _wasSetToBottom;
        /// <summary>
        /// Cached result of the runtime check in IsMono.
        /// </summary>
        private static bool? _isMono;
        /// <summary>
        /// AtLineCount is the strip's line slot at its screen edge and AtMonitorNumber its screen;
        /// both go to WinApi.CreateBounds and are saved only while IsOrdered is set.
        /// </summary>
        public int AtLineCount = 0,AtMonitorNumber = -1;
        /// <summary>
        /// When true, DesiredFormBounds comes from the saved rectangle instead of a line slot.
        /// </summary>
        public bool CustomPosition;
        /// <summary>
        /// Where the strip must sit; OnLocationChanged snaps the form back to its location and
        /// Form1_Load applies its size.
        /// </summary>
        public Rectangle DesiredFormBounds;
        public bool IsOrdered = true;
        public bool IsTopLine;

        public ScrollerForm()
        {
            InitializeComponent();
            // Assigned through the property so the Edit Stocks menu item's visibility matches the
            // starting option.
            TickingOption = _tickingOption;
            // Provisional bounds that loadSetup may replace once a settings node is assigned.
            DesiredFormBounds = WinApi.CreateBounds(false, 0, _linesHeight, -1);
            Location = new Point(0, 0);
            // Kept at 1 by 1 until Form1_Load applies DesiredFormBounds.
            Size = new Size(1, 1);
            Opacity = 0.83;

            // Turning off Selectable keeps the strip from taking input focus like a normal
            // control.
            SetStyle(ControlStyles.Selectable | ControlStyles.SupportsTransparentBackColor, false);
            DoubleBuffered = true;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // Icons start at 14 px; OnSizeChanged rescales them to the client height once the real
            // size is known.
            if (_cnnImage == null)
            {
                _cnnImage = Resources.cnn_tiny;
                GdiEx.ScaleImage(ref _cnnImage, 14, false, true);
            }
            if (_foxImage == null)
            {
                _foxImage = Resources.fnc_tiny;
                GdiEx.ScaleImage(ref _foxImage, 14, false, true);
            }
            if (_rssImage == null)
            {
                _rssImage = Resources.rss24;
                GdiEx.ScaleImage(ref _rssImage, 14, false, true);
            }
            // Fallback used until the refresh rate is read.
            timer1.Interval = 30;
            try
            {
                // One tick per display frame: at 60 Hz, 1000 / 60 gives 16 ms. A failing call, or
                // a rate of 0 that makes the division throw, leaves the 30 ms fallback.
                timer1.Interval = 1000 / WinApi.GetPrimaryScreenRefresh();
            }
            catch
            {
                timer1.Interval = 30;
            }
        }

        /// <summary>
        /// Disposes the image unless it is the very object passed as the resource, then clears the
        /// field, so a scaled copy is freed before it is replaced.
        /// </summary>
        private void freeImg(ref Image img, Image resource)
        {
            if (!ReferenceEquals(img, resource)) img?.Dispose();
            img = null;
        }
        /// <summary>
        /// Rescales the three feed icons to the client height and picks the post-headline icon
        /// again to match the current feed URL.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The cast truncates: a 20 px client height gives 16.4, so icons become 16 px high.
            // Heights of 3 px or less leave the icons as they are.
            var h = (int)(ClientSize.Height - 3.6);
            if (h <= 0) return;
            // Skips the work when the icons already have this height, since a resize that keeps
            // the height needs no rescale.
            if (_cnnImage?.Height == h) return;
            freeImg(ref _cnnImage, Resources.cnn_tiny);
            freeImg(ref _foxImage, Resources.fnc_tiny);
            freeImg(ref _rssImage, Resources.rss24);
            _cnnImage = Resources.cnn_tiny;
            GdiEx.ScaleImage(ref _cnnImage, h, false, true);
            _foxImage = Resources.fnc_tiny;
            GdiEx.ScaleImage(ref _foxImage, h, false, true);
            _rssImage = Resources.rss24;
            GdiEx.ScaleImage(ref _rssImage, h, false, true);
            
            // The order of the checks decides ties: a URL containing both "foxnews" and "cnn" gets
            // the Fox icon. A URL matching none, including the empty URL of the all-feeds modes,
            // gets the generic RSS icon.
            if (_rssUrl.ToLower().IndexOf("foxnews", StringComparison.Ordinal) >= 0)
            {
                _addImageAfterRssText = _foxImage;
                return;
            }
            if (_rssUrl.ToLower().IndexOf("cnn", StringComparison.Ordinal) >= 0)
            {
                _addImageAfterRssText = _cnnImage;
                return;
            }
            if (_rssUrl.ToLower().IndexOf("yahoo", StringComparison.Ordinal) >= 0) 
            {
                _addImageAfterRssText = Resources.y_tiny;
                return;
            }
            _addImageAfterRssText = _rssImage;
        }
        /// <summary>
        /// Frees the scaled icon copies once the window has closed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            freeImg(ref _cnnImage, Resources.cnn_tiny);
            freeImg(ref _foxImage, Resources.fnc_tiny);
            freeImg(ref _rssImage, Resources.rss24);
        }
        public static bool IsMono
        {
            // Looks for the Mono runtime type once and caches the answer in _isMono.
            get { return (_isMono ?? (_isMono = Type.GetType("Mono.Runtime") != null)).Value; }
        }
        public static string DefaultStocksList => string.Join(",", _defaultStocks);

        private TickerOption TickingOption
        {
            get { return _tickingOption; }
            // Setting the option also shows Edit Stocks only in quote mode.
            set
            {
                _tickingOption = value;
                editStocksToolStripMenuItem.Visible = _tickingOption == TickerOption.Quotes;
            }
        }

        internal XSettings ScrollerSetup
        {
            get { return _scrollerSetup; }
            // Assigning a settings node loads it at once; _setupLoaded then keeps Form1_Load from
            // loading it a second time.
            set
            {
                _scrollerSetup = value;
                loadSetup();
            }
        }

        /// <summary>
        /// The strip bound to the root settings node. Only its timer runs, and closing it ends the
        /// program.
        /// </summary>
        public bool IsDefaultLine => ScrollerSetup == ScrollerSetup.Root;

        private Brush BackBrush
        {
            // Created from BackColor on first use and kept, so it reflects the colour set before
            // the first paint.
            get { return _backBrush ?? (_backBrush = new SolidBrush(BackColor)); }
        }
        /// <summary>
        /// Sends the strip behind other windows. The app bar and TopMost are dropped at once, and
        /// the actual SetBottom call runs 200 ms later on the UI thread, through BeginInvoke, after
        /// a pool thread waits.
        /// </summary>
        public void SetToBottom()
        {
            if (IsMono) return;
            if (_appBar != null)
            {
                _appBar.Dispose();
                _appBar = null;
            }
            TopMost = false;
            // Before the window exists there is no handle to pass, so only the app bar and TopMost
            // state change.
            if (!Created) return;
            ThreadPool.QueueUserWorkItem(a =>
            {
                Thread.Sleep(200);
                BeginInvoke(new MethodInvoker(() =>
                {
                    // The flag makes this happen once, until SetAsTopMost or SetAsAppBar clears
                    // it.
                    if (!_wasSetToBottom)
                    {
                        WinApi.SetBottom(Handle);
                        _wasSetToBottom = true;
                    }
                }));
            });
        }

        /// <summary>
        /// Keeps the strip above other windows without reserving screen space, and returns the
        /// bounds it should occupy.
        /// </summary>
        public Rectangle SetAsTopMost()
        {
            if (IsMono) return DesiredFormBounds;
            _wasSetToBottom = false;
            TopMost = true;
            if (_appBar != null)
            {
                _appBar.Dispose();
                _appBar = null;
            }
            return DesiredFormBounds;
        }

        /// <summary>
        /// Always replaces any existing app bar with one sized to the given rectangle, docked to
        /// the top edge for a top line and to the bottom edge otherwise.
        /// </summary>
        public void ForceAppBar(Rectangle r)
        {
            if (IsMono) return;
            if (_appBar != null)
            {
                _appBar.Dispose();
                _appBar = null;
            }
            _appBar = new ShellLib.AppBar(this)
            {
                NeverApplyFormBounds = true,
                UseEdgesSize = true,
                EdgesSize = r.Size,
                DesiredFormRect = r,
                Edge = IsTopLine ? ShellLib.AppBar.Edges.Top : ShellLib.AppBar.Edges.Bottom
            };
        }
        /// <summary>
        /// Reserves screen space at DesiredFormBounds; does nothing if an app bar already exists,
        /// so repeated calls keep the first one.
        /// </summary>
        public void SetAsAppBar()
        {

            if (IsMono) return;
            if (_appBar != null) return;
            _wasSetToBottom = false;
            TopMost = true;
            _appBar = new ShellLib.AppBar(this)
            {
                NeverApplyFormBounds = true,
                UseEdgesSize = true,
                EdgesSize = DesiredFormBounds.Size,
                DesiredFormRect = DesiredFormBounds,
                Edge = IsTopLine ? ShellLib.AppBar.Edges.Top : ShellLib.AppBar.Edges.Bottom,
            };
        }

        /// <summary>
        /// Once the strip has been sent to the bottom, activating it pushes it back down and skips
        /// the base call, so the Activated event is not raised.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (_wasSetToBottom)
            {
                if (!IsMono)
                    WinApi.SetBottom(Handle);
            }
            else
            {
                base.OnActivated(e);
            }
        }

        /// <summary>
        /// Any move, by the user or the system, is undone by snapping back to DesiredFormBounds.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            if (Location != DesiredFormBounds.Location)
                Location = DesiredFormBounds.Location;
        }

        /// <summary>
        /// Reads every option of this strip's settings node. The order matters: the font is set
        /// before _linesHeight is computed, and _linesHeight is set before any CreateBounds call
        /// that uses it.
        /// </summary>
        private void loadSetup()
        {
            if (ScrollerSetup.HasOption("tickingOption"))
            {
                var to = ScrollerSetup["tickingOption"];
                try
                {
                    // An unknown name makes Enum.Parse throw; the exception is caught and the
                    // previous option is kept.
                    TickingOption = (TickerOption)Enum.Parse(typeof(TickerOption), to);
                }
                catch
                {
                }
            }
            try
            {
                // The font section lives on the root node, so all strips share it. A missing or
                // unparsable name or size leaves the current font, and a missing bold attribute
                // leaves it regular.
                if (ScrollerSetup.Root.HasSection("font"))
                {
                    var fs = ScrollerSetup.Root.GetSection("font");
                    var fontName = fs.GetAttribute("name");
                    var size = float.Parse(fs.GetAttribute("size"), CultureInfo.InvariantCulture);
                    var fsty = FontStyle.Regular;
                    try
                    {
                        if (bool.Parse(fs.GetAttribute("bold")))
                        {
                            fsty = FontStyle.Bold;
                        }
                    }
                    catch
                    {
                    }
                    Font = new Font(fontName, size, fsty);
                }
            }
            catch
            {
            }
            // Scale of the screen DPI against 96, read from a 1 by 1 bitmap's Graphics.
            double dipsScale;
            using (var tmp = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(tmp))
                dipsScale = g.DpiY / 96d;
            // Line height grows with font size and DPI: a 10 pt font at 144 DPI gives 16 * 10 /
            // 8.25 * 1.5, about 29.09, rounded to 29 px.
            _linesHeight = (int)Math.Round(16 * Font.Size / 8.25f * (float)dipsScale);
            // The frame-rate interval is capped at 150 ms, but a refreshInterval option then
            // replaces it with any value.
            if (timer1.Interval > 150)
                timer1.Interval = 150;
            timer1.Interval = ScrollerSetup.Root.GetValue("refreshInterval", timer1.Interval);
            _ticks.SecondsToScroll800PixelsPersistant = ScrollerSetup.GetValue("secondsToScroll800Pixels", _ticks.SecondsToScroll800PixelsPersistant);
            Opacity = ScrollerSetup.GetDoubleValue("opacity", Opacity);
            // Unlike the options around it, a missing maxDaysOld resets the shared value to 5
            // rather than keeping the current one.
            _maxDaysOld = ScrollerSetup.Root.GetValue("maxDaysOld", 5);
            _lowQuality = ScrollerSetup.Root.GetValue("lowQuality", false);
            _minutesToRefreshRss = ScrollerSetup.Root.GetValue("minutesToRefreshRss", _minutesToRefreshRss);
            _secondsToRefreshStocks = ScrollerSetup.Root.GetValue("secondsToRefreshStocks", _secondsToRefreshStocks);
            _showQuoteNames = ScrollerSetup.Root.GetValue("showQuoteNames", _showQuoteNames);
            try
            {
                if (ScrollerSetup.HasOption("stocksList"))
                {
                    // Commas and single spaces both separate symbols. The replacements first
                    // collapse ", " and double spaces; empty entries, as from "SPY ,DIA" or a
                    // trailing comma, are dropped.
                    _stocks = ScrollerSetup["stocksList"].Replace(", ", ",").Replace("  ", " ").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            catch
            {
            }
            if (ScrollerSetup.HasOption("BackColor"))
                BackColor = ScrollerSetup.GetValue("BackColor", BackColor);
            if (ScrollerSetup.HasOption("RssTextColor"))
            {
                _rssTextColor = ScrollerSetup.GetValue("RssTextColor", _rssTextColor);
                _rssTextBrush = new SolidBrush(_rssTextColor);
            }
            if (ScrollerSetup.HasOption("StockNameColor"))
            {
                _stockNameColor = ScrollerSetup.GetValue("StockNameColor", _stockNameColor);
                _stockNameBrush = new SolidBrush(_stockNameColor);
            }
            // The assignment inside the condition stores IsOrdered first; only an ordered strip
            // reads its line slot and rebuilds its bounds.
            if (IsOrdered = ScrollerSetup.GetValue("IsOrdered", IsOrdered))
            {
                AtLineCount = ScrollerSetup.GetValue("AtLineCount", AtLineCount);
                IsTopLine = ScrollerSetup.GetValue("IsTopLine", IsTopLine);
                AtMonitorNumber = ScrollerSetup.GetValue("AtMonitorNumber", -1);
                DesiredFormBounds = WinApi.CreateBounds(IsTopLine, AtLineCount, _linesHeight, AtMonitorNumber);
            }
            try
            {
                // CustomPosition is stored before the rectangle is read. The rectangle is
                // "left,top,right,bottom", so "0,0,800,20" gives an 800 by 20 strip at the origin;
                // any parse error keeps the bounds computed above.
                if (CustomPosition = ScrollerSetup.GetValue("CustomPosition", false))
                {
                    if (ScrollerSetup.HasOption("DesiredFormBounds"))
                    {
                        var ss = ScrollerSetup["DesiredFormBounds"].Split(',');
                        int i0 = int.Parse(ss[0]), i1 = int.Parse(ss[1]), i2 = int.Parse(ss[2]), i3 = int.Parse(ss[3]);
                        DesiredFormBounds = Rectangle.FromLTRB(i0, i1, i2, i3);
                    }
                }
            }
            catch
            {
            }
            // A secondary strip with neither IsOrdered nor CustomPosition saved is placed on the
            // next free line at the default strip's edge. For example, with 2 bottom lines on its
            // screen it takes AtLineCount 2.
            if (!IsDefaultLine)
            {
                bool unknown = !ScrollerSetup.HasOption("IsOrdered") && !CustomPosition;
                if (unknown)
                {
                    IsOrdered = true;
                    IsTopLine = Program.DefaultScroller.IsTopLine;
                    // The monitor number is clamped to the last screen. A negative number still
                    // counts lines on screen 0 but is passed on as is.
                    AtMonitorNumber = Math.Min(Program.Screens.Count - 1, AtMonitorNumber);
                    var at = Math.Max(0, AtMonitorNumber);
                    AtLineCount = IsTopLine ? Program.Screens[at].TopLines.Count : Program.Screens[at].BottomLines.Count;
                    DesiredFormBounds = WinApi.CreateBounds(IsTopLine, AtLineCount, _linesHeight, AtMonitorNumber);
                }
            }

            _rssUrl = ScrollerSetup.GetValue("rssFeedUrl", _rssUrl);
            // In quote mode no post-headline icon is chosen here; the same URL checks as
            // OnSizeChanged apply otherwise.
            if (TickingOption != TickerOption.Quotes)
            {
                if (_rssUrl.ToLower().IndexOf("foxnews", StringComparison.Ordinal) >= 0)
                    _addImageAfterRssText = _foxImage;
                else if (_rssUrl.ToLower().IndexOf("cnn", StringComparison.Ordinal) >= 0)
                    _addImageAfterRssText = _cnnImage;
                else if (_rssUrl.ToLower().IndexOf("yahoo", StringComparison.Ordinal) >= 0)
                    _addImageAfterRssText = Resources.y_tiny;
                else
                    _addImageAfterRssText = _rssImage;
            }
            try
            {
                var feeds = ScrollerSetup.Root.QueryCustomFeeds();
                // Custom feeds go in right after the Fox News item. Every top-level feed is
                // inserted at that same index, so each one lands above those inserted before it.
                var insertIndex = contextMenuStrip1.Items.IndexOf(foxnewsHeadlinesToolStripMenuItem) + 1;
                feedsToContextMenu(feeds, insertIndex, contextMenuStrip1.Items);
                // Stock renames are static and shared by all strips, so only the first strip to
                // load fills them. Of two entries for one ticker the first wins.
                if (_renameStocks.Count == 0)
                    foreach (
                        var renameItem in
                        from renameLine in ScrollerSetup.Root.docEl.Descendants("renameStock")
                        let companyNameEl = renameLine.Element("companyName")
                        where companyNameEl != null
                        let tickerEl = renameLine.Element("ticker")
                        where tickerEl != null
                        select new { Ticker = tickerEl.Value, CompanyName = companyNameEl.Value })
                    {
                        if (!_renameStocks.ContainsKey(renameItem.Ticker))
                            _renameStocks.Add(renameItem.Ticker, renameItem.CompanyName);
                    }
                // Hides the two built-in feed items; enumAllFeedsUrls also leaves out their URLs
                // under this option.
                if (ScrollerSetup.Root.GetValue("HideDefaultFeeds", false))
                {
                    foxnewsHeadlinesToolStripMenuItem.Visible = false;
                    cNNHeadlinesToolStripMenuItem.Visible = false;
                }
            }
            catch
            {
            }
            // Marks the setup as loaded so Form1_Load does not run loadSetup again.
            _setupLoaded = true;
        }

        /// <summary>
        /// Writes this strip's runtime state back to its settings node and saves it, unless the
        /// root has OverrideSettingsFile set to false.
        /// </summary>
        public void SaveSettings()
        {
            if (!ScrollerSetup.Root.GetValue("OverrideSettingsFile", true)) return;
            ScrollerSetup.Root.PutValue("minutesToRefreshRss", _minutesToRefreshRss);
            ScrollerSetup.Root.PutValue("secondsToRefreshStocks", _secondsToRefreshStocks);
            ScrollerSetup["tickingOption"] = TickingOption.ToString();
            ScrollerSetup["rssFeedUrl"] = _rssUrl;
            ScrollerSetup.Root["maxDaysOld"] = _maxDaysOld.ToString();
            ScrollerSetup.Root["refreshInterval"] = timer1.Interval.ToString();
            ScrollerSetup["secondsToScroll800Pixels"] = _ticks.SecondsToScroll800PixelsPersistant.ToString();
            ScrollerSetup.PutValue("opacity", Opacity);
            // Joined with commas, which loadSetup's split reads back.
            ScrollerSetup["stocksList"] = string.Join(",", _stocks);
            ScrollerSetup["CustomPosition"] = CustomPosition.ToString();
            // The rectangle is stored as left,top,right,bottom, the order loadSetup parses with
            // Rectangle.FromLTRB.
            if (CustomPosition) ScrollerSetup["DesiredFormBounds"] = $"{DesiredFormBounds.Left},{DesiredFormBounds.Top},{DesiredFormBounds.Right},{DesiredFormBounds.Bottom}";
            ScrollerSetup["IsOrdered"] = IsOrdered.ToString();
            // Line slot keys are written only for ordered strips, so a custom-positioned strip
            // keeps whatever slot was saved before.
            if (IsOrdered)
            {
                ScrollerSetup["IsTopLine"] = IsTopLine.ToString();
                ScrollerSetup["AtLineCount"] = AtLineCount.ToString();
                ScrollerSetup["AtMonitorNumber"] = AtMonitorNumber.ToString();
            }
            var fo = ScrollerSetup.Root.GetOrCreateSection("font");
            fo.Attributes["name"] = Font.Name;
            fo.Attributes["size"] = Font.Size.ToString(CultureInfo.InvariantCulture);
            fo.Attributes["bold"] = Font.Bold.ToString();
            ScrollerSetup.Save();
        }

        /// <summary>
        /// Adds feed items to the collection, recursing into submenus. Top-level calls insert at
        /// the given index; submenu children pass -1 and are appended in order. Leaf items keep
        /// their URL in Tag for onCustomFeedClick.
        /// </summary>
        private void feedsToContextMenu(IEnumerable<CustomFeed> feeds, int insertIndex, ToolStripItemCollection menuItemsCollection)
        {
            foreach (var feed in feeds)
            {
                ToolStripMenuItem menuItem;
                if (feed.IsSubMenu)
                {
                    menuItem = new ToolStripMenuItem(feed.Name);
                    feedsToContextMenu(feed.ChildFeeds, -1, menuItem.DropDownItems);
                }
                else
                {
                    menuItem = new ToolStripMenuItem(feed.Name, null, onCustomFeedClick){Tag = feed.Url};
                }
                if (insertIndex >= 0)
                {
                    menuItemsCollection.Insert(insertIndex, menuItem);
                }
                else
                {
                    menuItemsCollection.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// Walks the feed tree depth first and collects each leaf URL; leaves without a URL are
        /// skipped.
        /// </summary>
        private static void populateUrls(IEnumerable<CustomFeed> feeds, List<string> result)
        {
            foreach(var feed in feeds)
                if (feed.IsSubMenu) populateUrls(feed.ChildFeeds, result);
                else if (feed.Url != null) result.Add(feed.Url);
        }
        /// <summary>
        /// Builds the URL list for the multi-feed modes: custom feeds first, then the two built-in
        /// feeds unless hidden, then, when asked, one Yahoo Finance headline feed per listed stock.
        /// </summary>
        private IEnumerable<string> enumAllFeedsUrls(bool withStocksHeadlines)
        {
            var feeds = ScrollerSetup.Root.QueryCustomFeedsFlat();
            var result = new List<string>();

            populateUrls(feeds, result);
            if (!ScrollerSetup.Root.GetValue("HideDefaultFeeds", false))
            {
                result.AddRange(new[]
                {
                    "http://rss.cnn.com/rss/cnn_topstories.rss",
                    "http://feeds.foxnews.com/foxnews/latest?format=xml"
                });
            }
            if (withStocksHeadlines)
            {
                var tickHl = _stocks.Select(stock => $"http://finance.yahoo.com/rss/headline?s={stock}");
                result.AddRange(tickHl);
            }
            return result;
        }
        protected override void OnClosing(CancelEventArgs e)
        {
            // Nothing is saved when the close was cancelled or during a reset.
            base.OnClosing(e);
            if (e.Cancel) return;
            if (Program.Reset) return;
            SaveSettings();
            // Closing the default strip ends the program, except while the setup dialog is
            // running.
            if (IsDefaultLine && !Program.RunningSetup) Program.Quit = true;
        }
        private void Form1_Load(object sender, EventArgs e)
        {
            if (!_setupLoaded)
                loadSetup();
            // Only the default strip keeps its timer, because its tick drives every strip.
            if (!IsDefaultLine)
                timer1.Enabled = false;
            Location = DesiredFormBounds.Location;
            Size = DesiredFormBounds.Size;
            // The application-wide option picks the quote source, defaulting to AltDownloader. A
            // name matching none of the four cases leaves _quoteSource unset.
            switch (Program.ApplicationSetup.GetValue("quotesSource", nameof (AltDownloader)))
            {
                case nameof(ExTradingSource):
                    _quoteSource = new ExTradingSource();
                    break;
                case nameof(GoogleDownloader):
                    _quoteSource = new GoogleDownloader();
                    break;
                case nameof(AltDownloader):
                    _quoteSource = new AltDownloader();
                    break;
                case nameof(YahooDownloader):
                    _quoteSource = new YahooDownloader();
                    break;
            }
            // Starts the first fetch at once instead of waiting a full refresh period.
            timerTick(true);
        }

        /// <summary>
        /// Runs on a pool thread. It fetches all listed stocks, swaps in the new quotes and
        /// rewrites the quote items already on the strip. Any failure is swallowed, and the refresh
        /// timer restarts either way, so the next try waits a full period.
        /// </summary>
        private void readQuotes(Object o)
        {
            try
            {
                var qtl = new List<QuoteItem>{
                    QuoteItem.DelayedPrice, QuoteItem.PercentChange, QuoteItem.CompanyName,
                    QuoteItem.PrevClose, QuoteItem.Volume, QuoteItem.AvgVolume,
                    QuoteItem.Bid, QuoteItem.Ask, QuoteItem.BidSize, QuoteItem.AskSize
                };
                var quotes = _quoteSource.GetQuotes(_stocks, qtl.ToArray());
                _quotes = quotes;
                foreach (var tick in _ticks.OfType<TickingText>())
                    updateQuoteTickingItem(tick);
            }
            catch
            {
            }
            _swRefresh.Reset();
            _swRefresh.Start();
            CompanyNameGetter.KillBrowser();
        }
        /// <summary>
        /// Runs on a pool thread for the single-feed RSS mode. A failed read clears the post list,
        /// and the refresh timer restarts either way.
        /// </summary>
        private void readRss(Object o)
        {
            SimpleRSS ss;
            try
            {
                ss = new SimpleRSS(_rssUrl, _maxDaysOld);
                lock (this)
                    _rssItems = ss.Posts.ToList();
            }
            catch
            {
                lock (this)
                    _rssItems = null;
            }
            _swRefresh.Reset();
            _swRefresh.Start();
        }
        
        /// <summary>
        /// Runs as one task per feed in a multi-feed round. Under the lock, the first append of a
        /// new round empties the list before adding to it. A feed that fails adds nothing and does
        /// not stop the others.
        /// </summary>
        private void readAppendRssTask(string url, List<BlogPost> atList)
        {
            try
            {
                var ss = new SimpleRSS(url, _maxDaysOld);
                lock (this)
                {
                    if (_lastRssItemsVersion != _nextRssItemsVersion)
                    {
                        atList.Clear();
                        _lastRssItemsVersion = _nextRssItemsVersion;
                    }
                    atList.AddRange(ss.Posts);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handler of the default strip's timer. It advances and repaints every strip in turn on
        /// the UI thread; Union keeps a strip listed at both edges from being handled twice.
        /// </summary>
        private void callTimerTickForAllForms(object sender, EventArgs e)
        {
            foreach (var screenLines in Program.Screens)
            {
                foreach (var sf in screenLines.BottomLines.Union(screenLines.TopLines))
                {
                    sf.timerTick(false);
                    sf.Refresh();
                }
            }
            foreach (var sf in Program.CustomPositioned)
            {
                sf.timerTick(false);
                sf.Refresh();
            }
        }
        /// <summary>
        /// Handles hover state, then starts a fetch when the refresh period has passed or
        /// forceRefreshNow is set.
        /// </summary>
        private void timerTick(bool forceRefreshNow = false)
        {
            if (_mouseHovering)
            {
                if (!isMouseOverForm())
                {
                    onStopHovering();
                }
                else
                {
                    // While hovering, the strip slows one step every 80 ms until
                    // SecondsToScroll800Pixels reaches 45, unless SlowToStopOnHover is "False".
                    if (ScrollerSetup.Root["SlowToStopOnHover"] != "False" && _ticks.SecondsToScroll800Pixels < 45)
                    {
                        if (!_slowedStopwatch.IsRunning || _slowedStopwatch.ElapsedMilliseconds > 80)
                        {
                            _ticks.Slower(true);
                            _slowedStopwatch.Reset();
                            _slowedStopwatch.Start();
                        }
                    }
                    if (IsMono)
                    {
                        // Mono gets no reliable hover events here, so focus and the tooltip are
                        // refreshed every 2 seconds while the pointer stays over the strip.
                        if (!_monoTimer.IsRunning || _monoTimer.ElapsedMilliseconds > 2000)
                        {
                            Focus();
                            _monoTimer.Reset();
                            _monoTimer.Start();
                            onMouseMoveOrHover();
                        }
                    }
                }
            }
            // Stocks use seconds and feeds use minutes: the default 10 minutes gives 600 seconds.
            var secondsToRefresh = (TickingOption == TickerOption.Quotes ? _secondsToRefreshStocks : _minutesToRefreshRss * 60);
            if (TickingOption == TickerOption.Quotes)
            {
                DateTime utcNow = DateTime.UtcNow;
                // The market-hours check uses US Eastern time. On weekends and outside 06:00 to
                // 20:59, this tick waits 4 minutes; the setting itself is kept.
                TimeZoneInfo easternZone = TimeZoneInfo.FindSystemTimeZoneById(IsMono ? "America/New_York" : "Eastern Standard Time");
                DateTime estNow = TimeZoneInfo.ConvertTimeFromUtc(utcNow, easternZone);
                // At 22:30 Eastern on a Tuesday the hour is 22, past 20, so the period becomes 240
                // s. The replacement applies either way, so a 600 s setting also drops to 240 s
                // outside these hours.
                if (estNow.DayOfWeek == DayOfWeek.Saturday || estNow.DayOfWeek == DayOfWeek.Sunday || estNow.Hour > 20 || estNow.Hour < 6)
                {
                    secondsToRefresh = 4 * 60;
                }
            }
            // The period is floored at 1 second. forceRefreshNow skips only this check.
            if (!forceRefreshNow && _swRefresh.Elapsed.TotalSeconds < Math.Max(1, secondsToRefresh))
            {
                return;
            }
            // In-order mode fetches again only after every post in the list has been shown, even
            // when the refresh is forced.
            if (TickingOption == TickerOption.AllRssInOrder && _rssItems != null && NextTickingItemIndex < _rssItems.Count)
            {
                return;
            }
            // Stops and zeroes the timer; the worker restarts it when the fetch ends.
            _swRefresh.Reset();
            switch (TickingOption)
            {
                case TickerOption.Quotes:
                    ThreadPool.QueueUserWorkItem(readQuotes);
                    break;
                case TickerOption.RandomAllRss:
                case TickerOption.RandomWithStocksHeadlines:
                case TickerOption.AllRssInOrder:
                    // The new round number makes the first feed task to finish clear the shared
                    // list.
                    _nextRssItemsVersion++;
                    Task.Factory.StartNew(() =>
                    {
                        var rd = new List<Task>();
                        var allPosts = new List<BlogPost>();
                        // Publishes the empty list at once, only when nothing is showing yet, so
                        // painting can pick up posts as each feed task appends them. Existing
                        // items stay visible until the round completes; a list published anew is
                        // shown from its first post.
                        lock (this)
                        {
                            if (_rssItems == null)
                            {
                                _rssItems = allPosts;
                                NextTickingItemIndex = 0;
                            }
                        }
                        foreach (var url in enumAllFeedsUrls(TickingOption == TickerOption.RandomWithStocksHeadlines))
                        {
                            rd.Add(Task.Factory.StartNew(() => readAppendRssTask(url, allPosts)));
                        }
                        // Waits for every feed task, then publishes the merged list. The index
                        // restarts from 0 only when a different list object replaces the one on
                        // display.
                        Task.WaitAll(rd.ToArray());
                        lock (this)
                        {
                            if (_rssItems != allPosts)
                                NextTickingItemIndex = 0;
                            _rssItems = allPosts;
                        }
                        // Restarting the timer here lets the next multi-feed round start one
                        // period after this round ends.
                        _swRefresh.Start();
                    });
                    break;
                case TickerOption.RSS:
                    ThreadPool.QueueUserWorkItem(readRss);
                    break;
            }
        }
        private bool isMouseOverForm()
        {
            return ClientRectangle.Contains(PointToClient(MousePosition));
        }
        /// <summary>
        /// Clears the dirty area, then tops up the strip before and after drawing, so up to two new
        /// items can join on each paint.
        /// </summary>
        private void Form1_Paint(object sender, PaintEventArgs e)
        {
            if (_lowQuality)
            {
                e.Graphics.CompositingQuality = CompositingQuality.HighSpeed;
                e.Graphics.InterpolationMode = InterpolationMode.Low;
                e.Graphics.SmoothingMode = SmoothingMode.None;
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
            }
            e.Graphics.FillRectangle(BackBrush, e.ClipRectangle);
            // Items scroll across the full width of the desired bounds.
            _ticks.TickingWidth = DesiredFormBounds.Width;
            if (_ticks.ExpectMore)
                addNextTickingItem(e.Graphics);
            _ticks.Draw(e.Graphics);
            if (_ticks.ExpectMore)
                addNextTickingItem(e.Graphics);
        }

        private void addNextTickingItem(Graphics g)
        {
            if (TickingOption != TickerOption.Quotes)
            {
                // The RSS path runs under the lock and swallows any exception, so a bad post skips
                // this top-up without ending the paint.
                lock (this)
                {
                    try
                    {
                        addNextRssItem(g);
                        return;
                    }
                    catch
                    {
                        return;
                    }
                }
            }
            addNextTickingQuote(g);
        }

        /// <summary>
        /// Hands the next post to the strip. It reads a snapshot of the list under the lock, so the
        /// fetch round can swap the list between calls.
        /// </summary>
        private void addNextRssItem(Graphics g)
        {
            List<BlogPost> lct;
            lock (this)
                lct = _rssItems;
            if (lct == null || lct.Count == 0)
                return;
            // RSS and in-order modes cycle by the counter; with 4 posts, counter 9 gives index 1.
            var index = NextTickingItemIndex % lct.Count;
            if (TickingOption != TickerOption.RSS && TickingOption != TickerOption.AllRssInOrder)
                index = _rnd.Next(0, lct.Count + 1) % lct.Count;
            var post = lct[index];
            // Random modes remove the shown post so it does not repeat until the next fetch. This
            // is done only if the list is still the current one.
            if (TickingOption != TickerOption.RSS && TickingOption != TickerOption.AllRssInOrder)
            {
                lock (this)
                {
                    if (_rssItems == lct)
                    {
                        _rssItems.RemoveAt(index);
                    }
                }
            }
            // Flattens multi-line titles to one line.
            var title = post.Title.Replace("\n", " ");

            // The counter moves on even for an empty title, which adds nothing to the strip.
            NextTickingItemIndex++;
            if ((title ?? "") == "")
                return;
            // The post rides along in Tag for the tooltip and in TagLink for the click handler.
            _ticks.Add(g, new TickingText(title, _rssTextBrush, Font, 2){TagLink = post.Url, Tag = post});
            if (_addImageAfterRssText != null)
            {
                _ticks.Add(g, new TickingImage(_addImageAfterRssText));
            }
        }
        /// <summary>
        /// Adds the next stock of the list as its name, then price and change in the colour of
        /// the change. A ticker with no quote yet adds nothing.
        /// </summary>
        private void addNextTickingQuote(Graphics g)
        {
            var quotes = _quotes;
            var stocks = _stocks;
            if (quotes == null || stocks.Length == 0)
                return;
            // Symbols are cycled by the counter: with 11 stocks, counter 13 gives stocks[2].
            var ticker = stocks[NextTickingItemIndex % stocks.Length].Trim();
            NextTickingItemIndex++;
            var quote = findQuote(quotes, ticker);
            if (quote == null)
                return;
            var link = Program.MakeYahooLink(ticker);
            // The tooltip title is the company name with the ticker in parentheses, or the ticker
            // alone when the quote lacks a name.
            var title = quote.ContainsKey(QuoteItem.CompanyName) ? quote[QuoteItem.CompanyName] + " (" + ticker + ")" : ticker;
            _ticks.Add(g, new TickingText(quoteName(ticker, quote), _stockNameBrush, Font, 4)
                {Tag = ticker, TagLink = link, ToolTipTitle = title, ItemType = TickingItemType.QuoteTickerName});
            foreach (var itemType in new[] { TickingItemType.QuoteValue, TickingItemType.QuoteChange })
            {
                var text = new TickingText("", _stockNameBrush, Font, itemType == TickingItemType.QuoteChange ? 24 : 4)
                    {Tag = ticker, TagLink = link, ToolTipTitle = title, ItemType = itemType};
                setQuoteText(text, quote);
                // A quote without a price leaves the text empty, and empty items are not added.
                if (text.Text != "")
                    _ticks.Add(g, text);
            }
        }

        /// <summary>
        /// The quote of the ticker as listed, else as the service spells it in upper case; null
        /// when there is none.
        /// </summary>
        private static QuoteResult findQuote(Dictionary<string, QuoteResult> quotes, string ticker)
        {
            QuoteResult quote;
            // Tries the ticker as listed, then upper-cased, so "spy" finds "SPY"; an empty ticker
            // finds nothing.
            if (quotes == null || ticker == "" || !quotes.TryGetValue(ticker, out quote) && !quotes.TryGetValue(ticker.ToUpperInvariant(), out quote))
                return null;
            return quote;
        }

        /// <summary>
        /// The renameStock entry, else the company name when showQuoteNames is on, else the
        /// ticker.
        /// </summary>
        private static string quoteName(string ticker, QuoteResult quote)
        {
            string name;
            if (_renameStocks.TryGetValue(ticker, out name))
                return name;
            // A company name that is blank or not a string falls back to the ticker.
            if (_showQuoteNames && quote.ContainsKey(QuoteItem.CompanyName) && !string.IsNullOrWhiteSpace(quote[QuoteItem.CompanyName] as string))
                return (string)quote[QuoteItem.CompanyName];
            return ticker;
        }

        /// <summary>
        /// Writes the price or the change (with percent) of the quote into the text, green when
        /// up and red when down. The change comes from the quote, else from the previous close.
        /// </summary>
        private void setQuoteText(TickingText text, QuoteResult quote)
        {
            if (!quote.ContainsKey(QuoteItem.DelayedPrice))
                return;
            var price = quote.DelayedPrice;
            decimal? change = null, percent = null;
            // A change of 5 with a price of 105 and a previous close of 100 gives a percent of 5 *
            // 100 / (105 - 5) = 5, shown as "+5.00 (+5.00%)".
            if (quote.ContainsKey(QuoteItem.Change))
                change = Convert.ToDecimal(quote[QuoteItem.Change]);
            else if (quote.ContainsKey(QuoteItem.PrevClose))
                change = price - Convert.ToDecimal(quote[QuoteItem.PrevClose]);
            if (quote.ContainsKey(QuoteItem.PercentChange))
                percent = Convert.ToDecimal(quote[QuoteItem.PercentChange]);
            else if (change.HasValue && price != change.Value)
                percent = change.Value * 100 / (price - change.Value);
            // A zero change counts as up and is drawn green; a quote with no change keeps the name
            // colour.
            text.Brush = !change.HasValue ? _stockNameBrush : change.Value < 0 ? Brushes.Red : Brushes.LimeGreen;
            if (text.ItemType == TickingItemType.QuoteValue)
                text.Text = price.ToString("N2", CultureInfo.InvariantCulture);
            else if (text.ItemType == TickingItemType.QuoteChange)
                text.Text = !change.HasValue ? "" : change.Value.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) +
                    (percent.HasValue ? " (" + percent.Value.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) + "%)" : "");
        }

        /// <summary>
        /// Rewrites a quote text already on the strip from the new quotes; runs on the worker
        /// that read them.
        /// </summary>
        private void updateQuoteTickingItem(TickingText tick)
        {
            // Items without a ticker tag, such as headlines, are left alone.
            var ticker = tick.Tag as string;
            var quote = ticker == null ? null : findQuote(_quotes, ticker);
            if (quote == null)
                return;
            if (tick.ItemType == TickingItemType.QuoteTickerName)
                tick.Text = quoteName(ticker, quote);
            else
                setQuoteText(tick, quote);
        }
        /// <summary>
        /// Right-click or Alt+left-click opens the context menu 50 ms later on the UI thread. It
        /// bumps the tooltip version and hides the tooltip first, and it does nothing if the menu
        /// is already open. Releasing any button also ends a drag.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            _lastMouseDn = null;
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left || ModifierKeys == Keys.Alt)
            {
                ThreadPool.QueueUserWorkItem(o =>
                {
                    Thread.Sleep(50);
                    BeginInvoke(new MethodInvoker(() =>
                    {
                        _showingTooltipVersion++;
                        toolTip1.Active = false;

                        if (contextMenuStrip1.Visible)
                            return;
                        contextMenuStrip1.Show(Control.MousePosition);
                        // Pumps pending messages right after Show so the menu draws at once.
                        for (int i = 0; i < 10; ++i)
                            Application.DoEvents();
                    }));
                });
            }
        }

        /// <summary>
        /// Opens the link of the item under the pointer with the shell, only for absolute http or
        /// https URLs. Ctrl, Alt and right clicks are ignored, Shift is required under the
        /// ShiftClick option, and clicks just after a drag are dropped.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            if (ModifierKeys == Keys.Control) return;
            if (e.Button != MouseButtons.Left || ModifierKeys == Keys.Alt) return;
            if (ScrollerSetup.Root.GetValue("ShiftClick", false) && ModifierKeys != Keys.Shift) return;
            if(_lastMoveTickersTs.HasValue)
                if (DateTime.Now.Subtract(_lastMoveTickersTs.Value).TotalSeconds < 0.20) return;
            try
            {
                var tdr = _ticks.GetDrawableAt(e.X, e.Y);
                if (tdr != null && tdr.TagLink != null)
                {
                    Uri linkUri;
                    if (Uri.TryCreate(tdr.TagLink, UriKind.Absolute, out linkUri) &&
                        (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps))
                        Process.Start(tdr.TagLink);
                }
            }
            catch
            {
            }
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            tryMoveTickers(e);
        }
        /// <summary>
        /// Under CtrlDrag, dragging needs Ctrl. The first event records the point and later ones
        /// move the items by the difference: moving from x 100 to 112 shifts them 12 px and, being
        /// over 4 px, stamps the drag time.
        /// </summary>
        private void tryMoveTickers(MouseEventArgs e)
        {
            if ((!ScrollerSetup.Root.GetValue("CtrlDrag", false) || ModifierKeys == Keys.Control) && e.Button == MouseButtons.Left)
            {
                if (!_lastMouseDn.HasValue)
                {
                    _lastMouseDn = new Point(e.X, e.Y);
                    return;
                }
                var xx = e.X - _lastMouseDn.Value.X;
                _lastMouseDn = new Point(e.X, e.Y);
                _ticks.Move(xx);
                if (Math.Abs(xx) > 4)
                {
                    _lastMoveTickersTs = DateTime.Now;
                }
            }
        }

        private void quitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only sets the shared flag; this handler closes nothing itself.
            Program.Quit = true;
        }

        /// <summary>
        /// Clears old quotes so nothing new is added until the forced fetch brings fresh ones.
        /// </summary>
        private void stocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _quotes = null;
            TickingOption = TickerOption.Quotes;
            _ticks.TrimPending();
            timerTick(true);
        }

        /// <summary>
        /// Switches to the single CNN feed with its icon and fetches at once.
        /// </summary>
        private void cNNHeadlinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _rssItems = null;
            TickingOption = TickerOption.RSS;
            _ticks.TrimPending();
            _rssUrl = "http://rss.cnn.com/rss/cnn_topstories.rss";
            _addImageAfterRssText = _cnnImage;
            timerTick(true);
        }

        /// <summary>
        /// Switches to the single Fox News feed with its icon and fetches at once.
        /// </summary>
        private void foxnewsHeadlinesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _rssItems = null;
            TickingOption = TickerOption.RSS;
            _ticks.TrimPending();
            _rssUrl = "http://feeds.foxnews.com/foxnews/latest?format=xml";
            _addImageAfterRssText = _foxImage;
            timerTick(true);
        }
        /// <summary>
        /// Handles custom feed items. Their URL comes from Tag, and items without one, such as
        /// submenus, are ignored. The icon is chosen by the same URL checks as OnSizeChanged.
        /// </summary>
        private void onCustomFeedClick(object sender, EventArgs e)
        {
            string url = (sender as ToolStripMenuItem)?.Tag as string;
            if (url == null)
                return;
            _rssItems = null;
            TickingOption = TickerOption.RSS;
            _ticks.TrimPending();
            _rssUrl = url;
            _addImageAfterRssText = null;
            if (_rssUrl.ToLower().IndexOf("foxnews", StringComparison.Ordinal) >= 0)
                _addImageAfterRssText = _foxImage;
            else if (_rssUrl.ToLower().IndexOf("cnn", StringComparison.Ordinal) >= 0)
                _addImageAfterRssText = _cnnImage;
            else if (_rssUrl.ToLower().IndexOf("yahoo", StringComparison.Ordinal) >= 0) 
                _addImageAfterRssText = Resources.y_tiny;
            else
                _addImageAfterRssText = _rssImage;
            timerTick(true);
        }

        private void fasterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _ticks.Faster();
        }

        private void slowerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _ticks.Slower(false);
        }

        /// <summary>
        /// "+" speeds the scroll up and "-" slows it down; other keys stay unhandled for later
        /// handlers.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (e.Handled) return;
            e.Handled = true;
            if (e.KeyChar == '-')
            {
                _ticks.Slower(false);
            }
            else if (e.KeyChar == '+')
            {
                _ticks.Faster();
            }
            else
                e.Handled = false;
        }

        private void refreshToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Forces a fetch. In-order mode still waits until its current list has been shown.
            timerTick(true);
        }

        private void setupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Program.ShowSetupDialog();
        }

        /// <summary>
        /// Opens a modal editor holding the comma-joined list. On return the text is split the same
        /// way as in loadSetup: "AAPL, MSFT  IBM" becomes AAPL, MSFT and IBM. Quote mode then
        /// starts with a fresh fetch.
        /// </summary>
        private void editStocksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var editForm = new EditTextForm
            {
                Text = "Edit stocks list", textBox1 = {Text = string.Join(",", _stocks)}
            };
            editForm.ShowDialog();
            try
            {
                _stocks = editForm.textBox1.Text.Replace(", ", ",").Replace("  ", " ").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                _quotes = null;
                TickingOption = TickerOption.Quotes;
                _ticks.TrimPending();
                timerTick(true);
            }
            catch
            {
            }
        }

        private void miRandomPlusStocks_Click(object sender, EventArgs e)
        {
            // The empty URL makes OnSizeChanged pick the generic icon for this mode too.
            _rssItems = null;
            TickingOption = TickerOption.RandomWithStocksHeadlines;
            _ticks.TrimPending();
            _rssUrl = "";
            _addImageAfterRssText = _rssImage;
            timerTick(true);
        }

        private void miRandomAll_Click(object sender, EventArgs e)
        {
            _rssItems = null;
            TickingOption = TickerOption.RandomAllRss;
            _ticks.TrimPending();
            _rssUrl = "";
            _addImageAfterRssText = _rssImage;
            timerTick(true);
        }
        private void allFeedsInOrderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _rssItems = null;
            TickingOption = TickerOption.AllRssInOrder;
            _ticks.TrimPending();
            _rssUrl = "";
            _addImageAfterRssText = _rssImage;
            timerTick(true);
        }


        /// <summary>
        /// Marks the start of hovering, so stopping the hover restores the saved speed after the
        /// slowdown.
        /// </summary>
        private void onMouseMoveOrHover()
        {
            // Tooltip updates follow every move, so the tip tracks the item under the pointer.
            _mouseHovering = true;
            updateTooltip();
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            onMouseMoveOrHover();
            // Moves with the left button held also drag the items.
            if (e.Button == MouseButtons.Left)
                tryMoveTickers(e);
        }
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            onMouseMoveOrHover();
        }

        /// <summary>
        /// Restores the saved speed, then hides the tooltip 500 ms later unless hovering has
        /// resumed. Created is checked before and inside the marshalled call because the form may
        /// close during the wait.
        /// </summary>
        private void onStopHovering()
        {
            if (!_mouseHovering) 
                return;
            _mouseHovering = false;
            _ticks.SetSpeed(_ticks.SecondsToScroll800PixelsPersistant, false);
            _toolTipStopwatch.Stop();
            if (IsMono) return;
            ThreadPool.QueueUserWorkItem(a =>
            {
                Thread.Sleep(500);
                try
                {
                    if (Created)
                        BeginInvoke(new Action(() =>
                        {
                            if (!Created) return;
                            if (_mouseHovering)
                                return;
                            toolTip1.Active = false;
                            toolTip1.SetToolTip(this, "");
                            toolTip1.ToolTipTitle = "";
                        }));
                }
                catch
                {
                }
            });
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // On Mono a leave event can arrive while the pointer is still inside; it is ignored
            // then.
            if (IsMono && isMouseOverForm()) return;
            onStopHovering();
        }

        /// <summary>
        /// Bumps the version and sets the tip content. An empty body or a bare line break leaves it
        /// hidden. On Windows the tooltip is then activated; on Mono it is shown explicitly, four
        /// strip heights up and 100 px left of the pointer.
        /// </summary>
        private void showTooltip(string newTitle, string post)
        {
            _showingTooltipVersion++;
            if (contextMenuStrip1.Visible) return;
            var thisCallVersion = _showingTooltipVersion;
            var pt = PointToClient(MousePosition);
            if (!IsMono)
            {
                toolTip1.Active = false;
                toolTip1.ToolTipTitle = newTitle;
                toolTip1.SetToolTip(this, post);
            }
            _toolTipStopwatch.Stop();
            _toolTipStopwatch.Reset();
            // An empty body stops the timer, so the next headline tooltip is not held back by the
            // 1 second rule.
            if (string.IsNullOrEmpty(post) || post == "\r\n") return;
            _toolTipStopwatch.Start();
            if (IsMono)
            {
                toolTip1.IsBalloon = false;
                toolTip1.UseAnimation = false;
                toolTip1.UseFading = false;
                pt.Y -= Height * 4;
                pt.X -= 100;
                toolTip1.AutomaticDelay = 10;
                toolTip1.AutoPopDelay = 1000000;
                toolTip1.ToolTipTitle = newTitle;
                toolTip1.SetToolTip(this, post);
                ThreadPool.QueueUserWorkItem(o =>
                {
                    try
                    {
                        // Mono may not keep the tip up, so it is shown three times 250 ms apart,
                        // stopping once a newer call or the end of the hover makes the loop stale.
                        for (int i=0;i<3;i++)
                        {
                            if (thisCallVersion != _showingTooltipVersion) return;
                            if (!_mouseHovering) return;
                            BeginInvoke(new MethodInvoker(() =>
                            {
                                toolTip1.ToolTipTitle = newTitle;
                                toolTip1.SetToolTip(this, post);
                                toolTip1.ShowAlways = true;
                                toolTip1.Active = true;
                                toolTip1.Show(post, this, pt, 1000000);
                            }));
                            Thread.Sleep(250);
                        }
                    }
                    catch
                    {
                    }
                });
            }
            else
            {
                toolTip1.Active = true;
            }
        }

        /// <summary>
        /// Picks the tooltip for the item under the pointer. Quote items carry their ticker as a
        /// string tag, and headlines carry their post, whose description becomes the body.
        /// </summary>
        private void updateTooltip()
        {
            if (contextMenuStrip1.Visible) return;
            // Tooltips are off only when NoTooltip is exactly "True".
            if (ScrollerSetup.Root.HasOption("NoTooltip") && ScrollerSetup.Root["NoTooltip"] == "True") return;
            var pt = MousePosition;
            var pt2 = PointToClient(pt);
            var td = _ticks.GetDrawableAt(pt2.X, pt2.Y);
            string tickingTag = null;
            if (td != null)
            {
                var st = td.Tag as string;
                if (st != null) tickingTag = st;
                else
                {
                    var bp = td.Tag as BlogPost;
                    if (bp != null)
                        tickingTag = bp.Description;
                }
            }
            var txt = td as TickingText;
            if (txt == null)
                return;
            // In headline modes the tooltip changes at most once a second. Titles longer than 50
            // characters are cut to 50 plus "...". If the whole title is longer than the tip body,
            // the body becomes the full title.
            if (TickingOption != TickerOption.Quotes)
            {
                if(_toolTipStopwatch.IsRunning)
                    if (_toolTipStopwatch.Elapsed.TotalSeconds < 1)
                        return;
                var newTooltipTitle = txt.Text;
                var post = BlogPost.PostToTip(tickingTag);
                var hasBlogPost = td.Tag as BlogPost;
                if (hasBlogPost != null)
                    post += "\r\n" + WinApi.TruncateIfLong(hasBlogPost.Url, 50);
                if (newTooltipTitle.Length > 50)
                {
                    if (post != null && newTooltipTitle.Length > post.Length)
                        post = BlogPost.PostToTip(newTooltipTitle);
                    newTooltipTitle = newTooltipTitle.Substring(0, 50) + "...";
                }
                // The same title means the same post, so nothing is redrawn.
                if (toolTip1.ToolTipTitle == newTooltipTitle) return;
                showTooltip(newTooltipTitle, post);
                return;
            }
            else if (tickingTag == null)
            {
                _showingTickerTooltip = null;
            }
            if (tickingTag == null) return;
            // A tip already active for this ticker is kept rather than reloaded.
            if (toolTip1.Active && _showingTickerTooltip == tickingTag)
            {
                if (_showingTickerTooltip != null || _showingStockHeadlinesTip)
                    return;
            }
            // Tickers whose feed gave no posts get no further download attempts.
            if (_failedTickerHeadlines.Contains(tickingTag))
                return;
            _showingStockHeadlinesTip = true;
            // Shows a placeholder at once, then reads the headlines on a pool thread.
            showTooltip(txt.ToolTipTitle, "Reading headlines");
            _showingTickerTooltip = tickingTag;
            ThreadPool.QueueUserWorkItem(o => downloadStockHeadlines(tickingTag, txt));
        }

        /// <summary>
        /// Reads recent Yahoo Finance headlines for the ticker and builds a tip. The body has a
        /// volume line, a bid and ask line when a bid is known, and up to five titles. A feed with
        /// no post list marks the ticker as failed; a thrown error does not, so the next hover
        /// tries again.
        /// </summary>
        private void downloadStockHeadlines(string ticker, TickingText tickingText)
        {
            var url = "https://feeds.finance.yahoo.com/rss/2.0/headline?s=" + ticker + "&region=US&lang=en-US";
            SimpleRSS ss;
            try
            {
                ss = new SimpleRSS(url);
                if (ss.Posts == null)
                {
                    _failedTickerHeadlines.Add(ticker);
                    _showingStockHeadlinesTip = false;
                    toolTip1.Active = false;
                    return;
                }
            }
            catch
            {
                _showingStockHeadlinesTip = false;
                toolTip1.Active = false;
                return;
            }
            var tipBuilder = new StringBuilder();
            // Formats one quote field with the given decimals, or gives "" when the field is
            // missing: volume 1234567 with 0 decimals gives "vol:1,234,567 " in the current
            // culture.
            string formatItem(QuoteItem qi, string label, int decimalPlaces)
            {
                if (!_quotes[ticker].ContainsKey(qi))
                    return "";
                return label + Convert.ToSingle(_quotes[ticker][qi]).ToString("N0" + decimalPlaces) + " ";
            }
            // A ticker missing from _quotes throws here; the stats lines are then skipped and the
            // headlines still follow.
            try
            {
                tipBuilder.AppendLine("* " + formatItem(QuoteItem.Volume, "vol:", 0) + formatItem(QuoteItem.AvgVolume, "average vol:", 0));
                if (_quotes[ticker].ContainsKey(QuoteItem.Bid))
                    tipBuilder.AppendLine("* " + formatItem(QuoteItem.Bid, "bid:", 2) + "x " + formatItem(QuoteItem.BidSize, "", 0) + formatItem(QuoteItem.Ask, "ask:", 2) + "x " + formatItem(QuoteItem.AskSize, "", 0));
                tipBuilder.AppendLine("");
            }
            catch
            {
            }
            
            // Each title is followed by an empty line.
            for (var i = 0; i < 5 && i < ss.Posts.Count; i++)
            {
                tipBuilder.AppendLine("* " + ss.Posts[i].Title);
                tipBuilder.AppendLine("");
            }
            // Hands the finished text to the UI thread; nothing is shown once the window handle is
            // gone.
            if (!IsHandleCreated) return;
            BeginInvoke(new Action(() =>
            {
                _showingTickerTooltip = ticker;
                _showingStockHeadlinesTip = false;
                showTooltip(tickingText.ToolTipTitle, tipBuilder.ToString());
            }));
        }

        /// <summary>
        /// Starts the close guard's timer. The check marks show the saved layer: on top when
        /// IsAppBar is set, below when it is not and BottomMost is set or missing.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            _swContextMenu.Reset();
            _swContextMenu.Start();
            try
            {
                alwaysOnTopToolStripMenuItem.Checked = ScrollerSetup.Root.GetValue("IsAppBar", false);
                alwaysBelowToolStripMenuItem.Checked = (!alwaysOnTopToolStripMenuItem.Checked) && ScrollerSetup.Root.GetValue("BottomMost", true);
                e.Cancel = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the choice on the root node for all strips and sets Program.ResetTopMost; this
        /// handler does not move any window itself.
        /// </summary>
        private void alwaysOnTopToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ScrollerSetup.Root["BottomMost"] = "false";
            ScrollerSetup.Root["IsAppBar"] = "true";
            Program.ResetTopMost = true;
        }

        /// <summary>
        /// The opposite choice: no app bar and bottom-most, applied through the same flag.
        /// </summary>
        private void alwaysBelowToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ScrollerSetup.Root["BottomMost"] = "true";
            ScrollerSetup.Root["IsAppBar"] = "false";
            Program.ResetTopMost = true;
        }



        /// <summary>
        /// Opens the download page in the default browser; failures are ignored.
        /// </summary>
        private void checkLatestVersionToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                Process.Start("http://updates.example/p/download.html");
            }
            catch { }
        }

        /// <summary>
        /// Records the donation flag before opening the page, so it is set even when the page fails
        /// to open.
        /// </summary>
        public void donateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Program.DidDonate = true;
            try
            {
                Process.Start("https://www.paypal.com/cgi-bin/webscr?cmd=_s-xclick&hosted_button_id=YOUR_BUTTON_ID");
            }
            catch
            {
            }
        }

        /// <summary>
        /// Refuses to close within 150 ms of opening, so a close request arriving right after the
        /// menu appears does not dismiss it.
        /// </summary>
        private void contextMenuStrip1_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (_swContextMenu.IsRunning)
                if (_swContextMenu.ElapsedMilliseconds < 150)
                {
                    e.Cancel = true;
                    return;
                }
            e.Cancel = false;
        }
    }
}
