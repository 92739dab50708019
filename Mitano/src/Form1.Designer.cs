namespace Mitano
{
    partial class Form1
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
            Mitano.Controls.AppStoreControl appStoreControl1 = new Mitano.Controls.AppStoreControl();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.runScriptToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveDebugFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.passwordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setPasswordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.changePasswordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.removePasswordToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mruToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.splitContainer1 = new Tools.Controls.AutoSplitContainer();
            this.listViewSyncs = new System.Windows.Forms.ListView();
            this.columnName = new System.Windows.Forms.ColumnHeader();
            this.columnLastSync = new System.Windows.Forms.ColumnHeader();
            this.columnMessage = new System.Windows.Forms.ColumnHeader();
            this.flowLayoutPanelSyncs = new System.Windows.Forms.FlowLayoutPanel();
            this.buttonNew = new System.Windows.Forms.Button();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonSyncNow = new System.Windows.Forms.Button();
            this.buttonSyncAll = new System.Windows.Forms.Button();
            this.buttonTest = new System.Windows.Forms.Button();
            this.buttonGetEntries = new System.Windows.Forms.Button();
            this.buttonSaveEntries = new System.Windows.Forms.Button();
            this.buttonReleaseEntries = new System.Windows.Forms.Button();
            this.buttonAddEvent = new System.Windows.Forms.Button();
            this.buttonDeleteEvent = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabSync = new System.Windows.Forms.TabPage();
            this.tabCalendar = new System.Windows.Forms.TabPage();
            this.tabEntries = new System.Windows.Forms.TabPage();
            this.tabHistory = new System.Windows.Forms.TabPage();
            this.tabEvents = new System.Windows.Forms.TabPage();
            this.tabOptions = new System.Windows.Forms.TabPage();
            this.tabOutput = new System.Windows.Forms.TabPage();
            this.propertyGridSync = new System.Windows.Forms.PropertyGrid();
            this.propertyGridEntry = new System.Windows.Forms.PropertyGrid();
            this.propertyGridEvent = new System.Windows.Forms.PropertyGrid();
            this.propertyGridOptions = new System.Windows.Forms.PropertyGrid();
            this.radioCal1 = new System.Windows.Forms.RadioButton();
            this.radioCal2 = new System.Windows.Forms.RadioButton();
            this.labelType = new System.Windows.Forms.Label();
            this.labelServer = new System.Windows.Forms.Label();
            this.labelAccount = new System.Windows.Forms.Label();
            this.labelPassword = new System.Windows.Forms.Label();
            this.labelTest = new System.Windows.Forms.Label();
            this.labelInformation = new System.Windows.Forms.Label();
            this.comboType = new System.Windows.Forms.ComboBox();
            this.textServer = new System.Windows.Forms.TextBox();
            this.textAccount = new System.Windows.Forms.TextBox();
            this.textPassword = new System.Windows.Forms.TextBox();
            this.textQuickAdd = new System.Windows.Forms.TextBox();
            this.panelAdvanced = new System.Windows.Forms.Panel();
            this.tableLayoutEntries = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanelEntries = new System.Windows.Forms.FlowLayoutPanel();
            this.listBoxEntries1 = new System.Windows.Forms.ListBox();
            this.listBoxEntries2 = new System.Windows.Forms.ListBox();
            this.listBoxHistory = new System.Windows.Forms.ListBox();
            this.listBoxEvents = new System.Windows.Forms.ListBox();
            this.listBoxOutput = new System.Windows.Forms.ListBox();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            this.timerSync = new System.Windows.Forms.Timer(this.components);
            this.appStoreForm1 = new Mitano.Controls.AppStoreForm();
            this.appStoreMRU1 = new Mitano.Controls.AppStoreMRU();
            this.versionChecker1 = new Mitano.Controls.VersionChecker();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.appStoreForm1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appStoreMRU1)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.passwordToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(900, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.runScriptToolStripMenuItem,
            this.mruToolStripSeparator,
            this.saveDebugFileToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // runScriptToolStripMenuItem
            // 
            this.runScriptToolStripMenuItem.Name = "runScriptToolStripMenuItem";
            this.runScriptToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.runScriptToolStripMenuItem.Text = "&Run Script...";
            this.runScriptToolStripMenuItem.Click += new System.EventHandler(this.runScriptToolStripMenuItem_Click);
            // 
            // mruToolStripSeparator
            // 
            this.mruToolStripSeparator.Name = "mruToolStripSeparator";
            this.mruToolStripSeparator.Size = new System.Drawing.Size(177, 6);
            // 
            // saveDebugFileToolStripMenuItem
            // 
            this.saveDebugFileToolStripMenuItem.Name = "saveDebugFileToolStripMenuItem";
            this.saveDebugFileToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.saveDebugFileToolStripMenuItem.Text = "Save &Debug File";
            this.saveDebugFileToolStripMenuItem.Click += new System.EventHandler(this.saveDebugFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(177, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // passwordToolStripMenuItem
            // 
            this.passwordToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setPasswordToolStripMenuItem,
            this.changePasswordToolStripMenuItem,
            this.removePasswordToolStripMenuItem});
            this.passwordToolStripMenuItem.Name = "passwordToolStripMenuItem";
            this.passwordToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.passwordToolStripMenuItem.Text = "&Master Password";
            this.passwordToolStripMenuItem.DropDownOpening += new System.EventHandler(this.passwordToolStripMenuItem_DropDownOpening);
            // 
            // setPasswordToolStripMenuItem
            // 
            this.setPasswordToolStripMenuItem.Name = "setPasswordToolStripMenuItem";
            this.setPasswordToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.setPasswordToolStripMenuItem.Text = "&Set Master Password...";
            this.setPasswordToolStripMenuItem.Click += new System.EventHandler(this.setPasswordToolStripMenuItem_Click);
            // 
            // changePasswordToolStripMenuItem
            // 
            this.changePasswordToolStripMenuItem.Name = "changePasswordToolStripMenuItem";
            this.changePasswordToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.changePasswordToolStripMenuItem.Text = "&Change Master Password...";
            this.changePasswordToolStripMenuItem.Click += new System.EventHandler(this.changePasswordToolStripMenuItem_Click);
            // 
            // removePasswordToolStripMenuItem
            // 
            this.removePasswordToolStripMenuItem.Name = "removePasswordToolStripMenuItem";
            this.removePasswordToolStripMenuItem.Size = new System.Drawing.Size(180, 22);
            this.removePasswordToolStripMenuItem.Text = "&Remove Master Password...";
            this.removePasswordToolStripMenuItem.Click += new System.EventHandler(this.removePasswordToolStripMenuItem_Click);
            // 
            // appStoreMRU1
            // 
            this.appStoreMRU1.ContainerControl = this;
            this.appStoreMRU1.Destination = this.mruToolStripSeparator;
            this.appStoreMRU1.OpenFileDialog = this.openFileDialog1;
            this.appStoreMRU1.RecentFilesMax = 5;
            this.appStoreMRU1.RecentFileSelected += new Mitano.Controls.RecentFileEventHandler(this.appStoreMRU1_RecentFileSelected);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 24);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.listViewSyncs);
            this.splitContainer1.Panel1.Controls.Add(this.flowLayoutPanelSyncs);
            this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer1.Size = new System.Drawing.Size(900, 536);
            this.splitContainer1.SplitterDistance = 320;
            this.splitContainer1.TabIndex = 1;
            // 
            // listViewSyncs
            // 
            this.listViewSyncs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewSyncs.Name = "listViewSyncs";
            this.listViewSyncs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnName,
            this.columnLastSync,
            this.columnMessage});
            this.listViewSyncs.FullRowSelect = true;
            this.listViewSyncs.HideSelection = false;
            this.listViewSyncs.MultiSelect = false;
            this.listViewSyncs.TabIndex = 0;
            this.listViewSyncs.UseCompatibleStateImageBehavior = false;
            this.listViewSyncs.View = System.Windows.Forms.View.Details;
            this.listViewSyncs.SelectedIndexChanged += new System.EventHandler(this.listViewSyncs_SelectedIndexChanged);
            // 
            // columnName
            // 
            this.columnName.Text = "Name";
            this.columnName.Width = 100;
            // 
            // columnLastSync
            // 
            this.columnLastSync.Text = "Last Sync";
            this.columnLastSync.Width = 90;
            // 
            // columnMessage
            // 
            this.columnMessage.Text = "Message";
            this.columnMessage.Width = 300;
            // 
            // flowLayoutPanelSyncs
            // 
            this.flowLayoutPanelSyncs.Controls.Add(this.buttonNew);
            this.flowLayoutPanelSyncs.Controls.Add(this.buttonDelete);
            this.flowLayoutPanelSyncs.Controls.Add(this.buttonSyncNow);
            this.flowLayoutPanelSyncs.Controls.Add(this.buttonSyncAll);
            this.flowLayoutPanelSyncs.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanelSyncs.Name = "flowLayoutPanelSyncs";
            this.flowLayoutPanelSyncs.Size = new System.Drawing.Size(320, 34);
            this.flowLayoutPanelSyncs.TabIndex = 1;
            // 
            // buttonNew
            // 
            this.buttonNew.Location = new System.Drawing.Point(0, 0);
            this.buttonNew.Name = "buttonNew";
            this.buttonNew.Size = new System.Drawing.Size(72, 23);
            this.buttonNew.TabIndex = 0;
            this.buttonNew.Text = "&New";
            this.buttonNew.Click += new System.EventHandler(this.buttonNew_Click);
            // 
            // buttonDelete
            // 
            this.buttonDelete.Location = new System.Drawing.Point(0, 0);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(72, 23);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.Text = "&Delete";
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);
            // 
            // buttonSyncNow
            // 
            this.buttonSyncNow.Location = new System.Drawing.Point(0, 0);
            this.buttonSyncNow.Name = "buttonSyncNow";
            this.buttonSyncNow.Size = new System.Drawing.Size(72, 23);
            this.buttonSyncNow.TabIndex = 2;
            this.buttonSyncNow.Text = "Sync &Now";
            this.buttonSyncNow.Click += new System.EventHandler(this.buttonSyncNow_Click);
            // 
            // buttonSyncAll
            // 
            this.buttonSyncAll.Location = new System.Drawing.Point(0, 0);
            this.buttonSyncAll.Name = "buttonSyncAll";
            this.buttonSyncAll.Size = new System.Drawing.Size(72, 23);
            this.buttonSyncAll.TabIndex = 3;
            this.buttonSyncAll.Text = "Sync &All";
            this.buttonSyncAll.Click += new System.EventHandler(this.buttonSyncAll_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabSync);
            this.tabControl1.Controls.Add(this.tabCalendar);
            this.tabControl1.Controls.Add(this.tabEntries);
            this.tabControl1.Controls.Add(this.tabHistory);
            this.tabControl1.Controls.Add(this.tabEvents);
            this.tabControl1.Controls.Add(this.tabOptions);
            this.tabControl1.Controls.Add(this.tabOutput);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.TabIndex = 0;
            // 
            // tabSync
            // 
            this.tabSync.Controls.Add(this.propertyGridSync);
            this.tabSync.Name = "tabSync";
            this.tabSync.Padding = new System.Windows.Forms.Padding(3);
            this.tabSync.Text = "Sync";
            this.tabSync.UseVisualStyleBackColor = true;
            // 
            // tabCalendar
            // 
            this.tabCalendar.Controls.Add(this.panelAdvanced);
            this.tabCalendar.Controls.Add(this.labelInformation);
            this.tabCalendar.Controls.Add(this.labelTest);
            this.tabCalendar.Controls.Add(this.buttonTest);
            this.tabCalendar.Controls.Add(this.textPassword);
            this.tabCalendar.Controls.Add(this.labelPassword);
            this.tabCalendar.Controls.Add(this.textAccount);
            this.tabCalendar.Controls.Add(this.labelAccount);
            this.tabCalendar.Controls.Add(this.textServer);
            this.tabCalendar.Controls.Add(this.labelServer);
            this.tabCalendar.Controls.Add(this.comboType);
            this.tabCalendar.Controls.Add(this.labelType);
            this.tabCalendar.Controls.Add(this.radioCal2);
            this.tabCalendar.Controls.Add(this.radioCal1);
            this.tabCalendar.Name = "tabCalendar";
            this.tabCalendar.Padding = new System.Windows.Forms.Padding(3);
            this.tabCalendar.Text = "Calendars";
            this.tabCalendar.UseVisualStyleBackColor = true;
            this.tabCalendar.Enter += new System.EventHandler(this.settings_Enter);
            this.tabCalendar.Leave += new System.EventHandler(this.settings_Leave);
            // 
            // tabEntries
            // 
            this.tabEntries.Controls.Add(this.tableLayoutEntries);
            this.tabEntries.Name = "tabEntries";
            this.tabEntries.Padding = new System.Windows.Forms.Padding(3);
            this.tabEntries.Text = "Entries";
            this.tabEntries.UseVisualStyleBackColor = true;
            // 
            // tabHistory
            // 
            this.tabHistory.Controls.Add(this.listBoxHistory);
            this.tabHistory.Name = "tabHistory";
            this.tabHistory.Padding = new System.Windows.Forms.Padding(3);
            this.tabHistory.Text = "History";
            this.tabHistory.UseVisualStyleBackColor = true;
            // 
            // tabEvents
            // 
            this.tabEvents.Controls.Add(this.propertyGridEvent);
            this.tabEvents.Controls.Add(this.listBoxEvents);
            this.tabEvents.Controls.Add(this.buttonDeleteEvent);
            this.tabEvents.Controls.Add(this.buttonAddEvent);
            this.tabEvents.Controls.Add(this.textQuickAdd);
            this.tabEvents.Name = "tabEvents";
            this.tabEvents.Padding = new System.Windows.Forms.Padding(3);
            this.tabEvents.Size = new System.Drawing.Size(564, 344);
            this.tabEvents.Text = "Events";
            this.tabEvents.UseVisualStyleBackColor = true;
            // 
            // tabOptions
            // 
            this.tabOptions.Controls.Add(this.propertyGridOptions);
            this.tabOptions.Name = "tabOptions";
            this.tabOptions.Padding = new System.Windows.Forms.Padding(3);
            this.tabOptions.Text = "Options";
            this.tabOptions.UseVisualStyleBackColor = true;
            // 
            // tabOutput
            // 
            this.tabOutput.Controls.Add(this.listBoxOutput);
            this.tabOutput.Name = "tabOutput";
            this.tabOutput.Padding = new System.Windows.Forms.Padding(3);
            this.tabOutput.Text = "Output";
            this.tabOutput.UseVisualStyleBackColor = true;
            // 
            // propertyGridSync
            // 
            this.propertyGridSync.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridSync.Name = "propertyGridSync";
            this.propertyGridSync.Enter += new System.EventHandler(this.settings_Enter);
            this.propertyGridSync.Leave += new System.EventHandler(this.settings_Leave);
            // 
            // radioCal1
            // 
            this.radioCal1.Location = new System.Drawing.Point(8, 8);
            this.radioCal1.Name = "radioCal1";
            this.radioCal1.Size = new System.Drawing.Size(90, 17);
            this.radioCal1.TabIndex = 4;
            this.radioCal1.Text = "Calendar &1";
            this.radioCal1.AutoSize = true;
            this.radioCal1.Checked = true;
            this.radioCal1.CheckedChanged += new System.EventHandler(this.radioCal_CheckedChanged);
            // 
            // radioCal2
            // 
            this.radioCal2.Location = new System.Drawing.Point(110, 8);
            this.radioCal2.Name = "radioCal2";
            this.radioCal2.Size = new System.Drawing.Size(90, 17);
            this.radioCal2.TabIndex = 5;
            this.radioCal2.Text = "Calendar &2";
            this.radioCal2.AutoSize = true;
            this.radioCal2.CheckedChanged += new System.EventHandler(this.radioCal_CheckedChanged);
            // 
            // labelType
            // 
            this.labelType.Location = new System.Drawing.Point(8, 40);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(40, 13);
            this.labelType.TabIndex = 6;
            this.labelType.Text = "Type:";
            this.labelType.AutoSize = true;
            // 
            // comboType
            // 
            this.comboType.Location = new System.Drawing.Point(90, 37);
            this.comboType.Name = "comboType";
            this.comboType.Size = new System.Drawing.Size(250, 21);
            this.comboType.TabIndex = 7;
            this.comboType.DisplayMember = "Value";
            this.comboType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboType.SelectionChangeCommitted += new System.EventHandler(this.comboType_SelectionChangeCommitted);
            // 
            // labelServer
            // 
            this.labelServer.Location = new System.Drawing.Point(8, 67);
            this.labelServer.Name = "labelServer";
            this.labelServer.Size = new System.Drawing.Size(41, 13);
            this.labelServer.TabIndex = 8;
            this.labelServer.Text = "Server:";
            this.labelServer.AutoSize = true;
            // 
            // textServer
            // 
            this.textServer.Location = new System.Drawing.Point(90, 64);
            this.textServer.Name = "textServer";
            this.textServer.Size = new System.Drawing.Size(440, 20);
            this.textServer.TabIndex = 9;
            this.textServer.TextChanged += new System.EventHandler(this.textServer_TextChanged);
            // 
            // labelAccount
            // 
            this.labelAccount.Location = new System.Drawing.Point(8, 94);
            this.labelAccount.Name = "labelAccount";
            this.labelAccount.Size = new System.Drawing.Size(50, 13);
            this.labelAccount.TabIndex = 10;
            this.labelAccount.Text = "Account:";
            this.labelAccount.AutoSize = true;
            // 
            // textAccount
            // 
            this.textAccount.Location = new System.Drawing.Point(90, 91);
            this.textAccount.Name = "textAccount";
            this.textAccount.Size = new System.Drawing.Size(250, 20);
            this.textAccount.TabIndex = 11;
            this.textAccount.TextChanged += new System.EventHandler(this.textAccount_TextChanged);
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(8, 121);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(56, 13);
            this.labelPassword.TabIndex = 12;
            this.labelPassword.Text = "Password:";
            this.labelPassword.AutoSize = true;
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(90, 118);
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(250, 20);
            this.textPassword.TabIndex = 13;
            this.textPassword.PasswordChar = '*';
            this.textPassword.TextChanged += new System.EventHandler(this.textPassword_TextChanged);
            // 
            // buttonTest
            // 
            this.buttonTest.Location = new System.Drawing.Point(350, 116);
            this.buttonTest.Name = "buttonTest";
            this.buttonTest.Size = new System.Drawing.Size(75, 23);
            this.buttonTest.TabIndex = 14;
            this.buttonTest.Text = "&Test";
            this.buttonTest.Click += new System.EventHandler(this.buttonTest_Click);
            // 
            // labelTest
            // 
            this.labelTest.Location = new System.Drawing.Point(90, 146);
            this.labelTest.Name = "labelTest";
            this.labelTest.Size = new System.Drawing.Size(440, 13);
            this.labelTest.TabIndex = 15;
            this.labelTest.Text = "";
            this.labelTest.AutoSize = true;
            // 
            // labelInformation
            // 
            this.labelInformation.Location = new System.Drawing.Point(8, 170);
            this.labelInformation.Name = "labelInformation";
            this.labelInformation.Size = new System.Drawing.Size(530, 60);
            this.labelInformation.TabIndex = 16;
            this.labelInformation.Text = "";
            // 
            // panelAdvanced
            // 
            this.panelAdvanced.Location = new System.Drawing.Point(8, 235);
            this.panelAdvanced.Name = "panelAdvanced";
            this.panelAdvanced.Size = new System.Drawing.Size(530, 110);
            this.panelAdvanced.TabIndex = 17;
            // 
            // tableLayoutEntries
            // 
            this.tableLayoutEntries.ColumnCount = 3;
            this.tableLayoutEntries.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutEntries.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33F));
            this.tableLayoutEntries.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.34F));
            this.tableLayoutEntries.Controls.Add(this.flowLayoutPanelEntries, 0, 0);
            this.tableLayoutEntries.SetColumnSpan(this.flowLayoutPanelEntries, 3);
            this.tableLayoutEntries.Controls.Add(this.listBoxEntries1, 0, 1);
            this.tableLayoutEntries.Controls.Add(this.listBoxEntries2, 1, 1);
            this.tableLayoutEntries.Controls.Add(this.propertyGridEntry, 2, 1);
            this.tableLayoutEntries.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutEntries.Name = "tableLayoutEntries";
            this.tableLayoutEntries.RowCount = 2;
            this.tableLayoutEntries.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.tableLayoutEntries.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutEntries.TabIndex = 0;
            // 
            // flowLayoutPanelEntries
            // 
            this.flowLayoutPanelEntries.Controls.Add(this.buttonGetEntries);
            this.flowLayoutPanelEntries.Controls.Add(this.buttonSaveEntries);
            this.flowLayoutPanelEntries.Controls.Add(this.buttonReleaseEntries);
            this.flowLayoutPanelEntries.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelEntries.Name = "flowLayoutPanelEntries";
            this.flowLayoutPanelEntries.TabIndex = 0;
            // 
            // buttonGetEntries
            // 
            this.buttonGetEntries.Location = new System.Drawing.Point(0, 0);
            this.buttonGetEntries.Name = "buttonGetEntries";
            this.buttonGetEntries.Size = new System.Drawing.Size(90, 23);
            this.buttonGetEntries.TabIndex = 18;
            this.buttonGetEntries.Text = "&Get Entries";
            this.buttonGetEntries.Click += new System.EventHandler(this.buttonGetEntries_Click);
            // 
            // buttonSaveEntries
            // 
            this.buttonSaveEntries.Location = new System.Drawing.Point(0, 0);
            this.buttonSaveEntries.Name = "buttonSaveEntries";
            this.buttonSaveEntries.Size = new System.Drawing.Size(90, 23);
            this.buttonSaveEntries.TabIndex = 19;
            this.buttonSaveEntries.Text = "&Save";
            this.buttonSaveEntries.Click += new System.EventHandler(this.buttonSaveEntries_Click);
            // 
            // buttonReleaseEntries
            // 
            this.buttonReleaseEntries.Location = new System.Drawing.Point(0, 0);
            this.buttonReleaseEntries.Name = "buttonReleaseEntries";
            this.buttonReleaseEntries.Size = new System.Drawing.Size(90, 23);
            this.buttonReleaseEntries.TabIndex = 20;
            this.buttonReleaseEntries.Text = "&Release";
            this.buttonReleaseEntries.Click += new System.EventHandler(this.buttonReleaseEntries_Click);
            // 
            // listBoxEntries1
            // 
            this.listBoxEntries1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxEntries1.Name = "listBoxEntries1";
            this.listBoxEntries1.SelectedIndexChanged += new System.EventHandler(this.listBoxEntries_SelectedIndexChanged);
            // 
            // listBoxEntries2
            // 
            this.listBoxEntries2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxEntries2.Name = "listBoxEntries2";
            this.listBoxEntries2.SelectedIndexChanged += new System.EventHandler(this.listBoxEntries_SelectedIndexChanged);
            // 
            // propertyGridEntry
            // 
            this.propertyGridEntry.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridEntry.Name = "propertyGridEntry";
            // 
            // listBoxHistory
            // 
            this.listBoxHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxHistory.Name = "listBoxHistory";
            // 
            // textQuickAdd
            // 
            this.textQuickAdd.Location = new System.Drawing.Point(8, 8);
            this.textQuickAdd.Name = "textQuickAdd";
            this.textQuickAdd.Size = new System.Drawing.Size(300, 20);
            this.textQuickAdd.TabIndex = 21;
            // 
            // buttonAddEvent
            // 
            this.buttonAddEvent.Location = new System.Drawing.Point(316, 6);
            this.buttonAddEvent.Name = "buttonAddEvent";
            this.buttonAddEvent.Size = new System.Drawing.Size(75, 23);
            this.buttonAddEvent.TabIndex = 22;
            this.buttonAddEvent.Text = "&Add";
            this.buttonAddEvent.Click += new System.EventHandler(this.buttonAddEvent_Click);
            // 
            // buttonDeleteEvent
            // 
            this.buttonDeleteEvent.Location = new System.Drawing.Point(397, 6);
            this.buttonDeleteEvent.Name = "buttonDeleteEvent";
            this.buttonDeleteEvent.Size = new System.Drawing.Size(75, 23);
            this.buttonDeleteEvent.TabIndex = 23;
            this.buttonDeleteEvent.Text = "De&lete";
            this.buttonDeleteEvent.Click += new System.EventHandler(this.buttonDeleteEvent_Click);
            // 
            // listBoxEvents
            // 
            this.listBoxEvents.Location = new System.Drawing.Point(8, 36);
            this.listBoxEvents.Name = "listBoxEvents";
            this.listBoxEvents.Size = new System.Drawing.Size(200, 300);
            this.listBoxEvents.TabIndex = 24;
            this.listBoxEvents.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left)));
            this.listBoxEvents.SelectedIndexChanged += new System.EventHandler(this.listBoxEvents_SelectedIndexChanged);
            // 
            // propertyGridEvent
            // 
            this.propertyGridEvent.Location = new System.Drawing.Point(216, 36);
            this.propertyGridEvent.Name = "propertyGridEvent";
            this.propertyGridEvent.Size = new System.Drawing.Size(340, 300);
            this.propertyGridEvent.TabIndex = 25;
            this.propertyGridEvent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.propertyGridEvent.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridEvent_PropertyValueChanged);
            // 
            // propertyGridOptions
            // 
            this.propertyGridOptions.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridOptions.Name = "propertyGridOptions";
            this.propertyGridOptions.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridOptions_PropertyValueChanged);
            // 
            // listBoxOutput
            // 
            this.listBoxOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBoxOutput.Name = "listBoxOutput";
            this.listBoxOutput.HorizontalScrollbar = true;
            // 
            // timerRefresh
            // 
            this.timerRefresh.Interval = 1000;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // timerSync
            // 
            this.timerSync.Tick += new System.EventHandler(this.timerSync_Tick);
            // 
            // appStoreForm1
            // 
            appStoreControl1.Control = this.splitContainer1;
            this.appStoreForm1.ContainerControl = this;
            this.appStoreForm1.Controls.Add(appStoreControl1);
            // 
            // versionChecker1
            // 
            this.versionChecker1.AppNewVersionAvailable += new Mitano.Controls.VersionCheckerEvent(this.versionChecker1_AppNewVersionAvailable);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.Filter = "Assemblies (*.dll;*.exe)|*.dll;*.exe|All files (*.*)|*.*";
            this.openFileDialog1.Title = "Run Script";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1000, 600);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "RalraNia";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.appStoreForm1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appStoreMRU1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem runScriptToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveDebugFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem passwordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setPasswordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem changePasswordToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem removePasswordToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator mruToolStripSeparator;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private Tools.Controls.AutoSplitContainer splitContainer1;
        private System.Windows.Forms.ListView listViewSyncs;
        private System.Windows.Forms.ColumnHeader columnName;
        private System.Windows.Forms.ColumnHeader columnLastSync;
        private System.Windows.Forms.ColumnHeader columnMessage;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelSyncs;
        private System.Windows.Forms.Button buttonNew;
        private System.Windows.Forms.Button buttonDelete;
        private System.Windows.Forms.Button buttonSyncNow;
        private System.Windows.Forms.Button buttonSyncAll;
        private System.Windows.Forms.Button buttonTest;
        private System.Windows.Forms.Button buttonGetEntries;
        private System.Windows.Forms.Button buttonSaveEntries;
        private System.Windows.Forms.Button buttonReleaseEntries;
        private System.Windows.Forms.Button buttonAddEvent;
        private System.Windows.Forms.Button buttonDeleteEvent;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabSync;
        private System.Windows.Forms.TabPage tabCalendar;
        private System.Windows.Forms.TabPage tabEntries;
        private System.Windows.Forms.TabPage tabHistory;
        private System.Windows.Forms.TabPage tabEvents;
        private System.Windows.Forms.TabPage tabOptions;
        private System.Windows.Forms.TabPage tabOutput;
        private System.Windows.Forms.PropertyGrid propertyGridSync;
        private System.Windows.Forms.PropertyGrid propertyGridEntry;
        private System.Windows.Forms.PropertyGrid propertyGridEvent;
        private System.Windows.Forms.PropertyGrid propertyGridOptions;
        private System.Windows.Forms.RadioButton radioCal1;
        private System.Windows.Forms.RadioButton radioCal2;
        private System.Windows.Forms.Label labelType;
        private System.Windows.Forms.Label labelServer;
        private System.Windows.Forms.Label labelAccount;
        private System.Windows.Forms.Label labelPassword;
        private System.Windows.Forms.Label labelTest;
        private System.Windows.Forms.Label labelInformation;
        private System.Windows.Forms.ComboBox comboType;
        private System.Windows.Forms.TextBox textServer;
        private System.Windows.Forms.TextBox textAccount;
        private System.Windows.Forms.TextBox textPassword;
        private System.Windows.Forms.TextBox textQuickAdd;
        private System.Windows.Forms.Panel panelAdvanced;
        private System.Windows.Forms.TableLayoutPanel tableLayoutEntries;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelEntries;
        private System.Windows.Forms.ListBox listBoxEntries1;
        private System.Windows.Forms.ListBox listBoxEntries2;
        private System.Windows.Forms.ListBox listBoxHistory;
        private System.Windows.Forms.ListBox listBoxEvents;
        private System.Windows.Forms.ListBox listBoxOutput;
        private System.Windows.Forms.Timer timerRefresh;
        private System.Windows.Forms.Timer timerSync;
        private Mitano.Controls.AppStoreForm appStoreForm1;
        private Mitano.Controls.AppStoreMRU appStoreMRU1;
        private Mitano.Controls.VersionChecker versionChecker1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
    }
}
