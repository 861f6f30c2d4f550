/*
 * Checks where loadForms places strips from ExtraLine settings, and how startup copes with
 * settings it cannot use. The first test lays out a bottom default line, an ordered top line, an
 * ExtraLine with no placement and a custom-positioned line, and compares each DesiredFormBounds
 * with the primary screen. The second test first loads, in process, a file whose root is not
 * settings. It then starts ticker.exe under mono with HOME set below a temporary file, and checks
 * that the settings beside the exe stay there and the process keeps running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ticker;
using Xunit;

namespace tests
{
    public class StartTests
    {
        [Fact]
        public void EachLineIsPlacedWhereTheSettingsSay()
        {
            var main = TickerRun.Start(
                "<ExtraLine><IsOrdered>True</IsOrdered><IsTopLine>True</IsTopLine><AtLineCount>1</AtLineCount></ExtraLine>" +
                "<ExtraLine></ExtraLine>" +
                "<ExtraLine><IsOrdered>False</IsOrdered><CustomPosition>True</CustomPosition><DesiredFormBounds>10,20,500,36</DesiredFormBounds></ExtraLine>");
            try
            {
                var area = Screen.PrimaryScreen.WorkingArea;
                var h = main.DesiredFormBounds.Height;
                // The default line spans the screen's full Bounds width but sits on the working
                // area's bottom, one strip height h above it.
                Assert.Equal(new System.Drawing.Rectangle(Screen.PrimaryScreen.Bounds.Left, area.Bottom - h, Screen.PrimaryScreen.Bounds.Width, h), main.DesiredFormBounds);
                var top = Assert.Single(Program.TopLines);
                // The top line with AtLineCount 1 sits one strip height below the working area's
                // top, at area.Top + h.
                Assert.Equal(area.Top + h, top.DesiredFormBounds.Top);
                // The line with no placement takes the next free slot on the default line's edge.
                Assert.Equal(2, Program.BottomLines.Count);
                // For example, with a 20-pixel strip the second bottom line's top is 40 pixels
                // above the working area's bottom.
                Assert.Equal(area.Bottom - 2 * h, Program.BottomLines[1].DesiredFormBounds.Top);
                var custom = Assert.Single(Program.CustomPositioned);
                // DesiredFormBounds 10,20,500,36 is read as left, top, right and bottom, which is
                // why FromLTRB is used to compare it.
                Assert.Equal(System.Drawing.Rectangle.FromLTRB(10, 20, 500, 36), custom.DesiredFormBounds);
                // Four strips: the default line and each of the three ExtraLine entries.
                Assert.Equal(4, Program.AllScrollers.Count());
            }
            finally
            {
                TickerRun.Stop();
            }
        }

        [Fact]
        public void SettingsThatCannotBeUsedOrMovedStopNothingAndStay()
        {
            // A file whose root is not "settings" starts the default line.
            File.WriteAllText(TickerRun.SettingsPath, "<config><stocksList>IBM</stocksList></config>");
            Program.SettingsFilePath = TickerRun.SettingsPath;
            try
            {
                TickerRun.Call(typeof(Program), null, "loadForms");
                // The only strip is the DefaultScroller, so the unusable root was ignored without
                // stopping startup.
                Assert.Same(Program.DefaultScroller, Assert.Single(Program.AllScrollers));
            }
            finally
            {
                TickerRun.Stop();
            }

            // The settings beside the exe stay there when My Documents cannot take them.
            var bin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin");
            var beside = Path.Combine(bin, "stocksTicker options.xml");
            File.WriteAllText(beside, "<settings><stocksList>IBM</stocksList></settings>");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "ticker.exe") + "\"") { UseShellExecute = false };
            // HOME points below a file, so no folder can be created there and the settings cannot
            // be moved into My Documents.
            start.EnvironmentVariables["HOME"] = Path.Combine(Path.GetTempFileName(), "home");
            using (var p = Process.Start(start))
            {
                try
                {
                    // Polls up to 50 times at 100 ms, about five seconds, and stops early if the
                    // file disappears.
                    for (var i = 0; i < 50 && File.Exists(beside); i++)
                        Thread.Sleep(100);
                    Assert.True(File.Exists(beside));
                    // The process must still be running, which shows the failed move did not stop
                    // it.
                    Assert.False(p.HasExited);
                }
                finally
                {
                    // Kills the process if it is still running and removes the settings file it
                    // was given, so later runs do not pick them up.
                    if (!p.HasExited)
                        p.Kill();
                    File.Delete(beside);
                }
            }
        }
    }
}
