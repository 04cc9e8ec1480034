namespace IISConfigHelper
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.treeView = new System.Windows.Forms.TreeView();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.webAppList = new IISConfigHelper.WebApplicationListView();
            this.labelSettings = new System.Windows.Forms.Label();
            this.textSettings = new System.Windows.Forms.TextBox();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.panelIds = new System.Windows.Forms.Panel();
            this.labelStartId = new System.Windows.Forms.Label();
            this.numericStartId = new System.Windows.Forms.NumericUpDown();
            this.labelIds = new System.Windows.Forms.Label();
            this.labelTarget = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webAppList)).BeginInit();
            this.panelButtons.SuspendLayout();
            this.panelIds.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericStartId)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.treeView);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.webAppList);
            this.splitContainer.Panel2.Controls.Add(this.labelSettings);
            this.splitContainer.Panel2.Controls.Add(this.textSettings);
            this.splitContainer.Panel2.Controls.Add(this.panelButtons);
            this.splitContainer.Panel2.Controls.Add(this.panelIds);
            this.splitContainer.Panel2.Controls.Add(this.labelTarget);
            this.splitContainer.Size = new System.Drawing.Size(820, 540);
            this.splitContainer.SplitterDistance = 260;
            this.splitContainer.TabIndex = 0;
            // 
            // treeView
            // 
            this.treeView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView.HideSelection = false;
            this.treeView.ImageIndex = 0;
            this.treeView.ImageList = this.imageList;
            this.treeView.Location = new System.Drawing.Point(0, 0);
            this.treeView.Name = "treeView";
            this.treeView.SelectedImageIndex = 0;
            this.treeView.Size = new System.Drawing.Size(260, 540);
            this.treeView.TabIndex = 0;
            this.treeView.BeforeExpand += new System.Windows.Forms.TreeViewCancelEventHandler(this.treeView_BeforeExpand);
            this.treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView_AfterSelect);
            // 
            // imageList
            // 
            this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // webAppList
            // 
            this.webAppList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webAppList.Location = new System.Drawing.Point(0, 68);
            this.webAppList.Name = "webAppList";
            this.webAppList.Size = new System.Drawing.Size(600, 299);
            this.webAppList.TabIndex = 2;
            this.webAppList.ItemChecked += new System.EventHandler(this.webAppList_ItemChecked);
            // 
            // labelSettings
            // 
            this.labelSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.labelSettings.Location = new System.Drawing.Point(0, 367);
            this.labelSettings.Name = "labelSettings";
            this.labelSettings.Size = new System.Drawing.Size(600, 20);
            this.labelSettings.TabIndex = 3;
            this.labelSettings.Text = "Other settings of the conf file";
            this.labelSettings.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // textSettings
            // 
            this.textSettings.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.textSettings.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            this.textSettings.Location = new System.Drawing.Point(0, 387);
            this.textSettings.Multiline = true;
            this.textSettings.Name = "textSettings";
            this.textSettings.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textSettings.Size = new System.Drawing.Size(600, 140);
            this.textSettings.TabIndex = 4;
            this.textSettings.WordWrap = false;
            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonSave);
            this.panelButtons.Controls.Add(this.buttonRefresh);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Location = new System.Drawing.Point(0, 527);
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(600, 34);
            this.panelButtons.TabIndex = 5;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(6, 5);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(90, 25);
            this.buttonSave.TabIndex = 0;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(102, 5);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(90, 25);
            this.buttonRefresh.TabIndex = 1;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // panelIds
            // 
            this.panelIds.Controls.Add(this.labelStartId);
            this.panelIds.Controls.Add(this.numericStartId);
            this.panelIds.Controls.Add(this.labelIds);
            this.panelIds.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelIds.Location = new System.Drawing.Point(0, 38);
            this.panelIds.Name = "panelIds";
            this.panelIds.Size = new System.Drawing.Size(600, 30);
            this.panelIds.TabIndex = 1;
            // 
            // labelStartId
            // 
            this.labelStartId.Location = new System.Drawing.Point(3, 7);
            this.labelStartId.Name = "labelStartId";
            this.labelStartId.Size = new System.Drawing.Size(55, 18);
            this.labelStartId.TabIndex = 0;
            this.labelStartId.Text = "Start Id";
            // 
            // numericStartId
            // 
            this.numericStartId.Location = new System.Drawing.Point(60, 4);
            this.numericStartId.Maximum = new decimal(new int[] { 32767, 0, 0, 0 });
            this.numericStartId.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericStartId.Name = "numericStartId";
            this.numericStartId.Size = new System.Drawing.Size(70, 20);
            this.numericStartId.TabIndex = 1;
            this.numericStartId.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericStartId.ValueChanged += new System.EventHandler(this.numericStartId_ValueChanged);
            // 
            // labelIds
            // 
            this.labelIds.Location = new System.Drawing.Point(140, 7);
            this.labelIds.Name = "labelIds";
            this.labelIds.Size = new System.Drawing.Size(450, 18);
            this.labelIds.TabIndex = 2;
            // 
            // labelTarget
            // 
            this.labelTarget.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelTarget.Location = new System.Drawing.Point(0, 0);
            this.labelTarget.Name = "labelTarget";
            this.labelTarget.Padding = new System.Windows.Forms.Padding(3);
            this.labelTarget.Size = new System.Drawing.Size(600, 38);
            this.labelTarget.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(820, 540);
            this.Controls.Add(this.splitContainer);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "IIS Config Helper";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            this.splitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webAppList)).EndInit();
            this.panelButtons.ResumeLayout(false);
            this.panelIds.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericStartId)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.SplitContainer splitContainer;
        internal System.Windows.Forms.TreeView treeView;
        private System.Windows.Forms.ImageList imageList;
        internal WebApplicationListView webAppList;
        private System.Windows.Forms.Label labelSettings;
        internal System.Windows.Forms.TextBox textSettings;
        private System.Windows.Forms.Panel panelButtons;
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.Panel panelIds;
        private System.Windows.Forms.Label labelStartId;
        internal System.Windows.Forms.NumericUpDown numericStartId;
        private System.Windows.Forms.Label labelIds;
        private System.Windows.Forms.Label labelTarget;
    }
}
