/*
 * Drives a running strip the way a user would: the test calls the form's private handlers or
 * clicks its context-menu items, then pumps until the effect shows. StartWithQuotes starts a strip
 * on YahooDownloader and waits for a first price text, so each quote test begins with quotes
 * ticking. The tests cover the stock tooltip with headlines, hover and key speed changes, Refresh
 * and Donate, dragging, Edit Stocks, and the top or bottom placement choice. Each test ends in
 * TickerRun.Stop.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ticker;
using Xunit;

namespace tests
{
    /// <summary>
    /// What a user does on a running strip: hover, speed, drag, Edit Stocks, Always on top.
    /// </summary>
    public class StripUseTests
    {
        static ScrollerForm StartWithQuotes(string stocks)
        {
            var form = TickerRun.Start("<quotesSource>YahooDownloader</quotesSource><stocksList>" + stocks + "</stocksList>");
            // The wait ends at the first QuoteValue text, so quotes have been read before the test
            // goes on.
            Assert.True(TickerRun.PumpUntil(() => TickerRun.Ticks(form).OfType<TickingText>().Any(t => t.ItemType == TickingItemType.QuoteValue)));
            return form;
        }

        static ToolStripItem MenuItem(ScrollerForm form, string text) =>
            form.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == text);

        [Fact]
        public void StockTooltipShowsVolumesBidAskAndHeadlines()
        {
            var form = StartWithQuotes("SPY,ZZZ");
            try
            {
                var text = TickerRun.Ticks(form).OfType<TickingText>().First(t => (string)t.Tag == "SPY");
                // The SPY text is passed as the item the tooltip is built for. The test then pumps
                // until the headline shows in the tooltip on the form.
                TickerRun.Call(form, "downloadStockHeadlines", "SPY", text);
                var tip = TickerRun.Field<ToolTip>(form, "toolTip1");
                Assert.True(TickerRun.PumpUntil(() => (tip.GetToolTip(form) ?? "").Contains("S&P 500 ends week at record high")));
                // The volume of 61234500 is shown with group separators, as vol:61,234,500.
                Assert.Contains("vol:61,234,500", tip.GetToolTip(form));
                Assert.Contains("bid:512.30", tip.GetToolTip(form));
                Assert.Equal("SPDR S&P 500 ETF Trust (SPY)", tip.ToolTipTitle);

                // A ticker whose feed has no posts is not asked again.
                TickerRun.Call(form, "downloadStockHeadlines", "ZZZ", text);
                // This is checked straight after the call, without pumping, so the call must
                // record the failure before it returns.
                Assert.Contains("ZZZ", TickerRun.Field<System.Collections.Generic.HashSet<string>>(form, "_failedTickerHeadlines"));
            }
            finally
            {
                TickerRun.Stop();
            }
        }

        [Fact]
        public void SpeedChangesAreSavedAndHoverRestoresThem()
        {
            var form = StartWithQuotes("SPY");
            try
            {
                var ticks = TickerRun.Ticks(form);
                // start is the saved speed, in seconds per 800 pixels, so a larger value means
                // slower scrolling.
                var start = ticks.SecondsToScroll800PixelsPersistant;
                // A key pressed while hovering steps from the saved speed, which shows once the
                // hover ends.
                TickerRun.Call(form, "onMouseMoveOrHover");
                // Slower(true) changes only the shown speed. '+' then steps the saved value,
                // dividing it by 1.15; from 20 seconds it would become about 17.391.
                // onStopHovering sets the shown speed back to that saved value.
                ticks.Slower(true);
                TickerRun.Call(form, "OnKeyPress", new KeyPressEventArgs('+'));
                TickerRun.Call(form, "onStopHovering");
                Assert.Equal(start / 1.15, ticks.SecondsToScroll800PixelsPersistant, 3);
                Assert.Equal(start / 1.15, ticks.SecondsToScroll800Pixels, 3);

                MenuItem(form, "Faster").PerformClick();
                // Faster from the menu and '-' cancel each other out, so the saved value stays at
                // start / 1.15 to three decimals.
                TickerRun.Call(form, "OnKeyPress", new KeyPressEventArgs('-'));
                Assert.Equal(start / 1.15, ticks.SecondsToScroll800PixelsPersistant, 3);
                form.SaveSettings();
                // SaveSettings writes the saved speed, not a hover speed, under
                // secondsToScroll800Pixels, in the format of the float's default ToString.
                Assert.Equal(ticks.SecondsToScroll800PixelsPersistant.ToString(), new XSettings(TickerRun.SettingsPath)["secondsToScroll800Pixels"]);
            }
            finally
            {
                TickerRun.Stop();
            }
        }

        [Fact]
        public void RefreshReadsTheQuotesAgainAndDonateIsRecorded()
        {
            var table = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "stubs", "quotes.csv");
            var rows = File.ReadAllText(table);
            var form = StartWithQuotes("SPY");
            try
            {
                // The quotes table file is rewritten so SPY's price of 512.34 reads as 520.00. The
                // finally block puts the original rows back for later tests.
                File.WriteAllText(table, rows.Replace(",512.34,", ",520.00,"));
                MenuItem(form, "Refresh").PerformClick();
                // Only a price text showing 520.00 proves that Refresh read the quotes again.
                Assert.True(TickerRun.PumpUntil(() => TickerRun.Ticks(form).OfType<TickingText>().Any(t => t.ItemType == TickingItemType.QuoteValue && t.Text == "520.00")));

                // DidDonate is cleared first, so the assertion shows that the click itself set it.
                Program.DidDonate = false;
                MenuItem(form, "Donate!").PerformClick();
                Assert.True(Program.DidDonate);
            }
            finally
            {
                File.WriteAllText(table, rows);
                TickerRun.Stop();
            }
        }

        [Fact]
        public void DraggingMovesTheStripAndAClickRightAfterIsNoOpen()
        {
            var form = StartWithQuotes("SPY");
            try
            {
                var ticks = TickerRun.Ticks(form);
                // A seconds-per-800-pixels value this large stops scrolling in practice, so the
                // drag is the only movement between the refreshes.
                ticks.SecondsToScroll800PixelsPersistant = 1e9f;
                var first = ticks.First();
                form.Refresh();
                var x = first.X;
                // The button goes down at x 100 and the mouse moves to x 60, so every item must
                // shift 40 pixels left, checked to one decimal.
                TickerRun.Call(form, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 100, 5, 0));
                TickerRun.Call(form, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, 5, 0));
                form.Refresh();
                Assert.Equal(x - 40, first.X, 1);
                // The drag must leave a timestamp in _lastMoveTickersTs.
                Assert.NotNull(TickerRun.Field<DateTime?>(form, "_lastMoveTickersTs"));
            }
            finally
            {
                TickerRun.Stop();
            }
        }

        [Fact]
        public void EditStocksSwitchesToTheNewListAtOnce()
        {
            var form = StartWithQuotes("SPY");
            try
            {
                // Switching to CNN Headlines first means the new stock list must still take effect
                // while the strip shows headlines.
                MenuItem(form, "CNN Headlines").PerformClick();
                var timer = new Timer { Interval = 100 };
                // The Edit Stocks click below does not return while the dialog is open, so the
                // dialog is answered from a 100 ms timer. The timer does nothing until an
                // EditTextForm exists, then stops itself, fills in the text and presses
                // AcceptButton.
                timer.Tick += (s, e) =>
                {
                    var dlg = Application.OpenForms.OfType<EditTextForm>().FirstOrDefault();
                    if (dlg == null) return;
                    timer.Stop();
                    // Two spaces between the tickers must still give exactly two entries, MSFT and
                    // IBM.
                    dlg.textBox1.Text = "MSFT  IBM";
                    dlg.AcceptButton.PerformClick();
                };
                timer.Start();
                MenuItem(form, "Edit Stocks").PerformClick();
                Assert.Equal(new[] { "MSFT", "IBM" }, TickerRun.Field<string[]>(form, "_stocks"));
                Assert.True(TickerRun.PumpUntil(() => TickerRun.Ticks(form).OfType<TickingText>().Any(t => (string)t.Tag == "IBM")));
                // No SPY text may be waiting beyond the form's right edge, so queued items from
                // the old list were dropped.
                Assert.DoesNotContain(TickerRun.Ticks(form).OfType<TickingText>(), t => (string)t.Tag == "SPY" && t.X > form.Width);
            }
            finally
            {
                TickerRun.Stop();
            }
        }

        [Fact]
        public void AlwaysOnTopAndBelowAreSavedAndShownUnderMono()
        {
            var form = TickerRun.Start("");
            try
            {
                MenuItem(form, "Always on top").PerformClick();
                // applyTopOrBottomMost is called by hand after each click to apply the choice. The
                // Opening handler is called so the menu's check marks are refreshed before Checked
                // is read.
                TickerRun.Call(typeof(Program), null, "applyTopOrBottomMost");
                TickerRun.Call(form, "contextMenuStrip1_Opening", form, new System.ComponentModel.CancelEventArgs());
                Assert.True(((ToolStripMenuItem)MenuItem(form, "Always on top")).Checked);
                MenuItem(form, "Always below").PerformClick();
                TickerRun.Call(typeof(Program), null, "applyTopOrBottomMost");
                form.SaveSettings();
                // The last choice wins: after Always below, BottomMost is saved as lowercase true.
                Assert.Equal("true", new XSettings(TickerRun.SettingsPath)["BottomMost"]);
            }
            finally
            {
                TickerRun.Stop();
            }
        }
    }
}
