namespace ticker
{
    partial class ScrollerForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem stocksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cNNHeadlinesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem foxnewsHeadlinesToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fasterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem slowerToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem refreshToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editStocksToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem miRandomAll;
        private System.Windows.Forms.ToolStripMenuItem miRandomPlusStocks;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.ToolStripMenuItem alwaysOnTopToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem alwaysBelowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem checkLatestVersionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem donateToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem allFeedsInOrderToolStripMenuItem;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.refreshToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editStocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.stocksToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cNNHeadlinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.foxnewsHeadlinesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miRandomAll = new System.Windows.Forms.ToolStripMenuItem();
            this.miRandomPlusStocks = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.fasterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.slowerToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.alwaysOnTopToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.alwaysBelowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.checkLatestVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.donateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripSeparator();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.allFeedsInOrderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 13;
            this.timer1.Tick += new System.EventHandler(this.callTimerTickForAllForms);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripMenuItem,
            this.setupToolStripMenuItem,
            this.editStocksToolStripMenuItem,
            this.toolStripMenuItem3,
            this.stocksToolStripMenuItem,
            this.cNNHeadlinesToolStripMenuItem,
            this.foxnewsHeadlinesToolStripMenuItem,
            this.toolStripMenuItem1,
            this.miRandomAll,
            this.miRandomPlusStocks,
            this.allFeedsInOrderToolStripMenuItem,
            this.toolStripMenuItem4,
            this.fasterToolStripMenuItem,
            this.slowerToolStripMenuItem,
            this.toolStripMenuItem2,
            this.alwaysOnTopToolStripMenuItem,
            this.alwaysBelowToolStripMenuItem,
            this.toolStripSeparator1,
            this.checkLatestVersionToolStripMenuItem,
            this.donateToolStripMenuItem,
            this.toolStripMenuItem5,
            this.quitToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(263, 414);
            this.contextMenuStrip1.Closing += new System.Windows.Forms.ToolStripDropDownClosingEventHandler(this.contextMenuStrip1_Closing);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // refreshToolStripMenuItem
            // 
            this.refreshToolStripMenuItem.Image = global::ticker.Properties.Resources.rss24;
            this.refreshToolStripMenuItem.Name = "refreshToolStripMenuItem";
            this.refreshToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.refreshToolStripMenuItem.Text = "Refresh";
            this.refreshToolStripMenuItem.Click += new System.EventHandler(this.refreshToolStripMenuItem_Click);
            // 
            // setupToolStripMenuItem
            // 
            this.setupToolStripMenuItem.Name = "setupToolStripMenuItem";
            this.setupToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.setupToolStripMenuItem.Text = "Setup";
            this.setupToolStripMenuItem.Click += new System.EventHandler(this.setupToolStripMenuItem_Click);
            // 
            // editStocksToolStripMenuItem
            // 
            this.editStocksToolStripMenuItem.Name = "editStocksToolStripMenuItem";
            this.editStocksToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.editStocksToolStripMenuItem.Text = "Edit Stocks";
            this.editStocksToolStripMenuItem.Visible = false;
            this.editStocksToolStripMenuItem.Click += new System.EventHandler(this.editStocksToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(259, 6);
            // 
            // stocksToolStripMenuItem
            // 
            this.stocksToolStripMenuItem.Name = "stocksToolStripMenuItem";
            this.stocksToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.stocksToolStripMenuItem.Text = "Stocks";
            this.stocksToolStripMenuItem.Click += new System.EventHandler(this.stocksToolStripMenuItem_Click);
            // 
            // cNNHeadlinesToolStripMenuItem
            // 
            this.cNNHeadlinesToolStripMenuItem.Image = global::ticker.Properties.Resources.cnn_tiny;
            this.cNNHeadlinesToolStripMenuItem.Name = "cNNHeadlinesToolStripMenuItem";
            this.cNNHeadlinesToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.cNNHeadlinesToolStripMenuItem.Text = "CNN Headlines";
            this.cNNHeadlinesToolStripMenuItem.Click += new System.EventHandler(this.cNNHeadlinesToolStripMenuItem_Click);
            // 
            // foxnewsHeadlinesToolStripMenuItem
            // 
            this.foxnewsHeadlinesToolStripMenuItem.Image = global::ticker.Properties.Resources.fnc_tiny;
            this.foxnewsHeadlinesToolStripMenuItem.Name = "foxnewsHeadlinesToolStripMenuItem";
            this.foxnewsHeadlinesToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.foxnewsHeadlinesToolStripMenuItem.Text = "Foxnews Headlines";
            this.foxnewsHeadlinesToolStripMenuItem.Click += new System.EventHandler(this.foxnewsHeadlinesToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(259, 6);
            // 
            // miRandomAll
            // 
            this.miRandomAll.Name = "miRandomAll";
            this.miRandomAll.Size = new System.Drawing.Size(262, 22);
            this.miRandomAll.Text = "Random All Feeds";
            this.miRandomAll.Click += new System.EventHandler(this.miRandomAll_Click);
            // 
            // miRandomPlusStocks
            // 
            this.miRandomPlusStocks.Name = "miRandomPlusStocks";
            this.miRandomPlusStocks.Size = new System.Drawing.Size(262, 22);
            this.miRandomPlusStocks.Text = "Randon Stocks Headlines+All Feeds";
            this.miRandomPlusStocks.Click += new System.EventHandler(this.miRandomPlusStocks_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(259, 6);
            // 
            // fasterToolStripMenuItem
            // 
            this.fasterToolStripMenuItem.Name = "fasterToolStripMenuItem";
            this.fasterToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.fasterToolStripMenuItem.Text = "Faster";
            this.fasterToolStripMenuItem.Click += new System.EventHandler(this.fasterToolStripMenuItem_Click);
            // 
            // slowerToolStripMenuItem
            // 
            this.slowerToolStripMenuItem.Name = "slowerToolStripMenuItem";
            this.slowerToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.slowerToolStripMenuItem.Text = "Slower";
            this.slowerToolStripMenuItem.Click += new System.EventHandler(this.slowerToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(259, 6);
            // 
            // alwaysOnTopToolStripMenuItem
            // 
            this.alwaysOnTopToolStripMenuItem.Name = "alwaysOnTopToolStripMenuItem";
            this.alwaysOnTopToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.alwaysOnTopToolStripMenuItem.Text = "Always on top";
            this.alwaysOnTopToolStripMenuItem.Click += new System.EventHandler(this.alwaysOnTopToolStripMenuItem_Click);
            // 
            // alwaysBelowToolStripMenuItem
            // 
            this.alwaysBelowToolStripMenuItem.Name = "alwaysBelowToolStripMenuItem";
            this.alwaysBelowToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.alwaysBelowToolStripMenuItem.Text = "Always below";
            this.alwaysBelowToolStripMenuItem.Click += new System.EventHandler(this.alwaysBelowToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(259, 6);
            // 
            // checkLatestVersionToolStripMenuItem
            // 
            this.checkLatestVersionToolStripMenuItem.Name = "checkLatestVersionToolStripMenuItem";
            this.checkLatestVersionToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.checkLatestVersionToolStripMenuItem.Text = "Check Latest Version";
            this.checkLatestVersionToolStripMenuItem.Click += new System.EventHandler(this.checkLatestVersionToolStripMenuItem_Click);
            // 
            // donateToolStripMenuItem
            // 
            this.donateToolStripMenuItem.Name = "donateToolStripMenuItem";
            this.donateToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.donateToolStripMenuItem.Text = "Donate!";
            this.donateToolStripMenuItem.Click += new System.EventHandler(this.donateToolStripMenuItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(259, 6);
            // 
            // quitToolStripMenuItem
            // 
            this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
            this.quitToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.quitToolStripMenuItem.Text = "Quit";
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // toolTip1
            // 
            this.toolTip1.Active = false;
            this.toolTip1.AutomaticDelay = 200;
            this.toolTip1.AutoPopDelay = 1000000;
            this.toolTip1.InitialDelay = 1;
            this.toolTip1.IsBalloon = true;
            this.toolTip1.ReshowDelay = 1;
            this.toolTip1.ShowAlways = true;
            this.toolTip1.ToolTipTitle = "Stocks Ticker";
            // 
            // allFeedsInOrderToolStripMenuItem
            // 
            this.allFeedsInOrderToolStripMenuItem.Name = "allFeedsInOrderToolStripMenuItem";
            this.allFeedsInOrderToolStripMenuItem.Size = new System.Drawing.Size(262, 22);
            this.allFeedsInOrderToolStripMenuItem.Text = "All Feeds In Order";
            this.allFeedsInOrderToolStripMenuItem.Click += new System.EventHandler(this.allFeedsInOrderToolStripMenuItem_Click);
            // 
            // ScrollerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(541, 74);
            this.ContextMenuStrip = this.contextMenuStrip1;
            this.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.Name = "ScrollerForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Stocks Ticker";
            this.toolTip1.SetToolTip(this, "Hover over a stockl for recent headlines");
            this.Load += new System.EventHandler(this.Form1_Load);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Form1_Paint);
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
