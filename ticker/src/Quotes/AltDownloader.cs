using System;
using System.Collections.Generic;
using System.Linq;

namespace ticker.Quotes
{
    /// <summary>
    /// Quotes ETFs from the Nasdaq ETF list and every other ticker from its MarketWatch page,
    /// both read through CompanyNameGetter.
    /// </summary>
    class AltDownloader : IQuoteSource
    {
        /// <summary>
        /// When a Nasdaq download last failed; both Nasdaq lists are skipped for 20 seconds after
        /// it.
        /// </summary>
        public static DateTime _etfFailTs = DateTime.MinValue;

        private static readonly QuoteItem[] _supported =
        {
            QuoteItem.Ticker, QuoteItem.DelayedPrice, QuoteItem.Change, QuoteItem.PercentChange,
            QuoteItem.PrevClose, QuoteItem.CompanyName
        };

        public bool IsFieldSupported(QuoteItem item)
        {
            return _supported.Contains(item);
        }

        public bool TryStock(string ticker)
        {
            try
            {
                // Any failure, of the request or of parsing, counts as the ticker not being known.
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
            // Evaluated lazily, in the order asked; a ticker left out of the quotes throws
            // KeyNotFoundException when its price is reached.
            return tickers.Select(t => quotes[t].DelayedPrice);
        }

        /// <summary>
        /// A failed ETF list leaves every ticker to MarketWatch; a ticker neither source knows is
        /// left out.
        /// </summary>
        public Dictionary<string, QuoteResult> GetQuotes(IEnumerable<string> tickers, IEnumerable<QuoteItem> itemsToGet)
        {
            var etfs = new Dictionary<string, CompanyNameGetter.NasdaqEtfQuote>(StringComparer.InvariantCultureIgnoreCase);
            // The Nasdaq list is asked once a call, not once a ticker; within 20 seconds of a
            // failure every ticker goes to MarketWatch.
            if (DateTime.Now.Subtract(_etfFailTs).TotalSeconds > 20)
            {
                // ExitSocket sits in the finally so a download that throws still reaches it.
                Program.EnterSocket();
                try
                {
                    foreach (var etf in CompanyNameGetter.GetNasdaqEtfQuotes())
                        etfs[etf.Symbol] = etf;
                }
                catch
                {
                    _etfFailTs = DateTime.Now;
                }
                finally
                {
                    Program.ExitSocket();
                }
            }
            var items = new HashSet<QuoteItem>(itemsToGet);
            var result = new Dictionary<string, QuoteResult>(StringComparer.InvariantCultureIgnoreCase);
            // Blank tickers are dropped and case variants asked once; the first spelling keys the
            // result.
            foreach (var ticker in tickers.Where(t => !string.IsNullOrWhiteSpace(t)).Distinct(StringComparer.InvariantCultureIgnoreCase))
            {
                CompanyNameGetter.NasdaqEtfQuote etf;
                decimal? price, change, percent;
                string name;
                if (etfs.TryGetValue(ticker, out etf))
                {
                    // The list gives the changes unsigned, with their direction in a column of its
                    // own.
                    var sign = string.Equals(etf.NetChangeDirection, "down", StringComparison.InvariantCultureIgnoreCase) ? -1 : 1;
                    price = etf.LastSale;
                    // Abs keeps an already signed value from flipping twice: 0.30 marked down
                    // gives -0.30, and so does -0.30.
                    change = sign * Math.Abs(etf.NetChange);
                    percent = sign * Math.Abs(etf.PercentChange);
                    name = etf.Name;
                }
                else
                {
                    var mw = CompanyNameGetter.GetMarketWatchQuote(ticker);
                    // A ticker MarketWatch cannot price is left out of the result, not entered
                    // without a price.
                    if (mw == null || mw.Price == null)
                        continue;
                    price = mw.Price;
                    change = mw.PriceChange;
                    percent = mw.PriceChangePercent;
                    name = mw.Name;
                }
                var r = new QuoteResult { { QuoteItem.Ticker, ticker }, { QuoteItem.DelayedPrice, price.Value } };
                if (change.HasValue && items.Contains(QuoteItem.Change))
                    r.Add(QuoteItem.Change, change.Value);
                // Derived from the price: 10.50 after a change of -0.25 gives a previous close of
                // 10.75.
                if (change.HasValue && items.Contains(QuoteItem.PrevClose))
                    r.Add(QuoteItem.PrevClose, price.Value - change.Value);
                if (percent.HasValue && items.Contains(QuoteItem.PercentChange))
                    r.Add(QuoteItem.PercentChange, percent.Value);
                if (name != null && items.Contains(QuoteItem.CompanyName))
                    r.Add(QuoteItem.CompanyName, name);
                result[ticker] = r;
            }
            return result;
        }
    }
}
