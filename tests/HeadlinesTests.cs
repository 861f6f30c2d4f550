/*
 * Drives the headline side of the strip: a strip is started from a settings body, a context-menu
 * item is clicked, and the test pumps messages until the feed's posts or ticking texts appear,
 * then checks which posts were kept. Titles gathers headlines from two places, the form's private
 * post list and the texts already ticking, so a title counts whether it is still queued or already
 * on screen. Each strip test ends in TickerRun.Stop inside a finally, so the next test starts with
 * no forms. The other tests call BlogPost and SimpleRSS directly, without a strip.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using ticker;
using Xunit;

namespace tests
{
    public class HeadlinesTests
    {
        static IEnumerable<string> Titles(ScrollerForm form)
        {
            List<BlogPost> posts;
            // The copy is taken inside lock (form), so the query below runs on a snapshot rather
            // than the live field. A null field gives an empty list, so the query never sees null.
            lock (form)
                posts = TickerRun.Field<List<BlogPost>>(form, "_rssItems")?.ToList() ?? new List<BlogPost>();
            return posts.Select(p => p.Title).Concat(TickerRun.Ticks(form).OfType<TickingText>().Select(t => t.Text));
        }

        [Fact]
        public void CnnHeadlinesTickWithoutOldPosts()
        {
            var form = TickerRun.Start("<maxDaysOld>5</maxDaysOld>");
            try
            {
                form.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().First(i => i.Text == "CNN Headlines").PerformClick();
                // The test waits until a TickingImage is ticking, and only then reads _rssItems.
                Assert.True(TickerRun.PumpUntil(() => TickerRun.Ticks(form).OfType<TickingImage>().Any()));
                var posts = TickerRun.Field<List<BlogPost>>(form, "_rssItems");
                // maxDaysOld is 5, so older posts must be dropped. That leaves three posts, none
                // of whose titles starts with "Old story".
                Assert.Equal(3, posts.Count);
                Assert.DoesNotContain(posts, p => p.Title.StartsWith("Old story"));
                Assert.Equal("https://edition.cnn.com/weather/storm", posts[0].Url);
                // At least one ticking text must carry one of the kept posts as its Tag, which
                // ties the strip's texts back to _rssItems.
                Assert.Contains(TickerRun.Ticks(form).OfType<TickingText>(), t => t.Tag is BlogPost && posts.Contains((BlogPost)t.Tag));
            }
            finally
            {
                TickerRun.Stop();
            }
        }

        [Fact]
        public void TipTextWrapsAWordTooLongForALineAfterAWrap()
        {
            // The URL is 78 characters with no space in it (38 plus 40 x's), so it cannot fit on
            // one tip line.
            var url = "https://edition.cnn.com/weather/storm/" + new string('x', 40);
            var tip = BlogPost.PostToTip("Read more about the storm and the cleanup on the coast at " + url + " and after it.");
            // CR and LF are removed, and the URL followed by its trailing words must then appear
            // unchanged. This shows the wrap cut no character from the long word and kept the
            // spaces around it.
            Assert.Contains(url + " and after it.", tip.Replace("\r", "").Replace("\n", ""));
        }

        [Fact]
        public void FeedWithNoPostsGivesNullAndAMissingFeedThrows()
        {
            // A fresh settings object over an empty temporary file is installed first, so these
            // calls run with no settings left by an earlier test.
            Program.ApplicationSetup = new XSettings(Path.GetTempFileName());
            // A feed that answers with no posts gives a null Posts, not an empty list. A feed URL
            // that cannot be fetched throws WebException from the constructor.
            Assert.Null(new SimpleRSS("https://feeds.finance.yahoo.com/rss/2.0/headline?s=ZZZ&region=US&lang=en-US").Posts);
            Assert.Throws<WebException>(() => new SimpleRSS("http://rss.cnn.com/rss/no_such_feed.rss", 5));
        }

        [Fact]
        public void MixedFeedsReadCustomAndStockFeedsWithoutTheHiddenDefaults()
        {
            // HideDefaultFeeds hides the built-in feeds such as CNN Headlines. The submenu entry
            // adds one custom feed, Example, under Markets, beside the SPY stock feed.
            var form = TickerRun.Start("<HideDefaultFeeds>true</HideDefaultFeeds><stocksList>SPY</stocksList>" +
                                       "<feed isSubmenu=\"true\"><name>Markets</name><feed><name>Example</name><url>http://feeds.example.com/markets.rss</url></feed></feed>");
            try
            {
                var item = form.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().First(i => i.Text == "Randon Stocks Headlines+All Feeds");
                Assert.False(form.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().First(i => i.Text == "CNN Headlines").Visible);
                item.PerformClick();
                var expected = new[] { "Central bank holds rates steady", "Oil slips as inventories rise", "S&P 500 ends week at record high", "Fund flows into large-cap ETFs accelerate" };
                // The expected titles come from both the custom feed and the SPY headlines. Titles
                // is evaluated again on each pump, so queued and ticking titles both count.
                Assert.True(TickerRun.PumpUntil(() => expected.All(Titles(form).Contains)));
                // A title starting with Storm or Lawmakers would show that a hidden default feed
                // was read anyway.
                Assert.DoesNotContain(Titles(form), t => t.StartsWith("Storm") || t.StartsWith("Lawmakers"));
            }
            finally
            {
                TickerRun.Stop();
            }
        }
    }
}
