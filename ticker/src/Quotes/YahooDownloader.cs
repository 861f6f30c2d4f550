using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace ticker.Quotes
{
    /// <summary>
    /// Quotes from Yahoo Finance's quotes CSV service: one line a symbol, holding the fields of
    /// the tags asked, in the order asked.
    /// </summary>
    class YahooDownloader : IQuoteSource
    {
        private static readonly Dictionary<QuoteItem, string> _tags = new Dictionary<QuoteItem, string>
        {
            { QuoteItem.Ticker, "s" },
            { QuoteItem.DelayedPrice, "l1" },
            { QuoteItem.Change, "c1" },
            { QuoteItem.PercentChange, "p2" },
            { QuoteItem.PrevClose, "p" },
            { QuoteItem.CompanyName, "n" },
            { QuoteItem.Volume, "v" },
            { QuoteItem.AvgVolume, "a2" },
            { QuoteItem.Bid, "b" },
            { QuoteItem.Ask, "a" },
            { QuoteItem.BidSize, "b6" },
            { QuoteItem.AskSize, "a5" },
            { QuoteItem.Exchange, "x" },
        };

        public bool IsFieldSupported(QuoteItem item)
        {
            return _tags.ContainsKey(item);
        }

        public bool TryStock(string ticker)
        {
            try
            {
                // A symbol is judged by its name: a line whose name comes back "N/A" counts as not
                // found.
                var q = GetQuote(ticker, new[] { QuoteItem.CompanyName });
                return q != null && q.ContainsKey(QuoteItem.CompanyName);
            }
            catch { }
            return false;
        }

        public QuoteResult GetQuote(string ticker, IEnumerable<QuoteItem> itemsToGet)
        {
            QuoteResult r;
            return GetQuotes(new[] { ticker }, itemsToGet).TryGetValue(ticker, out r) ? r : null;
        }

        public decimal GetDelayedPrice(string ticker)
        {
            return GetQuote(ticker, new[] { QuoteItem.DelayedPrice }).DelayedPrice;
        }

        public IEnumerable<decimal> GetDelayedPrices(IEnumerable<string> tickers)
        {
            var quotes = GetQuotes(tickers, new[] { QuoteItem.DelayedPrice });
            return tickers.Select(t => quotes[t].DelayedPrice);
        }

        /// <summary>
        /// The symbol is always asked first, to key the lines. A field the service answers with
        /// "N/A" is left out of the result.
        /// </summary>
        public Dictionary<string, QuoteResult> GetQuotes(IEnumerable<string> tickers, IEnumerable<QuoteItem> itemsToGet)
        {
            var items = new List<QuoteItem> { QuoteItem.Ticker };
            // Ticker goes first so fields[0] is the symbol; unsupported items are dropped so _tags
            // never misses, and duplicates so each tag matches one field.
            items.AddRange(itemsToGet.Where(i => i != QuoteItem.Ticker && IsFieldSupported(i)).Distinct());
            var symbols = tickers.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => Uri.EscapeDataString(t.Trim()));
            // Tags are concatenated in item order: a price and change request gives f=sl1c1.
            var url = "http://download.finance.yahoo.com/d/quotes.csv?s=" + string.Join("+", symbols) +
                      "&f=" + string.Join("", items.Select(i => _tags[i]));
            var result = new Dictionary<string, QuoteResult>(StringComparer.InvariantCultureIgnoreCase);
            Program.EnterSocket();
            try
            {
                var wr = Program.CreateWebRequest(url);
                using (var resp = (HttpWebResponse)wr.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var fields = CompanyNameGetter.parseCsvLine(line);
                        // A line shorter than the tags asked, or with an empty symbol, is skipped;
                        // extra fields are ignored.
                        if (fields.Length < items.Count || fields[0] == "")
                            continue;
                        var r = new QuoteResult();
                        for (int i = 0; i < items.Count; i++)
                        {
                            var value = toValue(items[i], fields[i]);
                            if (value != null)
                                r[items[i]] = value;
                        }
                        // Keyed by the symbol as returned, ignoring case, so GetQuote finds it
                        // under any casing.
                        result[fields[0]] = r;
                    }
                }
            }
            finally
            {
                // ExitSocket sits in the finally so a failed read still reaches it.
                Program.ExitSocket();
            }
            return result;
        }

        /// <summary>
        /// Text items stay text, the rest are read as invariant decimals ("+1.25%" gives 1.25);
        /// null for "N/A" or what does not parse.
        /// </summary>
        private static object toValue(QuoteItem item, string field)
        {
            if (item == QuoteItem.Ticker || item == QuoteItem.CompanyName || item == QuoteItem.Exchange)
                return field == "N/A" ? null : field;
            decimal d;
            // Every non-text item, sizes and volumes too, goes through decimal: "1,200" gives
            // 1200, and "N/A" does not parse and gives null.
            if (decimal.TryParse(field.TrimEnd('%'), NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                return d;
            return null;
        }
    }
}
