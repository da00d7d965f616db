/*
 * Main window for managing the list of registered storage devices: it loads two stored device
 * lists through NasUtil, shows them in a ten-column grid and checks each device on background
 * threads. The grid column order is name, model, IP, port, SSL, firmware, status, user name,
 * password and serial number, and the handlers below address cells by those indices. A right-click
 * copies the chosen row into the g-prefixed fields, and the context-menu handlers read those
 * fields. Adding, editing and WM_COPYDATA requests all open form_credentials with a ListViewItem
 * whose seventh value is the mode tag "main", "modify" or "receive". A timer polls a Windows
 * service and shows its state as a green or red light.
 */
using ZENRATEC.NASInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CalleTix
{
    public partial class Form_main : Form
    {

        /// <summary>
        /// Win32 message number for WM_COPYDATA, which another process sends to pass a block of
        /// data to this window.
        /// </summary>
        public const int WM_COPYDATA = 0x004A;
        /// <summary>
        /// Sequential layout makes the field order match the native COPYDATASTRUCT, so
        /// Marshal.PtrToStructure can read the struct that lParam points to.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        /// <summary>
        /// Handles WM_COPYDATA by treating the received ANSI string as an IP address and passing it
        /// to the credentials form with the mode tag "receive".
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_COPYDATA)
            {
                // The structure and its data belong to the sender and stay valid only while this
                // message is being handled, so the string is copied out here.
                COPYDATASTRUCT cds = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                string myString = Marshal.PtrToStringAnsi(cds.lpData);
                // Puts the text at index 2 (IP), "false" at index 5 (SSL), "receive" at index 6
                // (mode) and wParam at index 9; for WM_COPYDATA, wParam carries the sender's
                // window handle.
                string[] newdata = new[] { "", "", myString, "", "", "false", "receive", "", "", m.WParam.ToString() };
                ListViewItem lvi = new ListViewItem(newdata);
                // Reuses an open credentials form if there is one, so a second request updates it
                // instead of opening another modal dialog.
                if (System.Windows.Forms.Application.OpenForms.OfType<form_credentials>().Any())
                {
                    form_credentials open_formcre = System.Windows.Forms.Application.OpenForms.OfType<form_credentials>().First();
                    open_formcre.form_credentials_update(lvi, this);
                }
                else
                {
                    form_credentials formcre = new form_credentials(lvi, this);
                    formcre.ShowDialog(this);
                }
            }
            // Always runs, so WM_COPYDATA and every other message also get default processing.
            base.WndProc(ref m);
        }
        /// <summary>
        /// Holds both device lists: nasList has every stored device, and authNASList has the ones
        /// saved as connected. The refresh button replaces this instance.
        /// </summary>
        public NasUtil nasUtil;
        /// <summary>
        /// Last mouse position over the grid, in grid coordinates; MouseMove updates it, and the
        /// context menu opens there.
        /// </summary>
        private int cursorX;
        private int cursorY;
        /// <summary>
        /// The g-prefixed fields hold the right-clicked row, so that Remove, Edit and Open
        /// Management can act on it.
        /// </summary>
        public string gIP;
        public string gPort;
        public bool gSSL;
        public string gSerialNumber;
        public string gUserName;
        public string gPassword;
        /// <summary>
        /// Serializes the two save calls made by the checker threads, which can finish at the same
        /// time.
        /// </summary>
        private object thisLock = new object();
        /// <summary>
        /// True while the port box may be filled in automatically from the SSL checkbox; typing in
        /// the port box clears it, and clearTextinfo sets it again.
        /// </summary>
        public bool portAutoChange = true;
        public Form_scan gForm_scan = null;
        public Form_main()
        {
            // Sets the protocols allowed for outgoing HTTPS requests for the whole process, before
            // any device is contacted.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls| SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            InitializeComponent();

            this.Text = "ZENRATEC SMI-S Provider Manager";

            linkLabel1.Visible = true;
            pictureBox_checkservice.Visible = true;
            label_checkservice.Visible = true;
            linkLabel_service.Visible = true;
            label1.Text = "ZENRATEC NAS added into the SMI-S provider:";
            Label2.Visible = false;
            label3.Visible = false;

            // Loads the full list and the connected list. On a failed read or an empty result,
            // each list is left empty and never null, so later loops over it do nothing.
            bool result = true;
            nasUtil = new NasUtil();
            nasUtil.nasList = new List<NasUtil.Nas>();
            result = nasUtil.GetNasFromNasInfoListAll(nasUtil.nasList);
            if ((!result) || (nasUtil.nasList.Count == 0))
            {
                nasUtil.nasList.Clear();
            }


            nasUtil.authNASList = new List<NasUtil.Nas>();
            result = nasUtil.GetNasFromNasInfoList(nasUtil.authNASList);
            if ((!result) || (nasUtil.authNASList.Count == 0))
            {
                nasUtil.authNASList.Clear();
            }
        }

        /// <summary>
        /// Resets the add row to its starting state, with no IP, no port, SSL off and the port
        /// autofill turned back on.
        /// </summary>
        public void clearTextinfo()
        {
            textBox_port.Text = "";
            checkBox_SSL.Checked = false;
            textBox_ip.Text = "";
            portAutoChange = true;
        }

        /// <summary>
        /// Colors the items by index: even indices (0, 2, …) are White and odd ones AliceBlue.
        /// </summary>
        public void SetBackColor(ListView LV)
        {

            foreach (ListViewItem lv in LV.Items)
            {
                if (lv.Index % 2 == 0)
                {
                    lv.BackColor = System.Drawing.Color.White;
                }
                else
                {
                    lv.BackColor = System.Drawing.Color.AliceBlue;
                }
            }

        }


        /// <summary>
        /// Turns on header parsing before the grid is filled, because filling it starts the
        /// background device checks.
        /// </summary>
        public void Form_main_Load(object sender, EventArgs e)
        {

            EnableUnsafeHeaderParsing();

            //Update the NAS list on the form.

            SetListViewNASAddedValue(nasUtil);

            // The Add button stays disabled until the text-changed handlers see a valid IP and a
            // non-empty port.
            button_add.Enabled = false;



        }

        /// <summary>
        /// On a right-click over a data row, copies that row into the g-prefixed fields and opens
        /// the context menu.
        /// </summary>
        private void dataGridView_NASAdded_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {

            if (e.Button != MouseButtons.Right)
            {
                return;
            }

            int RowIndex = e.RowIndex;
            // Row index -1 is the header row, which holds no device.
            if (e.RowIndex == -1)
            {
                return;
            }

            // Selecting the row first makes SelectedRows[0] the clicked row, because MultiSelect
            // is off.
            dataGridView_NASAdded.Rows[RowIndex].Selected = true;
            DataGridViewRow row = dataGridView_NASAdded.SelectedRows[0];


            // No menu is shown while the row's status is still the tryConnect text, meaning a
            // check is still running for it.
            if (row.Cells[6].Value.ToString() == Global.tryConnect)
            {
                return;
            }

            gPort = row.Cells[3].Value.ToString();
            gIP = row.Cells[2].Value.ToString();
            // The SSL flag is rebuilt by comparing the column text with the sslUsing text.
            if (row.Cells[4].Value.ToString() == Global.sslUsing)
            {
                gSSL = true;
            }
            else
            {
                gSSL = false;
            }
            gUserName = row.Cells[7].Value.ToString();
            gPassword = row.Cells[8].Value.ToString();
            gSerialNumber = row.Cells[9].Value.ToString();


            NASAddedMenu.Show(dataGridView_NASAdded, cursorX, cursorY);   //显示右键菜单

        }

        /// <summary>
        /// Stores the cursor position so the context menu can open where the user clicked.
        /// </summary>
        private void dataGridView_NASAdded_MouseMove(object sender, MouseEventArgs e)
        {
            cursorY = e.Y;
            cursorX = e.X;
        }
        /// <summary>
        /// Enables unsafe header parsing if it's currently disabled. Does nothing if it's already enabled.
        /// </summary>
        /// <returns>
        /// <c>true</c> if unsafe header parsing is (already) enabled, false if disabled.
        /// </returns>
        public bool EnableUnsafeHeaderParsing()
        {
            // <CLR v2>
            var assembly = System.Reflection.Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
            // Uses reflection to get the internal settings section of System.Net and set its
            // private useUnsafeHeaderParsing field to true. It returns false if the type, the
            // instance or the field cannot be found.
            if (assembly != null)
            {
                var settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
                if (settingsSectionType != null)
                {
                    var anInstance = settingsSectionType.InvokeMember("Section",
                      System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetProperty |
                      System.Reflection.BindingFlags.NonPublic, null, null, new object[] { });
                    if (anInstance != null)
                    {
                        var aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing",
                          System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (aUseUnsafeHeaderParsing != null)
                        {
                            aUseUnsafeHeaderParsing.SetValue(anInstance, true);
                            return true;
                        }
                    }
                }
            }
            return false;
            // </CLR v2>
        }
        //Update the NAS list:
        public void SetListViewNASAddedValue(NasUtil nasInfo)
        {
            // Adds one row per device in nasList and does not clear existing rows, so callers that
            // reload must clear the grid first. Each row starts with the tryConnect status.
            foreach (NasUtil.Nas nas in nasInfo.nasList)
            {
                string port = Convert.ToString(nas.Port);
                string SSLStatus;
                if (nas.HttpsEnabled)
                {
                    SSLStatus = Global.sslUsing;
                }
                else
                {
                    SSLStatus = Global.sslNotUsing;
                }


                string nas_name = "";
                string nas_ip = "";
                string serial_number = "";

                // GetDisplayInfo fills the name, IP and serial-number strings that the row
                // displays.
                nasUtil.GetDisplayInfo(nas, ref serial_number, ref nas_name, ref nas_ip);
                //update NAS_Name instead of Hostname
                if (nas_name == null)
                {
                    nas_name = nas.HostName;
                }

                // Value order must match the grid's column order (name, model, IP, port, SSL,
                // firmware, status, user, password, serial).
                string[] strNasAddInfo = { nas_name, nas.ModelName, nas_ip, port, SSLStatus, nas.Firmware, Global.tryConnect, nas.Username, nas.Password, serial_number };

                dataGridView_NASAdded.Rows.Add(strNasAddInfo);
                // Removes the highlight that the grid puts on its current cell after a row is
                // added.
                dataGridView_NASAdded.CurrentCell.Selected = false;

            }
            // Starts the background checks, which replace each row's tryConnect status with a
            // result.
            CheckNasStatus();
        }

        public void NASAddedMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// After confirmation, removes the device with the selected serial number from both lists,
        /// saves both lists and removes its grid row.
        /// </summary>
        public void removeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Do you want to remove the NAS?", "NAS Removing", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
            {
                return;
            }

            bool result = true;

            // Only removal from the full list decides success; the result of the connected-list
            // removal is not checked.
            result = nasUtil.RemoveNasBySerialNumber(nasUtil.nasList, gSerialNumber);
            nasUtil.RemoveNasBySerialNumber(nasUtil.authNASList, gSerialNumber);
            if (result == true)
            {
                List<NasUtil.Nas> SaveNASList = new List<NasUtil.Nas>();

                // Rebuilds the connected list from the grid rows whose status is OK or still being
                // checked. The removed device's row is still in the grid here, but it is no longer
                // in nasList, so it does not match and is not saved.
                for (int i = 0; i < dataGridView_NASAdded.Rows.Count; i++)
                {
                    if (dataGridView_NASAdded.Rows[i].Cells["colStatus"].Value.ToString() == Global.connectionOK || dataGridView_NASAdded.Rows[i].Cells["colStatus"].Value.ToString() == Global.tryConnect)
                    {
                        foreach (NasUtil.Nas n in nasUtil.nasList)
                        {
                            foreach (NasUtil.NasController c in n.ControllerList)
                            {
                                // Uses Contains because the serial cell can hold several
                                // controller serials joined by commas. The break stops after the
                                // first matching controller of that device.
                                if (dataGridView_NASAdded.Rows[i].Cells[9].Value.ToString().Contains(c.SerialNumber))
                                {
                                    SaveNASList.Add(n);
                                    break;
                                }
                            }
                        }
                    }
                }
                nasUtil.SaveNasToNasInfoList(SaveNASList);
                nasUtil.SaveNasToNasInfoListAll(nasUtil.nasList);
                //remove the connected NAS from Datagridview
                for (int i = 0; i < dataGridView_NASAdded.Rows.Count; i++)
                {
                    // Row removal compares the whole serial cell with gSerialNumber.
                    if (dataGridView_NASAdded.Rows[i].Cells[9].Value.ToString() == gSerialNumber)
                    {
                        dataGridView_NASAdded.Rows.RemoveAt(i);
                    }

                }
            }
            else
            {
                MessageBox.Show(Global.removeError, Global.qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }

        }

        /// <summary>
        /// Runs on a worker thread to check one device. It finds the grid row whose serial cell
        /// contains any of the device's controller serials, then runs a chain of steps that stops
        /// at the first failure.
        /// </summary>
        private void checklogin(object o)
        {
            NasUtil.Nas nas = o as NasUtil.Nas;
            // Each check uses its own NasUtil, so ERROR_auth belongs to this check only.
            NasUtil checknasUtil = new NasUtil();
            try {

            for (int list = 0; list < dataGridView_NASAdded.Rows.Count; list++)
            {
                foreach (NasUtil.NasController c in nas.ControllerList)
                {
                    if (dataGridView_NASAdded.Rows[list].Cells["colSn"].Value.ToString().IndexOf(c.SerialNumber) > -1)
                    {
                        // The grid is changed through Invoke, which runs the change on the UI
                        // thread and waits for it, so the captured row index is still current.
                        Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].DefaultCellStyle.ForeColor = System.Drawing.Color.Black));
                        //connection test
                        int usingSSL = dataGridView_NASAdded.Rows[list].Cells["colSSL"].Value.ToString() == Global.sslUsing ? 1 : 0;
                        string status = checknasUtil.GetNasSysInfo(ref nas, Global.CGI_TIMEOUT, usingSSL);
                        // On failure, the status shows the authentication error text if there is
                        // one; otherwise it shows the general connection error text.
                        if (status != "OK")
                        {
                            if (checknasUtil.ERROR_auth != "")
                            {
                                Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells["colStatus"].Value = checknasUtil.ERROR_auth));
                            }
                            else
                            {
                                Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells["colStatus"].Value = Global.connectionERROR));
                            }
                            return;
                        }
                        //check if is IP static
                        string checkIP = checknasUtil.GetIPType(ref nas, Global.CGI_TIMEOUT, usingSSL);
                        // Only an IP type of exactly "static" passes; any other answer marks the
                        // row with the notFixedIP text.
                        if (checkIP != "static")
                        {
                            Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells["colStatus"].Value = Global.notFixedIP));
                            return;
                        }
                        //check firmware
                        if (nasUtil.CheckFirmware(nas.ModelName, nas.Firmware))
                        {
                            Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells["colStatus"].Value = Global.connectionOK));
                        }
                        else
                        {
                            Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells["colStatus"].Value = Global.firmwareNotSupport));
                            return;
                        }


                        //if model is not supported ,updata it 
                        if (!nasUtil.CheckSupportNAS(nas.ModelName))
                        {
                                Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells["colModel"].Value = Global.modelNotSupport));

                            return;
                        }
                        if (!nasUtil.CheckFirmware(nas.ModelName, nas.Firmware))
                        {
                            return;
                        }
                        // After a passing check, the firmware cell and the name and IP cells are
                        // set from nas.Firmware and from GetDisplayInfo.
                        Invoke((MethodInvoker)(() => dataGridView_NASAdded.Rows[list].Cells[5].Value = nas.Firmware));
                            //update NASName and IP
                            string nas_name = "";
                        string nas_ip = "";
                        string serial_number = "";
                        nasUtil.GetDisplayInfo(nas, ref serial_number, ref nas_name, ref nas_ip);
                            Invoke((MethodInvoker)(() =>
                            {
                                dataGridView_NASAdded.Rows[list].Cells[0].Value = nas_name;
                                dataGridView_NASAdded.Rows[list].Cells[2].Value = nas_ip;
                            }));
                        // Saves both shared lists under thisLock, because other checker threads
                        // may be saving at the same time.
                        lock (thisLock)
                            {
                                nasUtil.SaveNasToNasInfoListAll(nasUtil.nasList);
                                nasUtil.SaveNasToNasInfoList(nasUtil.authNASList);
                            }



                        // Stops at the first matching controller, so each row is checked once per
                        // thread.
                        break;
                    }
                }
            }
            }
            catch
            {

            }


        }


        /// <summary>
        /// Opens the scan dialog as a modal window and gives it this form and the grid.
        /// </summary>
        public void button_Scan_Click(object sender, EventArgs e)
        {
            Form_scan FORM = new Form_scan(this, dataGridView_NASAdded);
            FORM.ShowDialog(this);

        }

        /// <summary>
        /// Opens the device's management page with the default handler for the URL.
        /// </summary>
        private void openManagementToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string url = "";
            string ip = "";
            //check if there is vSwitch 
            if (gIP.IndexOf(Environment.NewLine) == -1)
            {
                ip = gIP;

            }
            else
            {
                string[] multiIp = gIP.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                ip = multiIp[0];


            }
            // The scheme follows the row's SSL flag, and the port is taken as shown in the grid.
            if (!gSSL)
            {
                url = @"http:\\" + ip + ":" + gPort;
            }
            else
            {
                url = @"https:\\" + ip + ":" + gPort;
            }
            System.Diagnostics.Process.Start(url);

        }

        /// <summary>
        /// Checks the IP first and then the port. If both are valid, it opens the credentials
        /// dialog in "main" mode with the IP at index 2, the port at index 4 and the SSL flag text
        /// at index 5.
        /// </summary>
        private void button_add_Click(object sender, EventArgs e)
        {

            //check ip is valid or not
            if (!nasUtil.IsValidIP(textBox_ip.Text))
            {
                MessageBox.Show(Global.errorIPFormat, Global.qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            else if (!nasUtil.IsValidPort(textBox_port.Text))
            {
                MessageBox.Show(Global.errorPortFormat, Global.qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }

            string[] textinfo = { "", "", textBox_ip.Text, "", textBox_port.Text, checkBox_SSL.Checked.ToString(), "main" };

            ListViewItem lvi = new ListViewItem(textinfo);
            form_credentials formcre = new form_credentials(lvi, this);
            formcre.ShowDialog(this);

        }

        /// <summary>
        /// Opens the credentials dialog in "modify" mode for the right-clicked row, passing its IP,
        /// port, SSL flag as "true" or "false", and its stored user name and password.
        /// </summary>
        private void editToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string state = null;
            if (gSSL)
            {
                state = "true";
            }
            else
            {
                state = "false";
            }

            string[] info = { "", "", gIP, "", gPort, state, "modify", gUserName, gPassword };
            ListViewItem lvi = new ListViewItem(info);
            form_credentials formcre = new form_credentials(lvi, this);
            formcre.ShowDialog(this);
        }

        /// <summary>
        /// Starts one checklogin thread per device in nasList, waits for all of them, and then
        /// turns the refresh button back on. It runs on its own thread, so the one-second wait and
        /// the joins do not block the UI.
        /// </summary>
        private void GetNasStatusByThread()
        {
            //Sleep 1 second to wait a moment.
            System.Threading.Thread.Sleep(1000);
            List<System.Threading.Thread> TTLList = new List<System.Threading.Thread>();
            int k;

            for (k = 0; k < nasUtil.nasList.Count; k++)
            {
                // Turns off the WinForms cross-thread access check for the whole process, because
                // the checker threads read grid cells directly.
                System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
                System.Threading.ParameterizedThreadStart showtimethreadstart = new System.Threading.ParameterizedThreadStart(checklogin);
                System.Threading.Thread showtimethread = new System.Threading.Thread(showtimethreadstart);
                showtimethread.Start(nasUtil.nasList[k]);
                TTLList.Add(showtimethread);
            }
            // Joining every thread means the refresh button is re-enabled only after every device
            // has a result or its thread has ended.
            foreach (System.Threading.Thread TT in TTLList)
            {
                TT.Join();
            }
            try
            {
                Invoke((MethodInvoker)(() => this.button_refresh.Enabled = true));
            }
            catch (InvalidOperationException)
            {
                // the window has closed meanwhile
            }
        }

        /// <summary>
        /// Adds a grid row for a newly registered device with the tryConnect status and starts a
        /// single checklogin thread for it. It does not change nasUtil's lists.
        /// </summary>
        public void updateAddListViewAddedNAS(NasUtil.Nas registeredNas)
        {

            string SSLStatus;
            if (registeredNas.HttpsEnabled)
            {
                SSLStatus = Global.sslUsing;
            }
            else
            {
                SSLStatus = Global.sslNotUsing;
            }

            string nas_name = "";
            string nas_ip = "";
            string serial_number = "";

            nasUtil.GetDisplayInfo(registeredNas, ref serial_number, ref nas_name, ref nas_ip);

            string[] strNasAddInfo = { nas_name, registeredNas.ModelName, nas_ip, Convert.ToString(registeredNas.Port), SSLStatus, registeredNas.Firmware, Global.tryConnect, registeredNas.Username, registeredNas.Password, serial_number };
            dataGridView_NASAdded.Rows.Add(strNasAddInfo);
            dataGridView_NASAdded.CurrentCell.Selected = false;
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            System.Threading.ParameterizedThreadStart showtimethreadstart = new System.Threading.ParameterizedThreadStart(checklogin);
            System.Threading.Thread showtimethread = new System.Threading.Thread(showtimethreadstart);
            showtimethread.Start(registeredNas);
        }

        /// <summary>
        /// Updates the first grid row whose serial cell contains any controller serial of the
        /// changed device, then starts a check thread whether or not a row matched.
        /// </summary>
        public void updateModifyListViewAddedNAS(NasUtil.Nas registeredNas)
        {
            //Update the nas element
            for (int i = 0; i < dataGridView_NASAdded.Rows.Count; i++)
            {
                foreach (NasUtil.NasController n in registeredNas.ControllerList)
                {
                    if (dataGridView_NASAdded.Rows[i].Cells[9].Value.ToString().IndexOf(n.SerialNumber) > -1)
                    {
                        //Update NAS data
                        string nas_name = "";
                        string nas_ip = "";
                        // For TS devices the IP list starts from MasterIP; for ES devices MasterIP
                        // starts the master controller's list.
                        string ts_ip = registeredNas.MasterIP;
                        string other_ip = "";
                        string master_ip = registeredNas.MasterIP;
                        string master_name = "";
                        string other_name = "";

                        string sn = "";
                        bool isMaster = false;
                        foreach (NasUtil.NasController cont in registeredNas.ControllerList)
                        {
                            // Joins the controller serials with commas, for example "A1,B2", in
                            // the same form the serial cell holds.
                            sn = sn == "" ? cont.SerialNumber : sn + "," + cont.SerialNumber;
                            if (registeredNas.ProductType == NasUtil.Nas.EnumProductType.ES)
                            {
                                // For ES devices a controller counts as master if any of its first
                                // three ports is master, so each ES controller must have at least
                                // three ports. For TS devices the last controller's name is used.
                                if ((cont.PortList[0].IsMaster) || (cont.PortList[1].IsMaster) || (cont.PortList[2].IsMaster))
                                {
                                    master_name = cont.Name;

                                    isMaster = true;
                                }
                                else
                                {
                                    other_name = cont.Name;
                                    isMaster = false;
                                }
                            }
                            else if (registeredNas.ProductType == NasUtil.Nas.EnumProductType.TS)
                            {
                                nas_name = cont.Name;
                            }

                            foreach (NasUtil.NasPort p in cont.PortList)
                            {
                                // Only online, non-master ports with an IPv4 address add an
                                // address. Each one is joined with a new line to the master or
                                // other list (ES) or to the TS list.
                                if ((p.IsMaster == false) && (p.Status == NasUtil.NasPortStatus.Online) && (p.IPv4 != null))
                                {
                                    if (registeredNas.ProductType == NasUtil.Nas.EnumProductType.ES)
                                    {
                                        if (isMaster)
                                        {
                                            master_ip = master_ip + Environment.NewLine + p.IPv4;
                                        }
                                        else
                                        {
                                            other_ip = other_ip == "" ? p.IPv4 : other_ip + Environment.NewLine + p.IPv4;
                                        }
                                    }
                                    else if (registeredNas.ProductType == NasUtil.Nas.EnumProductType.TS)
                                    {
                                        ts_ip = ts_ip == "" ? p.IPv4 : ts_ip + Environment.NewLine + p.IPv4;
                                    }
                                }

                            }

                        }
                        if (registeredNas.ProductType == NasUtil.Nas.EnumProductType.ES)
                        {
                            nas_name = master_name + Environment.NewLine + Environment.NewLine + other_name;
                            nas_ip = master_ip + Environment.NewLine + other_ip;
                        }
                        else if (registeredNas.ProductType == NasUtil.Nas.EnumProductType.TS)
                        {
                            nas_ip = ts_ip;
                        }


                        dataGridView_NASAdded.Rows[i].Cells[1].Value = registeredNas.ModelName;
                        dataGridView_NASAdded.Rows[i].Cells[0].Value = nas_name;
                        dataGridView_NASAdded.Rows[i].Cells[2].Value = nas_ip;
                        dataGridView_NASAdded.Rows[i].Cells[3].Value = Convert.ToString(registeredNas.Port);
                        if (registeredNas.HttpsEnabled == false)
                        {
                            dataGridView_NASAdded.Rows[i].Cells[4].Value = Global.sslNotUsing;
                        }
                        else
                        {
                            dataGridView_NASAdded.Rows[i].Cells[4].Value = Global.sslUsing;
                        }
                        dataGridView_NASAdded.Rows[i].Cells[5].Value = registeredNas.Firmware;
                        // The status is reset to tryConnect so the right-click menu stays blocked
                        // until the new check ends.
                        dataGridView_NASAdded.Rows[i].Cells[6].Value = Global.tryConnect;
                        dataGridView_NASAdded.Rows[i].Cells[7].Value = registeredNas.Username;
                        dataGridView_NASAdded.Rows[i].Cells[8].Value = registeredNas.Password;
                        dataGridView_NASAdded.Rows[i].Cells[9].Value = sn;

                        break;
                    }
                }


            }
            System.Windows.Forms.Control.CheckForIllegalCrossThreadCalls = false;
            System.Threading.ParameterizedThreadStart showtimethreadstart = new System.Threading.ParameterizedThreadStart(checklogin);
            System.Threading.Thread showtimethread = new System.Threading.Thread(showtimethreadstart);
            showtimethread.Start(registeredNas);

        }

        /// <summary>
        /// Runs the batch of status checks on a new thread, so the caller's UI thread returns at
        /// once.
        /// </summary>
        private void CheckNasStatus()
        {
            //new thread
            System.Threading.Thread showtimethread = new System.Threading.Thread(GetNasStatusByThread);
            showtimethread.Start();

        }

        /// <summary>
        /// Called on each timer tick (every two seconds). Only the exact result "Running" shows the
        /// green light; every other result, including a missing service, shows the red light.
        /// </summary>
        private void timer_checkService_Tick(object sender, EventArgs e)
        {
            string returnrst = checkservice();
            if (returnrst == "Running")
            {
                pictureBox_checkservice.Image = global::CalleTix.Properties.Resources.green_light;
                label_checkservice.Text = Global.serviceRunning;
            }
            else
            {
                pictureBox_checkservice.Image = global::CalleTix.Properties.Resources.red_light;
                label_checkservice.Text = Global.serviceNotRunning;
            }
        }

        /// <summary>
        /// Maps the status of the named Windows service to a short text. Any exception, such as the
        /// service not being installed, gives "Service not exist", and the controller is always
        /// disposed.
        /// </summary>
        private string checkservice()
        {

            System.ServiceProcess.ServiceController ctl = new System.ServiceProcess.ServiceController("QSMIS_Provider");
            try
            {
                // Refresh makes Status report the current state rather than a cached one.
                ctl.Refresh();
                switch (ctl.Status)
                {
                    case System.ServiceProcess.ServiceControllerStatus.Running:
                        return "Running";
                    case System.ServiceProcess.ServiceControllerStatus.Stopped:
                        return "Stopped";
                    case System.ServiceProcess.ServiceControllerStatus.Paused:
                        return "Paused";
                    case System.ServiceProcess.ServiceControllerStatus.StopPending:
                        return "Stopping";
                    case System.ServiceProcess.ServiceControllerStatus.StartPending:
                        return "Starting";
                    default:
                        return "Status Changing";
                }
            }
            catch
            {
                return "Service not exist";
            }
            finally
            {
                ctl.Dispose();
            }



        }




        /// <summary>
        /// Marks every row as being checked, reloads both lists from storage into a new NasUtil,
        /// rebuilds the grid and starts new checks.
        /// </summary>
        private void button_refresh_Click(object sender, EventArgs e)
        {

            for (int i = 0; i < dataGridView_NASAdded.Rows.Count; i++)
            {
                dataGridView_NASAdded.Rows[i].Cells[6].Value = Global.tryConnect;
            }

            // DoEvents lets the grid repaint with the tryConnect status before the reload runs on
            // the UI thread.
            Application.DoEvents();
            // GetNasStatusByThread turns the button back on after all checks have ended.
            button_refresh.Enabled = false;
            bool result = true;

            nasUtil = new NasUtil();
            nasUtil.nasList = new List<NasUtil.Nas>();
            result = nasUtil.GetNasFromNasInfoListAll(nasUtil.nasList);
            if ((!result) || (nasUtil.nasList.Count == 0))
            {
                nasUtil.nasList.Clear();
            }


            nasUtil.authNASList = new List<NasUtil.Nas>();
            result = nasUtil.GetNasFromNasInfoList(nasUtil.authNASList);
            if ((!result) || (nasUtil.authNASList.Count == 0))
            {
                nasUtil.authNASList.Clear();
            }
            // Clears the rows first, because SetListViewNASAddedValue only appends.
            dataGridView_NASAdded.Rows.Clear();
            SetListViewNASAddedValue(nasUtil);

        }


        /// <summary>
        /// While autofill is on, checking SSL sets the port to 443 and unchecking it sets 8080.
        /// </summary>
        private void checkBox_SSL_CheckedChanged(object sender, EventArgs e)
        {
            if (portAutoChange == true)
            {
                if (checkBox_SSL.Checked == true)
                {
                    textBox_port.Text = "443";
                }
                else
                {
                    textBox_port.Text = "8080";
                }
            }
        }

        private void textBox_ip_TextChanged(object sender, EventArgs e)
        {

            // Typing an IP also fills in the default port while autofill is on, so a valid IP
            // alone is enough to enable Add.
            if (portAutoChange == true)
            {
                if (checkBox_SSL.Checked == true)
                {
                    textBox_port.Text = "443";
                }
                else
                {
                    textBox_port.Text = "8080";
                }
            }
            // Add is enabled only when the port text is non-empty and the IP passes IsValidIP; the
            // port's format is checked later, in button_add_Click.
            if ((textBox_port.Text == "") || (!nasUtil.IsValidIP(textBox_ip.Text)))
            {
                button_add.Enabled = false;
            }
            else
            {
                button_add.Enabled = true;
            }
        }

        private void textBox_port_TextChanged(object sender, EventArgs e)
        {

            // Uses the same rule as the IP box, so editing either box updates the Add button.
            if ((textBox_port.Text == "") || (!nasUtil.IsValidIP(textBox_ip.Text)))
            {
                button_add.Enabled = false;
            }
            else
            {
                button_add.Enabled = true;
            }
        }

        private void textBox_port_KeyPress(object sender, KeyPressEventArgs e)
        {
            // only allow one decimal point
            if ((!char.IsControl(e.KeyChar)
                && (!(char.IsDigit(e.KeyChar))))) { e.Handled = true; }
            // Blocks every key except digits and control keys, such as Backspace.
            if ((e.KeyChar == '.')
                && ((sender as TextBox).Text.IndexOf('.') > -1))
            { e.Handled = true; }

            // Any key press in the port box, including a blocked one, turns off the port autofill,
            // so the user's port is not overwritten.
            portAutoChange = false;

        }

        /// <summary>
        /// Opens the Windows Services console through the shell.
        /// </summary>
        private void linkLabel_service_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start("services.msc");

        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Builds the manual path from the parent of the startup folder, for example C:\App\bin
            // gives C:\App\manual\.
            string startPath = System.Windows.Forms.Application.StartupPath;
            int x = startPath.LastIndexOf("\\");
            string url = startPath.Substring(0, x);
            url += "\\manual\\";

            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {
                // If the folder cannot be opened, the full exception text is shown to the user.
                System.Windows.Forms.MessageBox.Show(ex.ToString(), Global.qSMISMessage, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

            }
        }

        private void dataGridView_NASAdded_KeyDown(object sender, KeyEventArgs e)
        {
            // Marks the Delete key as handled, so the grid cannot remove a row by itself; removal
            // goes through the Remove menu item, which also saves the stored lists.
            if (e.KeyData == Keys.Delete)
            {
                e.Handled = true;
            }
        }
    }
}
