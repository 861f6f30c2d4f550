/*
 * Tests TickingList without a form, drawing on a bitmap's Graphics. The first test shows that the
 * saved speed and the shown speed are separate: Faster and Slower(false) change both, Slower(true)
 * changes only the shown one, and SetSpeed with false sets the shown one back. The second test
 * adds two texts, draws twice with a pause to see them scroll left, then drags them with Move. It
 * checks that items leave at the left edge and that pending items are dropped.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using ticker;
using Xunit;

namespace tests
{
    public class TickingListTests
    {
        [Fact]
        public void HoverSlowDownLeavesTheSavedSpeed()
        {
            // The speed is in seconds per 800 pixels, so after Faster the saved value must be
            // below 20.
            var list = new TickingList { SecondsToScroll800PixelsPersistant = 20 };
            list.Faster();
            var faster = list.SecondsToScroll800PixelsPersistant;
            Assert.True(faster < 20);
            Assert.Equal(faster, list.SecondsToScroll800Pixels);
            list.Slower(true);
            list.Slower(true);
            Assert.True(list.SecondsToScroll800Pixels > faster);
            Assert.Equal(faster, list.SecondsToScroll800PixelsPersistant);
            // SetSpeed with false restores the shown speed without touching the saved one.
            list.SetSpeed(faster, false);
            Assert.Equal(faster, list.SecondsToScroll800Pixels);
            list.Slower(false);
            Assert.True(list.SecondsToScroll800PixelsPersistant > faster);
            Assert.Equal(list.SecondsToScroll800PixelsPersistant, list.SecondsToScroll800Pixels);
        }

        [Fact]
        public void ItemsScrollLeftAreDraggedAndLeaveAtTheLeftEdge()
        {
            using (var bmp = new Bitmap(300, 20))
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 8))
            {
                // With TickingWidth at 300, new items start at x 300, the right edge.
                var list = new TickingList { TickingWidth = 300, SecondsToScroll800PixelsPersistant = 8 };
                Assert.True(list.ExpectMore);
                var first = new TickingText("first item", Brushes.White, font, 2);
                var second = new TickingText("second item", Brushes.White, font, 2);
                list.Add(g, first);
                list.Add(g, second);
                Assert.Equal(300, first.X);
                // Items queue back to back: the second starts where the first ends.
                Assert.Equal(300 + first.Width, second.X);
                // Nothing is at x 10 yet, because both items start beyond the right edge.
                Assert.Null(list.GetDrawableAt(10, 5));

                list.Draw(g);
                Thread.Sleep(200);
                list.Draw(g);
                // At 8 seconds per 800 pixels the speed is 100 pixels per second, so 200 ms moves
                // about 20 pixels. The range from 270 to 295 allows for timing.
                Assert.InRange(first.X, 270, 295);
                Assert.Same(first, list.GetDrawableAt((int)first.X + 2, 5));

                // A drag moves every item by the mouse's move, and pending items are dropped.
                list.SecondsToScroll800PixelsPersistant = 1e9f;
                // Dragging 250 pixels left from about 270 to 295 puts the first item at about 20
                // to 45, and the second still follows it directly.
                list.Move(-250);
                list.Draw(g);
                Assert.InRange(first.X, 20, 45);
                Assert.Equal(first.X + first.Width, second.X, 3);
                // Another 200 pixels left pushes the first item past the left edge, so it is
                // removed, and ExpectMore stays true so more items can be added.
                list.Move(-200);
                list.Draw(g);
                Assert.DoesNotContain(first, list);
                Assert.True(list.ExpectMore);
                // Moving 400 pixels right sends the remaining item back beyond the right edge,
                // where TrimPending drops it as pending and leaves the list empty.
                list.Move(400);
                list.TrimPending();
                Assert.Empty(list);
            }
        }
    }
}
