namespace CalleTix
{
    partial class Form_main
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form_main));
            this.NASAddedMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.removeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openManagementToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.label1 = new System.Windows.Forms.Label();
            this.button_Scan = new System.Windows.Forms.Button();
            this.button_add = new System.Windows.Forms.Button();
            this.timer_checkService = new System.Windows.Forms.Timer(this.components);
            this.label_checkservice = new System.Windows.Forms.Label();
            this.button_refresh = new System.Windows.Forms.Button();
            this.checkBox_SSL = new System.Windows.Forms.CheckBox();
            this.linkLabel_service = new System.Windows.Forms.LinkLabel();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.Label2 = new System.Windows.Forms.Label();
            this.dataGridView_NASAdded = new System.Windows.Forms.DataGridView();
            this.pictureBox_checkservice = new System.Windows.Forms.PictureBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.textBox_ip = new wmgCMS.WaterMarkTextBox();
            this.textBox_port = new wmgCMS.WaterMarkTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.Column_NAS_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colModel = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_IP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_Port = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSSL = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_Firmware = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_User_Name = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Column_Password = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.NASAddedMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_NASAdded)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_checkservice)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // NASAddedMenu
            // 
            this.NASAddedMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.removeToolStripMenuItem,
            this.editToolStripMenuItem,
            this.openManagementToolStripMenuItem});
            this.NASAddedMenu.Name = "NASAddedMenu";
            this.NASAddedMenu.Size = new System.Drawing.Size(178, 70);
            this.NASAddedMenu.Opening += new System.ComponentModel.CancelEventHandler(this.NASAddedMenu_Opening);
            // 
            // removeToolStripMenuItem
            // 
            this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
            this.removeToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.removeToolStripMenuItem.Text = "Remove";
            this.removeToolStripMenuItem.Click += new System.EventHandler(this.removeToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.editToolStripMenuItem.Text = "Edit";
            this.editToolStripMenuItem.Click += new System.EventHandler(this.editToolStripMenuItem_Click);
            // 
            // openManagementToolStripMenuItem
            // 
            this.openManagementToolStripMenuItem.Name = "openManagementToolStripMenuItem";
            this.openManagementToolStripMenuItem.Size = new System.Drawing.Size(177, 22);
            this.openManagementToolStripMenuItem.Text = "Open Management";
            this.openManagementToolStripMenuItem.Click += new System.EventHandler(this.openManagementToolStripMenuItem_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 137);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(248, 15);
            this.label1.TabIndex = 3;
            this.label1.Text = "ZENRATEC NAS added into the SMI-S provider:";
            // 
            // button_Scan
            // 
            this.button_Scan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Scan.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_Scan.Location = new System.Drawing.Point(535, 96);
            this.button_Scan.Name = "button_Scan";
            this.button_Scan.Size = new System.Drawing.Size(96, 24);
            this.button_Scan.TabIndex = 5;
            this.button_Scan.Text = "Scan NAS";
            this.button_Scan.UseVisualStyleBackColor = true;
            this.button_Scan.Click += new System.EventHandler(this.button_Scan_Click);
            // 
            // button_add
            // 
            this.button_add.AutoSize = true;
            this.button_add.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.button_add.Location = new System.Drawing.Point(325, 3);
            this.button_add.Name = "button_add";
            this.button_add.Size = new System.Drawing.Size(57, 24);
            this.button_add.TabIndex = 4;
            this.button_add.Text = "Add";
            this.button_add.UseVisualStyleBackColor = true;
            this.button_add.Click += new System.EventHandler(this.button_add_Click);
            // 
            // timer_checkService
            // 
            this.timer_checkService.Enabled = true;
            this.timer_checkService.Interval = 2000;
            this.timer_checkService.Tick += new System.EventHandler(this.timer_checkService_Tick);
            // 
            // label_checkservice
            // 
            this.label_checkservice.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.label_checkservice.AutoSize = true;
            this.label_checkservice.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_checkservice.Location = new System.Drawing.Point(29, 61);
            this.label_checkservice.Name = "label_checkservice";
            this.label_checkservice.Size = new System.Drawing.Size(190, 15);
            this.label_checkservice.TabIndex = 8;
            this.label_checkservice.Text = "ZENRATEC SMI-S Provider is running!";
            // 
            // button_refresh
            // 
            this.button_refresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.button_refresh.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button_refresh.Location = new System.Drawing.Point(535, 132);
            this.button_refresh.Name = "button_refresh";
            this.button_refresh.Size = new System.Drawing.Size(96, 24);
            this.button_refresh.TabIndex = 6;
            this.button_refresh.Text = "Refresh";
            this.button_refresh.UseVisualStyleBackColor = true;
            this.button_refresh.Click += new System.EventHandler(this.button_refresh_Click);
            // 
            // checkBox_SSL
            // 
            this.checkBox_SSL.AutoSize = true;
            this.checkBox_SSL.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.checkBox_SSL.Location = new System.Drawing.Point(246, 3);
            this.checkBox_SSL.Name = "checkBox_SSL";
            this.checkBox_SSL.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.checkBox_SSL.Size = new System.Drawing.Size(73, 19);
            this.checkBox_SSL.TabIndex = 3;
            this.checkBox_SSL.Text = "Using SSL";
            this.checkBox_SSL.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.checkBox_SSL.UseVisualStyleBackColor = true;
            this.checkBox_SSL.CheckedChanged += new System.EventHandler(this.checkBox_SSL_CheckedChanged);
            // 
            // linkLabel_service
            // 
            this.linkLabel_service.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.linkLabel_service.AutoSize = true;
            this.linkLabel_service.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel_service.LinkArea = new System.Windows.Forms.LinkArea(19, 27);
            this.linkLabel_service.Location = new System.Drawing.Point(237, 61);
            this.linkLabel_service.Name = "linkLabel_service";
            this.linkLabel_service.Size = new System.Drawing.Size(304, 20);
            this.linkLabel_service.TabIndex = 16;
            this.linkLabel_service.TabStop = true;
            this.linkLabel_service.Text = "(Can be managed in Services management console)";
            this.linkLabel_service.UseCompatibleTextRendering = true;
            this.linkLabel_service.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_service_LinkClicked);
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(119, 13);
            this.linkLabel1.Location = new System.Drawing.Point(10, 10);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(600, 29);
            this.linkLabel1.TabIndex = 19;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "ZENRATEC SMI-S Provider Manager helps to add ZENRATEC Turbo NAS to SMI-S Provider. Find more information in the documentation: Documentation";
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // Label2
            // 
            this.Label2.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Label2.Location = new System.Drawing.Point(10, 9);
            this.Label2.Name = "Label2";
            this.Label2.Size = new System.Drawing.Size(508, 50);
            this.Label2.TabIndex = 19;
            this.Label2.TabStop = true;
            this.Label2.Text = "ZENRATEC VSS Hardware provider allows a VSS-aware application to take advantage of Microsoft® Volume Shadow Copy Service (VSS), to initiate the LUN snapshot on the NAS directly from Windows.";
            this.Label2.Visible = false;
            // 
            // dataGridView_NASAdded
            // 
            this.dataGridView_NASAdded.AllowUserToAddRows = false;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.MenuHighlight;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView_NASAdded.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView_NASAdded.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView_NASAdded.BackgroundColor = System.Drawing.Color.White;
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView_NASAdded.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView_NASAdded.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView_NASAdded.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Column_NAS_Name,
            this.colModel,
            this.Column_IP,
            this.Column_Port,
            this.colSSL,
            this.Column_Firmware,
            this.colStatus,
            this.Column_User_Name,
            this.Column_Password,
            this.colSn});
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView_NASAdded.DefaultCellStyle = dataGridViewCellStyle3;
            this.dataGridView_NASAdded.GridColor = System.Drawing.SystemColors.ControlLight;
            this.dataGridView_NASAdded.Location = new System.Drawing.Point(12, 163);
            this.dataGridView_NASAdded.MultiSelect = false;
            this.dataGridView_NASAdded.Name = "dataGridView_NASAdded";
            this.dataGridView_NASAdded.ReadOnly = true;
            this.dataGridView_NASAdded.RowHeadersVisible = false;
            dataGridViewCellStyle4.SelectionBackColor = System.Drawing.SystemColors.MenuHighlight;
            dataGridViewCellStyle4.SelectionForeColor = System.Drawing.Color.White;
            this.dataGridView_NASAdded.RowsDefaultCellStyle = dataGridViewCellStyle4;
            this.dataGridView_NASAdded.RowTemplate.Height = 24;
            this.dataGridView_NASAdded.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView_NASAdded.Size = new System.Drawing.Size(619, 259);
            this.dataGridView_NASAdded.TabIndex = 20;
            this.dataGridView_NASAdded.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_NASAdded_CellMouseClick);
            this.dataGridView_NASAdded.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView_NASAdded_KeyDown);
            this.dataGridView_NASAdded.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dataGridView_NASAdded_MouseMove);
            // 
            // pictureBox_checkservice
            // 
            this.pictureBox_checkservice.Image = global::CalleTix.Properties.Resources.green_light;
            this.pictureBox_checkservice.Location = new System.Drawing.Point(12, 62);
            this.pictureBox_checkservice.Name = "pictureBox_checkservice";
            this.pictureBox_checkservice.Size = new System.Drawing.Size(12, 12);
            this.pictureBox_checkservice.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox_checkservice.TabIndex = 7;
            this.pictureBox_checkservice.TabStop = false;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AutoSize = true;
            this.flowLayoutPanel1.Controls.Add(this.textBox_ip);
            this.flowLayoutPanel1.Controls.Add(this.textBox_port);
            this.flowLayoutPanel1.Controls.Add(this.checkBox_SSL);
            this.flowLayoutPanel1.Controls.Add(this.button_add);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(10, 96);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(401, 37);
            this.flowLayoutPanel1.TabIndex = 21;
            // 
            // textBox_ip
            // 
            this.textBox_ip.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.textBox_ip.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBox_ip.Location = new System.Drawing.Point(3, 3);
            this.textBox_ip.MaxLength = 15;
            this.textBox_ip.Name = "textBox_ip";
            this.textBox_ip.Size = new System.Drawing.Size(147, 22);
            this.textBox_ip.TabIndex = 1;
            this.textBox_ip.WaterMarkColor = System.Drawing.Color.Gray;
            this.textBox_ip.WaterMarkText = "Please enter IP address";
            this.textBox_ip.TextChanged += new System.EventHandler(this.textBox_ip_TextChanged);
            // 
            // textBox_port
            // 
            this.textBox_port.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.textBox_port.Font = new System.Drawing.Font("Calibri", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.textBox_port.Location = new System.Drawing.Point(156, 3);
            this.textBox_port.MaxLength = 8;
            this.textBox_port.Name = "textBox_port";
            this.textBox_port.Size = new System.Drawing.Size(84, 22);
            this.textBox_port.TabIndex = 2;
            this.textBox_port.WaterMarkColor = System.Drawing.Color.Gray;
            this.textBox_port.WaterMarkText = "TCP port";
            this.textBox_port.TextChanged += new System.EventHandler(this.textBox_port_TextChanged);
            this.textBox_port.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBox_port_KeyPress);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft JhengHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(11, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(424, 15);
            this.label3.TabIndex = 22;
            this.label3.Text = "The NAS must be registered in the list below to use VSS Hardware Provider";
            this.label3.Visible = false;
            // 
            // Column_NAS_Name
            // 
            this.Column_NAS_Name.FillWeight = 90F;
            this.Column_NAS_Name.HeaderText = "NAS Name";
            this.Column_NAS_Name.Name = "Column_NAS_Name";
            this.Column_NAS_Name.ReadOnly = true;
            this.Column_NAS_Name.Width = 90;
            // 
            // colModel
            // 
            this.colModel.FillWeight = 80F;
            this.colModel.HeaderText = "Model";
            this.colModel.Name = "colModel";
            this.colModel.ReadOnly = true;
            this.colModel.Width = 80;
            // 
            // Column_IP
            // 
            this.Column_IP.HeaderText = "IP";
            this.Column_IP.Name = "Column_IP";
            this.Column_IP.ReadOnly = true;
            // 
            // Column_Port
            // 
            this.Column_Port.FillWeight = 80F;
            this.Column_Port.HeaderText = "TCP Port";
            this.Column_Port.Name = "Column_Port";
            this.Column_Port.ReadOnly = true;
            this.Column_Port.Width = 80;
            // 
            // colSSL
            // 
            this.colSSL.FillWeight = 60F;
            this.colSSL.HeaderText = "SSL";
            this.colSSL.Name = "colSSL";
            this.colSSL.ReadOnly = true;
            this.colSSL.Width = 60;
            // 
            // Column_Firmware
            // 
            this.Column_Firmware.FillWeight = 85F;
            this.Column_Firmware.HeaderText = "Firmware";
            this.Column_Firmware.Name = "Column_Firmware";
            this.Column_Firmware.ReadOnly = true;
            this.Column_Firmware.Width = 85;
            // 
            // colStatus
            // 
            this.colStatus.FillWeight = 120F;
            this.colStatus.HeaderText = "Status";
            this.colStatus.Name = "colStatus";
            this.colStatus.ReadOnly = true;
            this.colStatus.Width = 120;
            // 
            // Column_User_Name
            // 
            this.Column_User_Name.HeaderText = "username";
            this.Column_User_Name.Name = "Column_User_Name";
            this.Column_User_Name.ReadOnly = true;
            this.Column_User_Name.Visible = false;
            // 
            // Column_Password
            // 
            this.Column_Password.HeaderText = "Password";
            this.Column_Password.Name = "Column_Password";
            this.Column_Password.ReadOnly = true;
            this.Column_Password.Visible = false;
            // 
            // colSn
            // 
            this.colSn.HeaderText = "SerialNumber";
            this.colSn.Name = "colSn";
            this.colSn.ReadOnly = true;
            this.colSn.Visible = false;
            // 
            // Form_main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(643, 433);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.dataGridView_NASAdded);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.Label2);
            this.Controls.Add(this.linkLabel_service);
            this.Controls.Add(this.pictureBox_checkservice);
            this.Controls.Add(this.label_checkservice);
            this.Controls.Add(this.button_refresh);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button_Scan);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(659, 472);
            this.MinimumSize = new System.Drawing.Size(659, 472);
            this.Name = "Form_main";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZENRATEC SMI-S Provider Manager";
            this.Load += new System.EventHandler(this.Form_main_Load);
            this.NASAddedMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView_NASAdded)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_checkservice)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ContextMenuStrip NASAddedMenu;
        private System.Windows.Forms.ToolStripMenuItem removeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openManagementToolStripMenuItem;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_Scan;
        private System.Windows.Forms.Button button_add;
        private System.Windows.Forms.PictureBox pictureBox_checkservice;
        private System.Windows.Forms.Timer timer_checkService;
        private System.Windows.Forms.Label label_checkservice;
        private System.Windows.Forms.Button button_refresh;
        private wmgCMS.WaterMarkTextBox textBox_ip;
        private wmgCMS.WaterMarkTextBox textBox_port;
        private System.Windows.Forms.CheckBox checkBox_SSL;
        private System.Windows.Forms.LinkLabel linkLabel_service;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.Label Label2;
        private System.Windows.Forms.DataGridView dataGridView_NASAdded;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_NAS_Name;
        private System.Windows.Forms.DataGridViewTextBoxColumn colModel;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_IP;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_Port;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSSL;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_Firmware;
        private System.Windows.Forms.DataGridViewTextBoxColumn colStatus;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_User_Name;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column_Password;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSn;
    }
}
