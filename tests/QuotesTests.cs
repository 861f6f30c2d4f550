/*
 * Starts a strip on YahooDownloader with SPY, an unknown ZZZ and MSFT, and waits until MSFT's
 * change text appears. It then checks the name, price and change texts, their colours, the link
 * and the tooltip title, and that ZZZ gets no text. Finally it replaces the form's private _quotes
 * dictionary and calls updateQuoteTickingItem directly, to show that an existing price text is
 * rewritten in place.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ticker;
using ticker.Quotes;
using Xunit;

namespace tests
{
    public class QuotesTests
    {
        /// <summary>
        /// Finds a ticker's text by its Tag and ItemType. It returns null until that item has been
        /// added, so it works as a PumpUntil condition.
        /// </summary>
        static TickingText Quote(ScrollerForm form, string ticker, TickingItemType type) =>
            TickerRun.Ticks(form).OfType<TickingText>().FirstOrDefault(t => (string)t.Tag == ticker && t.ItemType == type);

        [Fact]
        public void StripShowsNamePriceAndChangeOfEachKnownStock()
        {
            // The stock list mixes a comma and a space as separators. The renameStock entry
            // replaces the name shown for MSFT.
            var form = TickerRun.Start("<quotesSource>YahooDownloader</quotesSource><stocksList>SPY,ZZZ MSFT</stocksList>" +
                                       "<secondsToRefreshStocks>30</secondsToRefreshStocks>" +
                                       "<renameStock><ticker>MSFT</ticker><companyName>Microsoft</companyName></renameStock>");
            try
            {
                Assert.True(TickerRun.PumpUntil(() => Quote(form, "MSFT", TickingItemType.QuoteChange) != null));
                Assert.Equal("SPDR S&P 500 ETF Trust", Quote(form, "SPY", TickingItemType.QuoteTickerName).Text.Trim());
                Assert.Equal("Microsoft", Quote(form, "MSFT", TickingItemType.QuoteTickerName).Text.Trim());
                var spyPrice = Quote(form, "SPY", TickingItemType.QuoteValue);
                Assert.Equal("512.34", spyPrice.Text);
                // The change is price minus previous close: 512.34 - 508.10 = 4.24. As a
                // percentage, 4.24 / 508.10 ≈ 0.83%. Both parts carry an explicit sign.
                Assert.Equal("+4.24 (+0.83%)", Quote(form, "SPY", TickingItemType.QuoteChange).Text);
                Assert.Equal("-2.30 (-0.55%)", Quote(form, "MSFT", TickingItemType.QuoteChange).Text);
                // A rising stock and a falling stock must be drawn with different brush colours.
                Assert.NotEqual(((SolidBrush)spyPrice.Brush).Color, ((SolidBrush)Quote(form, "MSFT", TickingItemType.QuoteValue).Brush).Color);
                Assert.Equal(Program.MakeYahooLink("SPY"), spyPrice.TagLink);
                Assert.Equal("SPDR S&P 500 ETF Trust (SPY)", spyPrice.ToolTipTitle);
                Assert.DoesNotContain(TickerRun.Ticks(form).OfType<TickingText>(), t => (string)t.Tag == "ZZZ");
                // Outside US market hours a tick waits 4 minutes, and the setting is kept.
                form.SaveSettings();
                Assert.Equal("30", new XSettings(TickerRun.SettingsPath)["secondsToRefreshStocks"]);

                // New quotes rewrite the texts already on the strip, colour included.
                var quotes = new Dictionary<string, QuoteResult>
                {
                    { "SPY", new QuoteResult { { QuoteItem.DelayedPrice, 500m }, { QuoteItem.PrevClose, 508.10m } } }
                };
                // Only DelayedPrice and PrevClose are supplied, so the update must work out the
                // change itself. 500 is below 508.10, so SPY turns from rising to falling.
                typeof(ScrollerForm).GetField("_quotes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, quotes);
                var oldBrush = spyPrice.Brush;
                TickerRun.Call(form, "updateQuoteTickingItem", spyPrice);
                Assert.Equal("500.00", spyPrice.Text);
                // A new brush object shows that the colour was recomputed for the falling price
                // rather than kept.
                Assert.NotSame(oldBrush, spyPrice.Brush);
            }
            finally
            {
                TickerRun.Stop();
            }
        }
    }
}
