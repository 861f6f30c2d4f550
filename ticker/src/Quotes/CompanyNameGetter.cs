/*
 * Resolves a stock ticker to a company name through a chain of sources, keeping results in a
 * process-wide cache that is mirrored to a CSV file in the user's Documents folder. GetCompanyName
 * is the entry point: it checks memory, then the saved file, then bulk CSV lists fetched once each
 * from public listings, and finally a per-ticker quote page produced by an external downloader
 * program. Five private readers repeat one line loop that collects or yields page text and can
 * hand each line to a parse callback, stopping at the first element's closing tag, at a marker
 * string or when a stop predicate turns true. Two of those readers drive a hidden browser form
 * kept in SharedBrowser, which is created on the UI thread and released by KillBrowser. A small
 * CSV splitter and a decimal parser that strips a leading "$" or "%" serve every source.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

namespace ticker.Quotes
{
    // methods are not sorted in any alphabetical or thematic order - there is no energy or time to sort
    public static class CompanyNameGetter
    {
        /// <summary>
        /// Ticker-to-name cache shared by all callers. GetCompanyName locks on it for its whole
        /// run, so lookups, downloads and the file rewrite never overlap. The comparer makes "aapl"
        /// and "AAPL" the same key.
        /// </summary>
        private static readonly Dictionary<string, string> _companyNames =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Each flag is set only after its bulk list was read to the end without an exception, so
        /// each list is downloaded at most once per process once it succeeds. A failed read leaves
        /// the flag false, and a later call may try again.
        /// </summary>
        private static bool _downloadedNasdaqCompanies;
        private static bool _downloadedNasdaqEtf;
        private static bool _downloadedAsx;

        /// <summary>
        /// A single hidden browser form shared by every browser-based read. It is created on the UI
        /// thread when first needed and torn down by KillBrowser.
        /// </summary>
        public static Browser SharedBrowser;

        private static Dictionary<string, string> _mktWatchCountries = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
        {
            {".L", "?countrycode=uk"},
            {"LON:", "?countrycode=uk"},
            {".TO", "?countrycode=ca"},
            {".DE", "?countrycode=de"},
            {".PA", "?countrycode=fr"},
        };

        /// <summary>
        /// Returns the text read up to the stopping line, with line breaks normalised by
        /// AppendLine. Returns null only when the response has no stream; network and HTTP error
        /// statuses surface as exceptions from GetResponse.
        /// </summary>
        private static string readUrl(string url, string stopsIfLineContains = null, Action<string> tryParse = null, Func<bool> shouldStop = null)
        {
            var wr = Program.CreateWebRequest(url);
            wr.AllowAutoRedirect = true;
            wr.Referer = "https://www.google.com/";
            using (var resp = (HttpWebResponse)wr.GetResponse())
            {
                var status = resp.StatusCode;
                using (var s = resp.GetResponseStream())
                {
                    if (s != null)
                    {
                        using (var strReader = new StreamReader(s))
                        {
                            var sb = new StringBuilder(); // Could use Stream processing instead
                            // Name of the first element, taken from the first line that starts
                            // with "<" but not with "<xml" or "<!DOCTYP". For example, "<html
                            // lang=\"en\">" gives "html".
                            string openTag = null;
                            while (true)
                            {
                                var line = strReader.ReadLine();
                                if (line == null)
                                    break;
                                // The line is appended before the stop checks, so a line that ends
                                // the read is still part of the result, but it is never passed to
                                // tryParse.
                                sb.AppendLine(line);

                                if (openTag == null)
                                    if (line.StartsWith("<"))
                                        if (!line.StartsWith("<xml") && !line.StartsWith("<!DOCTYP"))
                                            openTag = line.Substring(1).Split(' ', '>')[0];
                                // The read ends at the first line holding that element's closing
                                // tag past its first character, or at a line containing the
                                // marker. A line that starts with "</html" does not count, because
                                // IndexOf must be above zero.
                                if ((openTag != null && line.IndexOf("</" + openTag, StringComparison.Ordinal) > 0) ||
                                    (stopsIfLineContains != null && line.Contains(stopsIfLineContains)))
                                    break;
                                if (tryParse != null)
                                    tryParse(line);
                                // shouldStop is checked after tryParse, so a callback can set a
                                // flag that the predicate reads and end the read on the same line.
                                if (shouldStop != null)
                                    if (shouldStop())
                                        break;
                            }
                            return sb.ToString();
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// SharedBrowser is cleared before the form is closed, so a concurrent reader creates a
        /// fresh browser instead of using one being disposed. The form belongs to the UI thread,
        /// so Close and Dispose run there.
        /// </summary>
        public static void KillBrowser()
        {
            if (SharedBrowser == null)
                return;
            var b = SharedBrowser;
            SharedBrowser = null;
            if (Program.DefaultScroller.InvokeRequired)
            {
                Program.DefaultScroller.Invoke(new Action(() =>
                {
                    b.Close();
                    b.Dispose();
                }));
            }
            else
            {
                b.Close();
                b.Dispose();
            }
            // Releases COM wrappers in the current context that are no longer in use, after the
            // form itself has been disposed.
            Marshal.CleanupUnusedObjectsInCurrentContext();
        }

        /// <summary>
        /// Loads the URL in the shared hidden browser and waits up to timeout milliseconds (6000 by
        /// default) for a navigation whose URL contains endBrowserAfterResultFromUrl. Its FinalHTML
        /// then goes through the same line loop as readUrl. Navigations whose URL lacks the marker,
        /// such as redirects, are ignored, and a timeout returns null.
        /// </summary>
        private static string readUrlAtBrowser(string url, string endBrowserAfterResultFromUrl, string stopsIfLineContains = null, Action<string> tryParse = null, Func<bool> shouldStop = null, int timeout = 6000)
        {
            // The form is created through Invoke so it belongs to the thread that owns
            // Program.DefaultScroller, even when the caller is a worker thread. It sits one pixel
            // past the primary screen's bottom-right corner at near-zero opacity, and Show creates
            // its window before it is hidden.
            if (SharedBrowser == null)
                Program.DefaultScroller.Invoke(new Action(() =>
                {
                    var screenSize = Screen.PrimaryScreen.Bounds;
                    SharedBrowser = new Browser()
                    {
                        // set to less than 1, giving some probability it will work if not shown and even if not uncommented
                        Opacity = 0.01,
                        ShowInTaskbar = false,
                        StartPosition = FormStartPosition.Manual,
                        Location = new Point(screenSize.Right + 1, screenSize.Bottom + 1)
                    };
                    SharedBrowser.Show();
                    SharedBrowser.Visible = false;
                }));
            var ev = new AutoResetEvent(false);
            string html = null;
            // Runs on whichever thread raises Navigated; it stores the page and wakes the waiting
            // call through ev.
            EventHandler<string> handle = (sender, atUrl) =>
            {
                if (!atUrl.Contains(endBrowserAfterResultFromUrl))
                    return;
                html = SharedBrowser.FinalHTML;
                ev.Set();
            };
            SharedBrowser.Navigated += handle;
            SharedBrowser.Navigate(url);
            bool timedOut = !ev.WaitOne(timeout);
            // The handler is removed before about:blank is loaded, so neither the blank navigation
            // nor any late navigation from this call touches html or ev. The blank page leaves the
            // shared browser idle for the next caller.
            SharedBrowser.Navigated -= handle;
            SharedBrowser.Navigate("about:blank");
            if (timedOut)
                return null;
            using (var strReader = new StringReader(html))
            {
                var sb = new StringBuilder(); // Could use Stream processing instead
                string openTag = null;
                while (true)
                {
                    var line = strReader.ReadLine();
                    if (line == null)
                        break;
                    sb.AppendLine(line);

                    if (openTag == null)
                        if (line.StartsWith("<"))
                            if (!line.StartsWith("<xml") && !line.StartsWith("<!DOCTYP"))
                                openTag = line.Substring(1).Split(' ', '>')[0];
                    if ((openTag != null && line.IndexOf("</" + openTag, StringComparison.Ordinal) > 0) ||
                        (stopsIfLineContains != null && line.Contains(stopsIfLineContains)))
                        break;
                    if (tryParse != null)
                        tryParse(line);
                    if (shouldStop != null)
                        if (shouldStop())
                            break;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Runs pageDn.exe with the ticker as its argument and waits for it to exit. It then reads
        /// the page that program leaves in the user's Documents folder as "&lt;ticker&gt;.html",
        /// with a colon of the ticker written as "_".
        /// </summary>
        private static string readUrlFile(string ticker, string stopsIfLineContains = null, Action<string> tryParse = null, Func<bool> shouldStop = null)
        {
            // Example: ticker "LON:VOD" gives "LON_VOD.html" in the Documents folder.
            var downloadedFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ticker.Replace(':', '_') + ".html";

            // A file left from an earlier run is deleted first, so a file present after the
            // process exits can only come from this run.
            if (File.Exists(downloadedFile))
                File.Delete(downloadedFile);
            var pr = Process.Start(Application.StartupPath + "\\pageDn.exe", ticker);
            // The priority changes are best-effort; setting them throws if the process has already
            // exited, and that exception is ignored.
            try { pr.PriorityClass = ProcessPriorityClass.BelowNormal; } catch { }
            try { pr.PriorityBoostEnabled = false; } catch { }
            pr.EnableRaisingEvents = true;
            // Blocks the calling thread, with no timeout, until pageDn.exe exits.
            pr.WaitForExit();
            pr.Dispose();


            // No file means the download produced nothing, so null is returned, the same value the
            // other readers give for "no page".
            if (!File.Exists(downloadedFile))
                return null;

            var txt = File.ReadAllText(downloadedFile);
            // The file is removed once read, so the Documents folder does not keep one page per
            // ticker.
            File.Delete(downloadedFile);

            using (var strReader = new StringReader(txt))
            {
                var sb = new StringBuilder(); // Could use Stream processing instead
                string openTag = null;
                while (true)
                {
                    var line = strReader.ReadLine();
                    if (line == null)
                        break;
                    sb.AppendLine(line);

                    if (openTag == null)
                        if (line.StartsWith("<"))
                            if (!line.StartsWith("<xml") && !line.StartsWith("<!DOCTYP"))
                                openTag = line.Substring(1).Split(' ', '>')[0];
                    if ((openTag != null && line.IndexOf("</" + openTag, StringComparison.Ordinal) > 0) ||
                        (stopsIfLineContains != null && line.Contains(stopsIfLineContains)))
                        break;
                    if (tryParse != null)
                        tryParse(line);
                    if (shouldStop != null)
                        if (shouldStop())
                            break;
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Iterator form of readUrlAtBrowser. Nothing runs, not even browser creation or
        /// navigation, until the caller starts enumerating, and a timeout yields an empty sequence.
        /// </summary>
        private static IEnumerable<string> readUrlLinesAtBrowser(string url, string endBrowserAfterResultFromUrl, string stopsIfLineContains = null, Action<string> tryParse = null, Func<bool> shouldStop = null, int timeout = 6000)
        {
            if (SharedBrowser == null)
                Program.DefaultScroller.Invoke(new Action(() =>
                {
                    var screenSize = Screen.PrimaryScreen.Bounds;
                    SharedBrowser = new Browser()
                    {
                        // set to less than 1, giving some probability it will work if not shown and even if not uncommented
                        Opacity = 0.01,
                        ShowInTaskbar = false,
                        StartPosition = FormStartPosition.Manual,
                        Location = new Point(screenSize.Right + 1, screenSize.Bottom + 1)
                    };
                    SharedBrowser.Show();
                    SharedBrowser.Visible = false;
                }));

            var ev = new AutoResetEvent(false);
            string html = null;
            EventHandler<string> handle = (sender, atUrl) =>
            {
                if (!atUrl.Contains(endBrowserAfterResultFromUrl))
                    return;
                html = SharedBrowser.FinalHTML;
                ev.Set();
            };
            SharedBrowser.Navigated += handle;
            SharedBrowser.Navigate(url);
            bool timedOut = !ev.WaitOne(timeout);
            SharedBrowser.Navigated -= handle;
            SharedBrowser.Navigate("about:blank");
            if (timedOut)
                yield break;

            using (var strReader = new StringReader(html))
            {
                string openTag = null;
                while (true)
                {
                    var line = strReader.ReadLine();
                    if (line == null)
                        break;
                    // Each line is yielded before the stop checks, so the caller also sees the
                    // stopping line. tryParse and shouldStop for a line run only when the caller
                    // asks for the next line, and not at all if the caller stops enumerating.
                    yield return line;

                    if (openTag == null)
                        if (line.StartsWith("<"))
                            if (!line.StartsWith("<xml") && !line.StartsWith("<!DOCTYP", StringComparison.InvariantCultureIgnoreCase))
                                openTag = line.Substring(1).Split(' ', '>')[0];
                    if ((openTag != null && line.IndexOf("</" + openTag, StringComparison.Ordinal) > 0) ||
                        (stopsIfLineContains != null && line.Contains(stopsIfLineContains)))
                        break;
                    if (tryParse != null)
                        tryParse(line);
                    if (shouldStop != null)
                        if (shouldStop())
                            break;
                }
            }
        }

        /// <summary>
        /// Lazy form of readUrl: the request is sent only when enumeration starts, and network
        /// errors surface from the caller's foreach, so a try around that foreach catches them.
        /// </summary>
        private static IEnumerable<string> readUrlLines(string url, string stopsIfLineContains = null,
            Action<string> tryParse = null, Func<bool> shouldStop = null)
        {
            var wr = Program.CreateWebRequest(url);
            wr.AllowAutoRedirect = true;
            wr.Referer = "https://www.google.com";
            wr.ProtocolVersion = HttpVersion.Version11;
            wr.ContentType = "application/x-www-form-urlencoded";
            wr.UserAgent =
                "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1)";
            // The 4500 ms timeout bounds the wait for the response. The using blocks close the
            // response when the caller's foreach finishes or breaks, because disposing the
            // iterator runs them.
            wr.Timeout = 4500;
            using (var resp = (HttpWebResponse)wr.GetResponse())
            {
                using (var s = resp.GetResponseStream())
                {
                    if (s != null)
                    {
                        using (var strReader = new StreamReader(s))
                        {
                            string openTag = null;
                            while (true)
                            {
                                var line = strReader.ReadLine();
                                if (line == null)
                                    break;

                                yield return line;

                                if (openTag == null)
                                    if (line.StartsWith("<"))
                                        if (!line.StartsWith("<xml") &&
                                            !line.StartsWith("<!DOCTYP", StringComparison.InvariantCultureIgnoreCase))
                                            openTag = line.Substring(1).Split(' ', '>')[0];

                                if ((openTag != null && line.IndexOf("</" + openTag, StringComparison.Ordinal) > 0) ||
                                    (stopsIfLineContains != null && line.Contains(stopsIfLineContains)))
                                    break;
                                if (tryParse != null)
                                    tryParse(line);
                                if (shouldStop != null)
                                    if (shouldStop())
                                        break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Result of GetMarketWatchQuote. Each numeric field is null when the page had no matching
        /// meta entry or its text did not parse as a decimal.
        /// </summary>
        public class MarketWatchQuote
        {
            public string Ticker;
            public string Name;
            public decimal? Price;
            public decimal? PriceChange;
            public decimal? PriceChangePercent;
            public string Currency;
            public string QuoteTime;
        }

        /// <summary>
        /// Returns null when no quote could be built, which GetCompanyName treats as not found.
        /// </summary>
        private static string companyNameFromMarketWatch(string ticker, Action<string> log = null)
        {
            var x = GetMarketWatchQuote(ticker, log);
            return x?.Name;
        }

        // partial implementation (other fields not recognized)
        public static MarketWatchQuote GetMarketWatchQuote(string ticker, Action<string> log = null)
        {
            // A missing log becomes a no-op, so the later calls need no null checks.
            if (log == null)
                log = s => { };

            log("getting quote for " + ticker);
            var small_tick = ticker;
            int posColon = ticker.IndexOf(':');
            int posDot = ticker.IndexOf('.');
            string mark = null;
            if (posColon >= 0)
                mark = ticker.Substring(0, posColon + 1);
            if (posDot >= 0)
                mark = ticker.Substring(posDot);
            if (mark != null && _mktWatchCountries.ContainsKey(mark))
            {
                var start = posColon + 1;
                var end = posDot < 0 ? ticker.Length : posDot;
                small_tick = ticker.Substring(start, end - start) + _mktWatchCountries[mark];
            }

            var urlFund = "http://www.marketwatch.com/investing/Fund/" + (small_tick).ToUpper(); //after we are determine the quote at marketwatch is fund, we search other url before!
            var urlStock = "http://www.marketwatch.com/investing/Stock/" + (small_tick).ToUpper();

            // Collects name-to-content pairs from the page's meta tags. Every field of the quote
            // below is taken from this dictionary.
            Dictionary<string, string> dic = parseMarketWatch();

            Dictionary<string, string> parseMarketWatch()
            {
                // Reads the page through readUrlFile with the raw ticker and stops at the line
                // containing "<body", so only head lines are examined. Each meta line is loaded as
                // its own XML element.
                var rslt = new Dictionary<string, string>();
                bool stop = false;
                try
                {
                    readUrlFile(ticker,
                        "<body", line =>
                        {
                            var l = line.Trim();
                            // The "parsely-type" meta sets the stop flag; shouldStop returns it
                            // right after this callback, which ends the read.
                            if (l == "<meta name=\"parsely-type\" content=\"post\">")
                            {
                                stop = true;
                                return;
                            }
                            if (!l.StartsWith("<meta"))
                                return;

                            var x = l;
                            // A meta line not closed with "/>" has its last character, expected to
                            // be ">", replaced. For example, <meta name="price" content="12.5">
                            // becomes <meta name="price" content="12.5"/> and loads as a single
                            // XML element.
                            if (!x.EndsWith("/>"))
                                x = x.Substring(0, x.Length - 1) + "/>";
                            var doc = new XmlDocument();
                            // A null resolver keeps LoadXml from fetching external entities or
                            // DTDs.
                            doc.XmlResolver = null;
                            doc.LoadXml(x);
                            var e = doc.DocumentElement;
                            if (e == null)
                                return;
                            if (!e.HasAttribute("name") || !e.HasAttribute("content"))
                                return;
                            var nm = e.GetAttribute("name");
                            var val = e.GetAttribute("content");
                            // The first meta with a given name wins; later duplicates are ignored.
                            if (!rslt.ContainsKey(nm))
                                rslt.Add(nm, val);
                        }, () => stop);
                }
                catch
                { }
                return rslt;
            }

            string dicStr(string key)
            {
                if (!dic.ContainsKey(key))
                    return null;
                return dic[key];
            }
            decimal? dicDec(string key)
            {
                if (!dic.ContainsKey(key))
                    return null;
                decimal d;
                if (dec(dic[key], out d))
                    return d;
                return null;
            }

            // Without a "name" entry no quote is returned, even if prices were found.
            if (!dic.ContainsKey("name"))
            {
                return null;
            }
            var r = new MarketWatchQuote()
            {
                Ticker = ticker,
                Name = dic["name"],
                Currency = dicStr("priceCurrency"),
                Price = dicDec("price"),
                PriceChange = dicDec("priceChange"),
                QuoteTime = dicStr("quoteTime")
            };
            // The percent text carries a trailing sign that is cut off before parsing. For
            // example, "1.25%" becomes "1.25" and then 1.25.
            if (dic.ContainsKey("priceChangePercent"))
            {
                var t = dic["priceChangePercent"];
                decimal d;
                if (dec(t.Substring(0, t.Length - 1), out d))
                    r.PriceChangePercent = d;
            }
            return r;
        }

        // not theory, nor elegance - a practice, down to earth solution
        internal static string[] parseCsvLine(string line)
        {
            // Splits one CSV line. A field that starts with a quote runs to its closing quote,
            // keeps any commas inside, and turns a doubled quote into one. Trace: "A,B",C gives
            // A,B and C, and "a""b" gives a"b.
            var l = new List<string>();
            // fq is true inside a quoted field. sq is true right after a quote inside a quoted
            // field, which may be its end or the first half of a doubled pair. start is the index
            // where the current field began.
            var fq = false;
            var bld = new StringBuilder();
            int start = 0;
            bool sq = false;
            for (int i = 0; i < line.Length; i++)
            {
                var c = line[i];
                // quoted start
                if (i == start && c == '"')
                {
                    // Only a quote at a field's first character opens quoting; a quote later in an
                    // unquoted field is kept as text.
                    fq = true;
                }
                else // quoted continuing, or ending
                if (sq && c == '"') // second quote, not finishing
                {
                    // A quote right after the possible closing quote is a doubled quote: one quote
                    // is kept and the field stays quoted.
                    bld.Append(c);
                    sq = false;
                    fq = true;
                }
                else if (fq) // quoted field proceeding
                {
                    if (c == '"') // maybe finishing
                    {
                        // A quote inside a quoted field ends the quoting for now; the next
                        // character decides whether it was a closing quote.
                        fq = false;
                        sq = true;
                    }
                    else
                        bld.Append(c);
                }
                else // stop quoting
                if (c == ',')
                {
                    // A comma outside quotes closes the field, and sq is cleared so the next field
                    // starts fresh.
                    l.Add(bld.ToString());

                    start = i + 1;
                    bld = new StringBuilder();
                    sq = false;
                }
                else
                    bld.Append(c);
            }
            // The last field is added only if the line does not end at a comma. So "A," gives just
            // A, and an empty line gives an empty array.
            if (start < line.Length)
                l.Add(bld.ToString());
            return l.ToArray();
        }

        public static string GetCompanyName(string ticker, Action<string> log = null)
        {
            // Every step below, including downloads and the file rewrite, runs under this lock, so
            // concurrent callers wait for each other and see a consistent cache.
            lock (_companyNames)
            {
                if (log == null)
                    log = s => { };
                if (_companyNames.ContainsKey(ticker))
                {
                    log("Found in memory");
                    return _companyNames[ticker];
                }

                // The saved file is re-read on every memory miss, and its entries never replace
                // ones already in memory.
                var fn = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\company-names.csv";
                if (File.Exists(fn))
                {
                    log("Reading prior saved results");
                    // Skip(1) drops the header line written when saving.
                    foreach (var line in File.ReadAllLines(fn).Skip(1))
                    {
                        var parts = parseCsvLine(line);
                        if (!_companyNames.ContainsKey(parts[0]))
                            _companyNames.Add(parts[0], parts[1]);
                    }
                }
                if (_companyNames.ContainsKey(ticker))
                {
                    log("Found in prior results");
                    return _companyNames[ticker];
                }

                if (!_downloadedNasdaqCompanies)
                {
                    // Both nasdaq lists share AltDownloader._etfFailTs. After a failure in either
                    // one, neither is tried again for 20 seconds, and the lookup falls through to
                    // the later sources.
                    if (DateTime.Now.Subtract(AltDownloader._etfFailTs).TotalSeconds > 20)
                    {
                        log("Reading at nasdaq companies by industry");
                        try
                        {
                            foreach (var line in readUrlLines("http://www.nasdaq.com/screening/companies-by-industry.aspx?render=download").Skip(1))
                            {
                                var ps = parseCsvLine(line);
                                // Column 0 is the symbol and column 1 the name; a symbol already
                                // cached keeps its earlier name.
                                if (!_companyNames.ContainsKey(ps[0]))
                                    _companyNames.Add(ps[0], ps[1]);
                            }
                            // The flag is set only after the whole list was read, so a failure
                            // partway through leaves it false but keeps the rows already added.
                            _downloadedNasdaqCompanies = true;
                        }
                        catch
                        {
                            AltDownloader._etfFailTs = DateTime.Now;
                        }
                    }
                }

                // nasdaq companies do not provide names for ETFs
                if (!_companyNames.ContainsKey(ticker) && !_downloadedNasdaqEtf)
                {
                    if (DateTime.Now.Subtract(AltDownloader._etfFailTs).TotalSeconds > 20)
                    {
                        log("Reading at nasdaq etf-s");
                        try
                        {
                            foreach (var line in readUrlLines("http://www.nasdaq.com/investing/etfs/etf-finder-results.aspx?download=Yes").Skip(1))
                            {
                                // The symbol and name come from the first two columns as parsed by
                                // NasdaqEtfQuote.Parse, which also reads the five columns after
                                // them.
                                var x = new NasdaqEtfQuote();
                                x.Parse(line);
                                if (!_companyNames.ContainsKey(x.Symbol))
                                    _companyNames[x.Symbol] = x.Name;
                            }
                            _downloadedNasdaqEtf = true;
                        }
                        catch
                        {
                            AltDownloader._etfFailTs = DateTime.Now;
                        }
                    }
                }

                // at one point, company names are not at nasdaq companies or etfs, so
                if (!_companyNames.ContainsKey(ticker) && !_downloadedAsx)
                {
                    log("Not foud yet, reading at asx.com");
                    // Three leading lines are skipped before the data rows. Here column 1 is used
                    // as the key and column 0 as the name, the reverse of the nasdaq list. An
                    // exception from this read leaves the method, so nothing is saved on that
                    // call.
                    foreach (var line in readUrlLines("http://www.asx.com.au/asx/research/ASXListedCompanies.csv").Skip(3))
                    {
                        var ps = parseCsvLine(line);
                        if (!_companyNames.ContainsKey(ps[1]))
                            _companyNames.Add(ps[1], ps[0]);
                    }
                    _downloadedAsx = true;
                }

                // when all other fails
                if (!_companyNames.ContainsKey(ticker))
                {
                    log("Still not found, reading by parsing marketwatch.com quote page");
                    // The last source is a per-ticker scrape. A null result adds nothing, so the
                    // next call for the same ticker repeats every step whose flag is still false.
                    var c = companyNameFromMarketWatch(ticker, log);
                    if (c != null)
                        _companyNames.Add(ticker, c);
                }

                log("saving");
                // The whole cache is written back on every call that missed both memory and the
                // file, including calls that found nothing. Names are quoted so that names
                // containing commas load back through parseCsvLine.
                using (var fil = File.CreateText(fn))
                {
                    fil.WriteLine("ticker,company name");
                    foreach (var kvp in _companyNames)
                    {
                        fil.WriteLine(kvp.Key + ",\"" + kvp.Value + "\"");
                    }
                }

                // Returns null when every source missed.
                if (_companyNames.ContainsKey(ticker))
                    return _companyNames[ticker];
                return null;
            }
        }

        /// <summary>
        /// One row of the nasdaq ETF list, filled by Parse in column order: symbol, name, last
        /// sale, net change, direction, percent change and one-year percent change.
        /// </summary>
        public struct NasdaqEtfQuote
        {
            public string Symbol;
            public string Name;
            public decimal LastSale;
            public decimal NetChange;
            public string NetChangeDirection;
            public decimal PercentChange;
            public decimal OneYrPercentChange;

            public void Parse(string csvLine)
            {
                // The line needs at least seven fields. The results of dec are not checked, so a
                // column that does not parse leaves its field at zero, because TryParse writes
                // zero on failure.
                var ps = parseCsvLine(csvLine);
                Symbol = ps[0];
                Name = ps[1];
                dec(ps[2], out LastSale);
                dec(ps[3], out NetChange);
                NetChangeDirection = ps[4];
                dec(ps[5], out PercentChange);
                dec(ps[6], out OneYrPercentChange);
            }
        }

        /// <summary>
        /// Lazy: the list is fetched only when enumeration starts, and the header line is skipped.
        /// Download errors surface from the caller's loop.
        /// </summary>
        public static IEnumerable<NasdaqEtfQuote> GetNasdaqEtfQuotes()
        {
            foreach (var line in readUrlLines("http://www.nasdaq.com/investing/etfs/etf-finder-results.aspx?download=Yes").Skip(1))
            {
                var x = new NasdaqEtfQuote();
                x.Parse(line);
                yield return x;
            }
        }

        private static bool dec(string txt, out decimal d)
        {
            // Only one leading "$" or "%" is removed. NumberStyles.Any with the invariant culture
            // then accepts thousands separators, signs and parentheses, so "$1,234.50" gives
            // 1234.50.
            if (txt.StartsWith("$") || txt.StartsWith("%"))
                txt = txt.Substring(1);
            return decimal.TryParse(txt, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out d);
        }
    }
}
