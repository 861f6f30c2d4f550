using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace ticker
{
    /// <summary>
    /// Edits the lines (the settings root and each ExtraLine section) and the font of all lines.
    /// Nothing is written until OK; closing either way makes the main loop rebuild the strips.
    /// </summary>
    public partial class TickerSetupForm : Form
    {
        /// <summary>
        /// One line as edited. Section is null for a line added here; a placement or a colour is
        /// written only once the user has changed it.
        /// </summary>
        private class Line
        {
            public XSettings Section;
            public bool Placed;
            public bool IsTopLine;
            public int AtLineCount;
            public KnownColor BackColor, RssTextColor, StockNameColor;
            public bool BackColorSet, RssTextColorSet, StockNameColorSet;
        }

        private readonly List<Line> _lines = new List<Line>();
        private readonly List<XSettings> _removed = new List<XSettings>();
        private bool _showingLine;

        public TickerSetupForm()
        {
            InitializeComponent();
            var setup = Program.ApplicationSetup;
            // Index 0 is always the settings root; the list labels and the remove guard rely on it
            // never moving.
            _lines.Add(lineOf(setup));
            _lines.AddRange(setup.Sections("ExtraLine").Select(lineOf));
            foreach (var combo in new[] { backColorCombo, rssTextColorCombo, stockNameColorCombo })
                combo.Items.AddRange(ExtendColor.NonSystemKnownColors.Cast<object>().ToArray());
            fontNameCombo.Items.AddRange(FontFamily.Families.Select(f => (object)f.Name).ToArray());
            var fontName = "Arial";
            var fontSize = 8.25m;
            var bold = true;
            if (setup.HasSection("font"))
            {
                var fs = setup.GetSection("font");
                fontName = fs.GetAttribute("name") ?? fontName;
                // A size that fails to parse leaves 0, which the clamp below raises to 6.
                decimal.TryParse(fs.GetAttribute("size"), NumberStyles.Number, CultureInfo.InvariantCulture, out fontSize);
                // A bold attribute that fails to parse, or is absent, leaves bold false, not the
                // default true.
                bool.TryParse(fs.GetAttribute("bold"), out bold);
            }
            fontNameCombo.Text = fontName;
            // Clamped into 6..72, since setting Value outside the control's range throws.
            fontSizeUpDown.Value = Math.Max(fontSizeUpDown.Minimum, Math.Min(fontSizeUpDown.Maximum, fontSize));
            boldCheckBox.Checked = bold;
            fillLinesList();
            linesListBox.SelectedIndex = 0;
        }

        private static Line lineOf(XSettings section)
        {
            return new Line
            {
                Section = section,
                IsTopLine = section.GetValue("IsTopLine", false),
                AtLineCount = section.GetValue("AtLineCount", 0),
                BackColor = section.GetValue("BackColor", Color.Black).ClosestKnownColor(),
                RssTextColor = section.GetValue("RssTextColor", Color.Yellow).ClosestKnownColor(),
                StockNameColor = section.GetValue("StockNameColor", Color.LightGray).ClosestKnownColor()
            };
        }

        private void fillLinesList()
        {
            linesListBox.Items.Clear();
            for (int i = 0; i < _lines.Count; i++)
                linesListBox.Items.Add(i == 0 ? "Default line" : "Line " + (i + 1));
        }

        private Line SelectedLine
        {
            get { return linesListBox.SelectedIndex < 0 ? null : _lines[linesListBox.SelectedIndex]; }
        }

        private void linesListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            var line = SelectedLine;
            removeLineButton.Enabled = linesListBox.SelectedIndex > 0;
            if (line == null)
                return;
            // The flag keeps the change handlers from marking a line placed or coloured just
            // because it is shown.
            _showingLine = true;
            topEdgeRadio.Checked = line.IsTopLine;
            bottomEdgeRadio.Checked = !line.IsTopLine;
            // A negative slot shows as 0, and one above the control's maximum as that maximum.
            slotUpDown.Value = Math.Min(slotUpDown.Maximum, Math.Max(0, line.AtLineCount));
            backColorCombo.SelectedItem = line.BackColor;
            rssTextColorCombo.SelectedItem = line.RssTextColor;
            stockNameColorCombo.SelectedItem = line.StockNameColor;
            _showingLine = false;
        }

        private void addLineButton_Click(object sender, EventArgs e)
        {
            _lines.Add(new Line { BackColor = KnownColor.Black, RssTextColor = KnownColor.Yellow, StockNameColor = KnownColor.LightGray });
            fillLinesList();
            linesListBox.SelectedIndex = _lines.Count - 1;
        }

        private void removeLineButton_Click(object sender, EventArgs e)
        {
            var index = linesListBox.SelectedIndex;
            if (index <= 0)
                return;
            // Only lines read from the settings have a section to delete on OK.
            if (_lines[index].Section != null)
                _removed.Add(_lines[index].Section);
            _lines.RemoveAt(index);
            fillLinesList();
            // index is at least 1 here, so the previous line always exists.
            linesListBox.SelectedIndex = index - 1;
        }

        private void placement_Changed(object sender, EventArgs e)
        {
            var line = SelectedLine;
            if (_showingLine || line == null)
                return;
            line.Placed = true;
            // Edge and slot are both read from the controls, so whichever one fired, the line
            // takes all three values.
            line.IsTopLine = topEdgeRadio.Checked;
            line.AtLineCount = (int)slotUpDown.Value;
        }

        private void color_Changed(object sender, EventArgs e)
        {
            var line = SelectedLine;
            var combo = (ComboBox)sender;
            // A colour counts only when the user picks it; a cleared selection changes nothing.
            if (_showingLine || line == null || combo.SelectedItem == null)
                return;
            var color = (KnownColor)combo.SelectedItem;
            if (combo == backColorCombo)
            {
                line.BackColor = color;
                line.BackColorSet = true;
            }
            else if (combo == rssTextColorCombo)
            {
                line.RssTextColor = color;
                line.RssTextColorSet = true;
            }
            else
            {
                line.StockNameColor = color;
                line.StockNameColorSet = true;
            }
        }

        /// <summary>
        /// Writes the lines and the font into the application settings and saves them.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            var setup = Program.ApplicationSetup;
            // Removed sections are dropped from the settings before the remaining lines are
            // written.
            foreach (var section in _removed)
                section.docEl.Remove();
            foreach (var line in _lines)
            {
                // A line added in this form gets a fresh ExtraLine section; the root line always
                // has its own.
                var section = line.Section ?? setup.CreateSection("ExtraLine");
                if (line.Placed)
                {
                    // A placed line is marked ordered; an unplaced line keeps whatever placement
                    // it had.
                    section["IsOrdered"] = true.ToString();
                    section["IsTopLine"] = line.IsTopLine.ToString();
                    section["AtLineCount"] = line.AtLineCount.ToString();
                }
                if (line.BackColorSet)
                    section.PutValue("BackColor", Color.FromKnownColor(line.BackColor));
                if (line.RssTextColorSet)
                    section.PutValue("RssTextColor", Color.FromKnownColor(line.RssTextColor));
                if (line.StockNameColorSet)
                    section.PutValue("StockNameColor", Color.FromKnownColor(line.StockNameColor));
            }
            var fo = setup.GetOrCreateSection("font");
            fo.Attributes["name"] = fontNameCombo.Text;
            // Written invariant to match the invariant read in the constructor: 8.25 is stored as
            // "8.25".
            fo.Attributes["size"] = ((float)fontSizeUpDown.Value).ToString(CultureInfo.InvariantCulture);
            fo.Attributes["bold"] = boldCheckBox.Checked.ToString();
            setup.Save();
            Close();
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
