using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ticker;
using ticker.Quotes;
using Xunit;

namespace tests
{
    /// <summary>
    /// Each source against the stand-in: a known ETF, a known stock or a falling ETF, and an
    /// unknown ticker that is left out.
    /// </summary>
    public class QuoteSourceTests
    {
        static readonly QuoteItem[] _items =
        {
            QuoteItem.DelayedPrice, QuoteItem.PercentChange, QuoteItem.CompanyName, QuoteItem.PrevClose,
            QuoteItem.Volume, QuoteItem.AvgVolume, QuoteItem.Bid, QuoteItem.Ask, QuoteItem.BidSize, QuoteItem.AskSize
        };

        public QuoteSourceTests()
        {
            // MarketWatch lookups fail here (pageDn has no engine), and ExTradingSource then
            // leaves the ticker out of later requests; a quitting program's lookup worker ends at
            // once, so these tests do not depend on what an earlier test left in Program.Quit.
            Program.Quit = true;
            // A strip of an earlier test may still be reading the Nasdaq list while the retry
            // test below breaks the table; its failure would skip the list for 20 seconds.
            AltDownloader._etfFailTs = DateTime.MinValue;
        }

        static Dictionary<string, QuoteResult> Read(IQuoteSource source, params string[] tickers)
        {
            Program.ApplicationSetup = new XSettings(Path.GetTempFileName());
            var quotes = source.GetQuotes(tickers, _items);
            Assert.False(quotes.ContainsKey("ZZZ"));
            Assert.Equal(512.34m, quotes["SPY"].DelayedPrice);
            return quotes;
        }

        [Fact]
        public void YahooDownloaderReadsTheFieldsAsked()
        {
            var quotes = Read(new YahooDownloader(), "SPY", "MSFT", "ZZZ");
            Assert.Equal(508.10m, quotes["SPY"][QuoteItem.PrevClose]);
            Assert.Equal(0.83m, quotes["SPY"][QuoteItem.PercentChange]);
            Assert.Equal(61234500m, quotes["SPY"][QuoteItem.Volume]);
            Assert.Equal("Microsoft Corporation", quotes["MSFT"][QuoteItem.CompanyName]);
            Assert.False(quotes["SPY"].ContainsKey(QuoteItem.Change));
        }

        [Fact]
        public void GoogleDownloaderTakesNamesFromTheCompanyLists()
        {
            var quotes = Read(new GoogleDownloader(), "SPY", "MSFT", "ZZZ");
            Assert.Equal(508.10m, quotes["SPY"][QuoteItem.PrevClose]);
            Assert.Equal("SPDR S&P 500 ETF Trust", quotes["SPY"][QuoteItem.CompanyName]);
            Assert.Equal("Microsoft Corporation", quotes["MSFT"][QuoteItem.CompanyName]);
            Assert.Equal(415.50m, quotes["MSFT"].DelayedPrice);
        }

        [Fact]
        public void ExTradingSourceReadsPricesAndNames()
        {
            var quotes = Read(new ExTradingSource(), "SPY", "MSFT", "ZZZ");
            Assert.Equal("Microsoft Corporation", quotes["MSFT"][QuoteItem.CompanyName]);
        }

        [Fact]
        public void ExTradingSourceRetriesAFailedSymbolListAndQuotesNewListings()
        {
            var table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "quotes.csv");
            var rows = File.ReadAllText(table);
            var symbolsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "symbols.json");
            var symbols = typeof(ExTradingSource).GetField("_symbols", BindingFlags.NonPublic | BindingFlags.Static);
            Program.ApplicationSetup = new XSettings(Path.GetTempFileName());
            try
            {
                // The service fails once: nothing is cached, and the next call reads the list.
                symbols.SetValue(null, null);
                File.Delete(symbolsFile);
                File.WriteAllText(table, "broken\n1\n");
                Assert.ThrowsAny<Exception>(() => new ExTradingSource().GetQuotes(new[] { "AAPL" }, _items));
                File.WriteAllText(table, rows);
                Assert.Equal("Apple Inc.", new ExTradingSource().GetQuotes(new[] { "AAPL" }, _items)["AAPL"][QuoteItem.CompanyName]);

                // A symbol that the cached list lacks is quoted without a name.
                symbols.SetValue(null, null);
                File.WriteAllText(symbolsFile, "[{\"symbol\":\"SPY\",\"name\":\"SPDR S&P 500 ETF Trust\"}]");
                var quotes = new ExTradingSource().GetQuotes(new[] { "SPY", "IBM" }, _items);
                Assert.Equal(171.20m, quotes["IBM"].DelayedPrice);
                Assert.False(quotes["IBM"].ContainsKey(QuoteItem.CompanyName));
            }
            finally
            {
                File.WriteAllText(table, rows);
                symbols.SetValue(null, null);
                File.Delete(symbolsFile);
            }
        }

        [Fact]
        public void AltDownloaderSignsEtfChangesByTheirDirection()
        {
            var quotes = Read(new AltDownloader(), "SPY", "DIA", "ZZZ");
            Assert.Equal(0.83m, quotes["SPY"][QuoteItem.PercentChange]);
            Assert.Equal(-0.47m, quotes["DIA"][QuoteItem.PercentChange]);
            Assert.Equal(391.05m, quotes["DIA"][QuoteItem.PrevClose]);
            Assert.Equal("SPDR Dow Jones Industrial Average ETF", quotes["DIA"][QuoteItem.CompanyName]);
        }
    }
}
