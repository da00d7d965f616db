namespace CalleTix
{
    partial class Form_scan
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

        private void InitializeComponent()
        {
            this.label_interface = new System.Windows.Forms.Label();
            this.listView_nas = new System.Windows.Forms.ListView();
            this.column_name = new System.Windows.Forms.ColumnHeader();
            this.column_model = new System.Windows.Forms.ColumnHeader();
            this.column_ip = new System.Windows.Forms.ColumnHeader();
            this.column_firmware = new System.Windows.Forms.ColumnHeader();
            this.button_add = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label_interface
            // 
            this.label_interface.Location = new System.Drawing.Point(12, 9);
            this.label_interface.Name = "label_interface";
            this.label_interface.Size = new System.Drawing.Size(500, 45);
            // 
            // listView_nas
            // 
            this.listView_nas.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.column_name,
            this.column_model,
            this.column_ip,
            this.column_firmware});
            this.listView_nas.FullRowSelect = true;
            this.listView_nas.HideSelection = false;
            this.listView_nas.Location = new System.Drawing.Point(12, 57);
            this.listView_nas.MultiSelect = false;
            this.listView_nas.Name = "listView_nas";
            this.listView_nas.Size = new System.Drawing.Size(500, 220);
            this.listView_nas.TabIndex = 0;
            this.listView_nas.View = System.Windows.Forms.View.Details;
            this.listView_nas.DoubleClick += new System.EventHandler(this.button_add_Click);
            // 
            // column_name
            // 
            this.column_name.Text = "NAS Name";
            this.column_name.Width = 120;
            // 
            // column_model
            // 
            this.column_model.Text = "Model";
            this.column_model.Width = 140;
            // 
            // column_ip
            // 
            this.column_ip.Text = "IP";
            this.column_ip.Width = 110;
            // 
            // column_firmware
            // 
            this.column_firmware.Text = "Firmware";
            this.column_firmware.Width = 120;
            // 
            // button_add
            // 
            this.button_add.Location = new System.Drawing.Point(437, 285);
            this.button_add.Name = "button_add";
            this.button_add.Size = new System.Drawing.Size(75, 24);
            this.button_add.TabIndex = 1;
            this.button_add.Text = "Add";
            this.button_add.Click += new System.EventHandler(this.button_add_Click);
            // 
            // Form_scan
            // 
            this.ClientSize = new System.Drawing.Size(524, 321);
            this.Controls.Add(this.label_interface);
            this.Controls.Add(this.listView_nas);
            this.Controls.Add(this.button_add);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_scan";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Scan NAS";
            this.Load += new System.EventHandler(this.Form_scan_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_scan_FormClosing);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Label label_interface;
        private System.Windows.Forms.ListView listView_nas;
        private System.Windows.Forms.ColumnHeader column_name;
        private System.Windows.Forms.ColumnHeader column_model;
        private System.Windows.Forms.ColumnHeader column_ip;
        private System.Windows.Forms.ColumnHeader column_firmware;
        private System.Windows.Forms.Button button_add;
    }
}
