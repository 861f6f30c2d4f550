/*
 * Runs pageDn.exe under mono as a separate process for VOD.L. Its settings file in My Documents
 * sets the PageDn timeout to 1500 ms. The test checks that the process exits with code 0, no
 * sooner than that timeout and within 30 seconds, and that no VOD.L.html is written.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace tests
{
    public class PageDnTests
    {
        /// <summary>
        /// The browser has no engine under Mono: pageDn waits its PageDn/timeout and writes
        /// nothing.
        /// </summary>
        [Fact]
        public void PageDnWaitsItsTimeoutAndEnds()
        {
            var docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // The file is written before the process starts because the child reads its settings
            // from the same My Documents folder. It replaces whatever settings an earlier test
            // left there.
            File.WriteAllText(Path.Combine(docs, "stocksTicker options.xml"), "<settings><PageDn><timeout>1500</timeout></PageDn></settings>");
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "pageDn.exe");
            var sw = Stopwatch.StartNew();
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" VOD.L") { UseShellExecute = false }))
            {
                Assert.True(p.WaitForExit(30000));
                Assert.Equal(0, p.ExitCode);
            }
            // The lower bound of 1500 is the timeout written above, so an earlier exit would mean
            // the wait was skipped.
            Assert.InRange(sw.ElapsedMilliseconds, 1500, 30000);
            Assert.False(File.Exists(Path.Combine(docs, "VOD.L.html")));
        }
    }
}
