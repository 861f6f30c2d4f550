/*
 * Supplies stock quotes from a JSON web service through IQuoteSource. GetQuotes loads a table of
 * symbols and company names once per process, from a file in the application-data folder or else
 * downloaded and saved there. It then downloads last prices for all requested tickers in one call
 * and builds one QuoteResult per returned symbol. Previous close and change come from a second
 * lookup that a single background thread runs, draining a shared queue into a static cache. The
 * queue, cache and avoid set are accessed under a lock on the cache dictionary, and every other
 * public method funnels through GetQuotes.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace ticker.Quotes
{
    class ExTradingSource : IQuoteSource
    {
        /// <summary>
        /// Fetches the last trade for every ticker in one GET, with the symbols comma-joined into
        /// the query, so ["AAPL","MSFT"] gives ...symbols=AAPL,MSFT. It blocks on the async calls
        /// and returns the body on a success status, or null on any other status. Transport errors
        /// from GetAsync propagate as exceptions, and the handler and client are created and
        /// disposed per call.
        /// </summary>
        private static string DownloadManyQuotes(params string[] tickers)
        {
            WebToolbox.ToggleAllowUnsafeHeaderParsing(true);
            string url = "https://api.iextrading.com/1.0/tops/last?symbols=" + String.Join(",", tickers);

            // A Proxy section in the configuration turns the proxy on. Credentials stay the
            // process defaults unless Proxy:SetUser is true, in which case the section's user and
            // pass are used.
            bool usingProxy = Program.ApplicationSetup != null && Program.ApplicationSetup.HasSection("Proxy");
            System.Net.ICredentials credentials = System.Net.CredentialCache.DefaultCredentials;
            if (usingProxy && Program.ApplicationSetup.GetSection("Proxy").GetValue("SetUser", false))
            {
                credentials = new System.Net.NetworkCredential(Program.ApplicationSetup.GetSection("Proxy")["user"], Program.ApplicationSetup.GetSection("Proxy")["pass"]);
            }

            using (var httpClientHandler = new HttpClientHandler() { Proxy = new System.Net.WebProxy { Credentials = credentials }, UseProxy = usingProxy })
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.BaseAddress = new System.Uri(url);

                // The body is read before the using blocks dispose the client. On a non-success
                // status nothing is read and the method falls through to null.
                var response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            return null;
        }

        /// <summary>
        /// Downloads the full reference list of symbols as a JSON array, using the same proxy and
        /// credential rules as DownloadManyQuotes. GetQuotes calls it only when the symbols file is
        /// absent, and it returns null on a non-success status.
        /// </summary>
        private static string DownloadSymbols()
        {
            WebToolbox.ToggleAllowUnsafeHeaderParsing(true);
            string url = "https://api.iextrading.com/1.0/ref-data/symbols";

            bool usingProxy = Program.ApplicationSetup != null && Program.ApplicationSetup.HasSection("Proxy");
            System.Net.ICredentials credentials = System.Net.CredentialCache.DefaultCredentials;
            if (usingProxy && Program.ApplicationSetup.GetSection("Proxy").GetValue("SetUser", false))
            {
                credentials = new System.Net.NetworkCredential(Program.ApplicationSetup.GetSection("Proxy")["user"], Program.ApplicationSetup.GetSection("Proxy")["pass"]);
            }

            using (var httpClientHandler = new HttpClientHandler() { Proxy = new System.Net.WebProxy { Credentials = credentials }, UseProxy = usingProxy })
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.BaseAddress = new System.Uri(url);

                var response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            return null;
        }

        /// <summary>
        /// Single-ticker form of DownloadManyQuotes, which requests the same endpoint with one
        /// symbol and follows the same proxy, credential and null-on-failure rules.
        /// </summary>
        private static string DownloadOneQuote(string ticker)
        {
            WebToolbox.ToggleAllowUnsafeHeaderParsing(true);
            string url = "https://api.iextrading.com/1.0/tops/last?symbols=" + ticker;

            bool usingProxy = Program.ApplicationSetup != null && Program.ApplicationSetup.HasSection("Proxy");
            System.Net.ICredentials credentials = System.Net.CredentialCache.DefaultCredentials;
            if (usingProxy && Program.ApplicationSetup.GetSection("Proxy").GetValue("SetUser", false))
            {
                credentials = new System.Net.NetworkCredential(Program.ApplicationSetup.GetSection("Proxy")["user"], Program.ApplicationSetup.GetSection("Proxy")["pass"]);
            }

            using (var httpClientHandler = new HttpClientHandler() { Proxy = new System.Net.WebProxy { Credentials = credentials }, UseProxy = usingProxy })
            using (var httpClient = new HttpClient(httpClientHandler))
            {
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                httpClient.BaseAddress = new System.Uri(url);

                var response = httpClient.GetAsync(url).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive symbol table, built on the first GetQuotes call and kept for the life
        /// of the process; null means it is not loaded yet.
        /// </summary>
        private static Dictionary<string, Symbol> _symbols = null;

        /// <summary>
        /// Cache of second-source quotes, keyed case-insensitively. A null value marks a symbol
        /// that is queued but not fetched yet, and a failed fetch removes the key. This dictionary
        /// is also the lock object for the queue, the avoid set and itself.
        /// </summary>
        private static Dictionary<string, CompanyNameGetter.MarketWatchQuote> _fromOther = new Dictionary<string, CompanyNameGetter.MarketWatchQuote>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Time of the last refresh pass; MinValue makes the first GetQuotes call a refresh pass.
        /// </summary>
        private static DateTime _fromOtherTs = DateTime.MinValue;

        /// <summary>
        /// Worker that drains _downloadMwList. It is null when no worker is running, and the worker
        /// sets it back to null itself once the queue is empty.
        /// </summary>
        private static System.Threading.Thread _downloaderThread;
        private static Queue<string> _downloadMwList = new Queue<string>();
        /// <summary>
        /// Symbols whose second-source fetch returned null. GetQuotes leaves them out of every
        /// later request for the rest of the process.
        /// </summary>
        private static HashSet<string> _avoidTickers = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Element of the reference symbols array; only symbol, used as the table key, and name are
        /// read.
        /// </summary>
        private class Symbol
        {
            public string symbol { get; set; }
            public string name { get; set; }
            public string date { get; set; }
            public bool isEnabled { get; set; }
            public string type { get; set; }
        }

        /// <summary>
        /// Element of the last-trade response, of which only symbol and price are read. price is
        /// not nullable, so a JSON null there makes ToObject throw, while size and time accept
        /// null.
        /// </summary>
        private class Last
        {
            public string symbol { get; set; }
            public decimal price { get; set; }
            public long? size { get; set; }
            public long? time { get; set; }
        }

        /// <summary>
        /// Field set of a full quote record; the nullable members are the ones that can take JSON
        /// nulls.
        /// </summary>
        private class Quote
        {
            public string symbol { get; set; }
            public string companyName { get; set; }
            public string primaryExchange { get; set; }
            public string sector { get; set; }
            public string calculationPrice { get; set; }
            public decimal open { get; set; }
            public long openTime { get; set; }
            public decimal close { get; set; }
            public long closeTime { get; set; }
            public decimal high { get; set; }
            public decimal low { get; set; }
            public decimal latestPrice { get; set; }
            public string latestSource { get; set; }
            public DateTime latestTime { get; set; }
            public long latestUpdate { get; set; }
            public long latestVolume { get; set; }
            public decimal? iexRealtimePrice { get; set; }
            public long? iexRealtimeSize { get; set; }
            public long? iexLastUpdated { get; set; }
            public decimal delayedPrice { get; set; }
            public long delayedPriceTime { get; set; }
            public decimal extendedPrice { get; set; }
            public decimal extendedChange { get; set; }
            public decimal extendedChangePercent { get; set; }
            public long extendedPriceTime { get; set; }
            public decimal previousClose { get; set; }
            public decimal change { get; set; }
            public decimal changePercent { get; set; }
            public decimal? iexMarketPercent { get; set; }
            public long? iexVolume { get; set; }
            public int avgTotalVolume { get; set; }
            public decimal? iexBidPrice { get; set; }
            public long? iexBidSize { get; set; }
            public decimal? iexAskPrice { get; set; }
            public long? iexAskSize { get; set; }
            public long marketCap { get; set; }
            public decimal? peRatio { get; set; }
            public decimal week52High { get; set; }
            public decimal week52Low { get; set; }
            public decimal ytdChange { get; set; }
        }

        /// <summary>
        /// Wraps GetQuotes for one ticker and returns its only result. It returns null when
        /// GetQuotes returns null after a failed download, or returns an empty dictionary.
        /// </summary>
        public QuoteResult GetQuote(string ticker, IEnumerable<QuoteItem> itemsToGet)
        {
            Dictionary<string, QuoteResult> resultsList = GetQuotes(new[] { ticker }, itemsToGet);
            if (resultsList == null || resultsList.Count == 0)
                return null;
            return resultsList.First().Value;
        }

        /// <summary>
        /// Reads DelayedPrice, which is the last-trade price, through GetQuote.
        /// </summary>
        public decimal GetDelayedPrice(string ticker)
        {
            return GetQuote(ticker, new QuoteItem[] { QuoteItem.DelayedPrice }).DelayedPrice;
        }

        /// <summary>
        /// Iterator that issues one GetDelayedPrice request per ticker as the sequence is
        /// enumerated, so enumerating it again downloads again.
        /// </summary>
        public IEnumerable<decimal> GetDelayedPrices(IEnumerable<string> tickers)
        {
            foreach(string s in tickers)
                yield return GetDelayedPrice(s);
        }

        /// <summary>
        /// Every result holds Ticker and DelayedPrice, keyed by the symbol as the service returns
        /// it. CompanyName is added when the symbol is in the reference table. PrevClose, Change
        /// and PercentChange are added only after the background fetch has cached that symbol, so a
        /// symbol's first call normally lacks them.
        /// </summary>
        public Dictionary<string, QuoteResult> GetQuotes(IEnumerable<string> tickers, IEnumerable<QuoteItem> itemsToGet)
        {
            if (_symbols == null)
            {
                // The symbols file is a persistent cache: once it exists it is read on every
                // process start and never downloaded again here.
                string symbolsFile = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\symbols.json";
                string symbols;
                if (File.Exists(symbolsFile))
                {
                    symbols = File.ReadAllText(symbolsFile);
                }
                else
                {
                    symbols = DownloadSymbols();
                    // If the download fails, symbols is null: nothing is cached, the parse below
                    // throws and the table stays unloaded, so the next call tries again.
                    if (symbols != null)
                        File.WriteAllText(symbolsFile, symbols);
                }
                // Each array element becomes a Symbol keyed by its symbol field.
                JArray symbolsArr = JArray.Parse(symbols);
                _symbols = new Dictionary<string, Symbol>(StringComparer.InvariantCultureIgnoreCase);
                foreach (var symo in symbolsArr)
                {
                    Symbol sym = symo.ToObject<Symbol>();
                    _symbols.Add(sym.symbol, sym);
                }
            }

            // Symbols are upper-cased for the request; avoided tickers are dropped before it, so
            // they get no result at all. The avoid set is read under the lock its writer takes.
            string[] requested;
            lock (_fromOther)
                requested = tickers.Where(t => !_avoidTickers.Contains(t)).Select(t => t.ToUpper()).ToArray();
            // One request carries all remaining tickers, and a null body makes the whole call
            // return null.
            string tickersStr = DownloadManyQuotes(requested);
            if (tickersStr == null)
                return null;

            JArray quotesArr = JArray.Parse(tickersStr);
            Dictionary<string, QuoteResult> resultsList = new Dictionary<string, QuoteResult>();

            bool extendedFromOtherList = false;
            // At most once per 60 minutes, the first call to reach this point sets the flag. Every
            // symbol in that response is then queued again for the second source, which refreshes
            // previous closes that are already cached.
            if ((DateTime.Now.Subtract(_fromOtherTs).TotalMinutes) > 60)
            {
                _fromOtherTs = DateTime.Now;
                extendedFromOtherList = true;
            }
            foreach (var o in quotesArr)
            {
                Last quote = o.ToObject<Last>();
                QuoteResult r = new QuoteResult
                {
                    { QuoteItem.Ticker, quote.symbol },
                    { QuoteItem.DelayedPrice, quote.price }
                };
                // A symbol missing from the cached list, such as a new listing, has no name.
                Symbol listed;
                if (_symbols.TryGetValue(quote.symbol, out listed))
                    r.Add(QuoteItem.CompanyName, listed.name);
                bool knownOrAvoided;
                lock (_fromOther) { knownOrAvoided = _fromOther.ContainsKey(quote.symbol) || _avoidTickers.Contains(quote.symbol); }

                // A symbol is queued when it has neither a cache entry nor an avoid mark, or
                // during a refresh pass. The null placeholder stops later calls from queuing it
                // again while the fetch is pending. During a refresh the cached value stays until
                // the worker replaces it.
                if (!knownOrAvoided || extendedFromOtherList)
                {
                    lock (_fromOther) {
                        if (!_fromOther.ContainsKey(quote.symbol))
                            _fromOther.Add(quote.symbol, null);
                        _downloadMwList.Enqueue(quote.symbol);
                    }
                    // Only one worker is started, and it runs until the queue is empty or
                    // Program.Quit is set.
                    if (_downloaderThread == null)
                    {
                        _downloaderThread = new System.Threading.Thread(() =>
                        {
                            while (!Program.Quit)
                            {
                                string symbol = null;
                                lock (_fromOther)
                                {
                                    // Cleared under the lock the caller enqueues under, so a
                                    // symbol queued after this finds no worker and starts one.
                                    if (_downloadMwList.Count == 0)
                                    {
                                        _downloaderThread = null;
                                        break;
                                    }
                                    symbol = _downloadMwList.Dequeue();
                                }
                                // The fetch runs outside the lock, so GetQuotes callers are not
                                // held up during the network call.
                                CompanyNameGetter.MarketWatchQuote mwq = CompanyNameGetter.GetMarketWatchQuote(symbol, null);
                                lock(_fromOther)
                                {
                                    // A null result marks the symbol as avoided and drops its
                                    // placeholder, so the symbol stops appearing in requests and
                                    // results. Otherwise the fetched quote is stored or replaces
                                    // the earlier one.
                                    if (mwq == null)
                                    {
                                        _avoidTickers.Add(symbol);
                                        _fromOther.Remove(symbol);
                                    }
                                    else
                                    {
                                        _fromOther[symbol] = mwq;
                                    }
                                }
                            }
                        });
                        _downloaderThread.Start();
                    }
                }
                // A null here means there is no entry or the fetch is still pending; in both cases
                // the change fields are left out.
                CompanyNameGetter.MarketWatchQuote marketWatchQuote = null;
                lock (_fromOther)
                    if (_fromOther.ContainsKey(quote.symbol))
                        marketWatchQuote = _fromOther[quote.symbol];
                if (marketWatchQuote != null)
                {
                    // Previous close is the second source's price minus its change, and if either
                    // value is null the lifted subtraction gives null and nothing is added. For
                    // example, Price 105 and PriceChange 5 give a previous close of 100. A last
                    // price of 102 then gives Change 2 and PercentChange 2 * 100 / 100 = 2.
                    var prevClose = marketWatchQuote.Price - marketWatchQuote.PriceChange;
                    if (prevClose.HasValue)
                    {
                        decimal closePrice = prevClose.Value;
                        r.Add(QuoteItem.PrevClose, closePrice);
                        r.Add(QuoteItem.Change, quote.price - closePrice);
                        r.Add(QuoteItem.PercentChange, (quote.price - closePrice) * 100 / closePrice);
                    }
                }
                resultsList.Add(quote.symbol, r);
            }
            return resultsList;
        }

        /// <summary>
        /// Reports every QuoteItem as supported.
        /// </summary>
        public bool IsFieldSupported(QuoteItem item)
        {
            return true;
        }

        /// <summary>
        /// A ticker counts as valid only when its quote carries CompanyName, which needs the symbol
        /// to be in the reference table. Any exception during the lookup, such as a failed download
        /// or parse, gives false.
        /// </summary>
        public bool TryStock(string ticker)
        {
            try
            {
                QuoteResult quote = GetQuote(ticker, new QuoteItem[] { QuoteItem.CompanyName });
                return quote != null && quote.ContainsKey(QuoteItem.CompanyName);
            }
            catch { }
            return false;
        }
    }
}
