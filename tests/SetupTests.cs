/*
 * Exercises the setup dialog end to end. OpenSetup shows the dialog and expects no strip to be
 * open while it is up; the test then edits controls and clicks OK or Cancel. Rebuild does what the
 * main loop does on Program.Reset: it closes the forms, clears Reset and calls loadForms again.
 * The first pass adds a navy top line and sets the font size to 10. The second removes a line and
 * cancels, and the settings file must stay exactly as it was.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ticker;
using Xunit;

namespace tests
{
    public class SetupTests
    {
        static TickerSetupForm OpenSetup()
        {
            Program.ShowSetupDialog();
            Assert.Empty(Program.AllScrollers);
            return Application.OpenForms.OfType<TickerSetupForm>().Single();
        }

        /// <summary>
        /// The main loop's answer to Reset.
        /// </summary>
        static void Rebuild()
        {
            // Rebuild is only valid after the dialog has asked for a reset, so a dialog that did
            // not set Reset fails here.
            Assert.True(Program.Reset);
            // Forms are cleaned up before loadForms runs, so the rebuilt strips do not sit beside
            // the old ones.
            Program.CleanupForms();
            Program.Reset = false;
            TickerRun.Call(typeof(Program), null, "loadForms");
        }

        [Fact]
        public void OkWritesTheNewLineAndFontThatTheStripsThenRead()
        {
            TickerRun.Start("<stocksList>SPY</stocksList>");
            try
            {
                var dlg = OpenSetup();
                dlg.addLineButton.PerformClick();
                dlg.topEdgeRadio.Checked = true;
                dlg.backColorCombo.SelectedItem = KnownColor.Navy;
                dlg.fontSizeUpDown.Value = 10;
                dlg.okButton.PerformClick();
                Rebuild();
                // topEdgeRadio makes the added line a top line, placed at the top of the primary
                // screen's working area.
                var top = Assert.Single(Program.TopLines);
                Assert.Equal(Color.Navy.ToArgb(), top.BackColor.ToArgb());
                Assert.Equal(Screen.PrimaryScreen.WorkingArea.Top, top.DesiredFormBounds.Top);
                Assert.All(Program.AllScrollers, f => Assert.Equal(10f, f.Font.Size));
                // Two strips: the default line and the added top line.
                Assert.Equal(2, Program.AllScrollers.Count());

                // Cancel leaves the settings as they were, even with a line removed in the dialog.
                dlg = OpenSetup();
                var saved = File.ReadAllText(TickerRun.SettingsPath);
                // The second listed line is removed in the dialog. Cancelling must then discard
                // that removal, both in the file and in the rebuilt strips.
                dlg.linesListBox.SelectedIndex = 1;
                dlg.removeLineButton.PerformClick();
                dlg.cancelButton.PerformClick();
                Rebuild();
                Assert.Equal(saved, File.ReadAllText(TickerRun.SettingsPath));
                Assert.Equal(2, Program.AllScrollers.Count());
            }
            finally
            {
                TickerRun.Stop();
            }
        }
    }
}
