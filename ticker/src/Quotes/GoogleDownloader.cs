using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace ticker.Quotes
{
    /// <summary>
    /// Quotes from Google Finance's quote info service: a JSON array behind a leading "//", one
    /// object a symbol. Company names come through CompanyNameGetter.
    /// </summary>
    class GoogleDownloader : IQuoteSource
    {
        private static readonly QuoteItem[] _supported =
        {
            QuoteItem.Ticker, QuoteItem.DelayedPrice, QuoteItem.Change, QuoteItem.PercentChange,
            QuoteItem.PrevClose, QuoteItem.Exchange, QuoteItem.CompanyName
        };

        public bool IsFieldSupported(QuoteItem item)
        {
            return _supported.Contains(item);
        }

        public bool TryStock(string ticker)
        {
            try
            {
                return GetQuote(ticker, new[] { QuoteItem.DelayedPrice }) != null;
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

        public Dictionary<string, QuoteResult> GetQuotes(IEnumerable<string> tickers, IEnumerable<QuoteItem> itemsToGet)
        {
            var items = new HashSet<QuoteItem>(itemsToGet);
            // Blank tickers are dropped and the rest trimmed, escaped and joined with commas into
            // one request.
            var symbols = tickers.Where(t => !string.IsNullOrWhiteSpace(t)).Select(t => Uri.EscapeDataString(t.Trim()));
            var url = "http://finance.google.com/finance/info?client=ig&q=" + string.Join(",", symbols);
            string json;
            Program.EnterSocket();
            try
            {
                var wr = Program.CreateWebRequest(url);
                using (var resp = (HttpWebResponse)wr.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                    json = reader.ReadToEnd().Trim();
            }
            finally
            {
                // ExitSocket sits in the finally so a failed request still reaches it.
                Program.ExitSocket();
            }
            // The array is prefixed with "//"; that has to go before JArray.Parse will take the
            // text.
            if (json.StartsWith("//"))
                json = json.Substring(2);
            // Keyed by the symbol the service returns, ignoring case; a symbol it spells
            // differently from the one asked is not found by GetQuote.
            var result = new Dictionary<string, QuoteResult>(StringComparer.InvariantCultureIgnoreCase);
            foreach (JObject o in JArray.Parse(json))
            {
                var ticker = (string)o["t"];
                decimal price;
                // An entry without a symbol or a readable last price is skipped.
                if (ticker == null || !number(o, "l", out price))
                    continue;
                var r = new QuoteResult { { QuoteItem.Ticker, ticker }, { QuoteItem.DelayedPrice, price } };
                decimal d;
                if (items.Contains(QuoteItem.Change) && number(o, "c", out d))
                    r.Add(QuoteItem.Change, d);
                if (items.Contains(QuoteItem.PercentChange) && number(o, "cp", out d))
                    r.Add(QuoteItem.PercentChange, d);
                // The previous close is taken as sent, not derived from price and change.
                if (items.Contains(QuoteItem.PrevClose) && number(o, "pcls_fix", out d))
                    r.Add(QuoteItem.PrevClose, d);
                if (items.Contains(QuoteItem.Exchange) && o["e"] != null)
                    r.Add(QuoteItem.Exchange, (string)o["e"]);
                if (items.Contains(QuoteItem.CompanyName))
                {
                    string name = null;
                    // Reaching the company lists may fail; the quote is kept without a name.
                    try { name = CompanyNameGetter.GetCompanyName(ticker); } catch { }
                    if (name != null)
                        r.Add(QuoteItem.CompanyName, name);
                }
                result[ticker] = r;
            }
            return result;
        }

        /// <summary>
        /// The service writes numbers as text with thousands separators, such as "1,234.50".
        /// </summary>
        private static bool number(JObject o, string key, out decimal d)
        {
            // An out parameter must be set before returning false when the key is absent.
            d = 0;
            var text = (string)o[key];
            // NumberStyles.Any also takes a sign and surrounding spaces: "-0.35" gives -0.35, "
            // 12.00 " gives 12.00.
            return text != null && decimal.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
        }
    }
}
