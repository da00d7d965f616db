/*
 * Lets the user pick a NAS found by broadcasting on the network and pass it to the credentials
 * dialog. On load it asks NasUtil which interface addresses are accepted or denied, shows them in
 * the label, and starts one background thread per accepted address running BroadcastAllAdapter.
 * Each device found comes back through ShowNasInfo, which queues a row onto the UI thread. On
 * closing, the form clears threadIndex.runIndex, joins every scan thread, and only then removes
 * itself from form_main.gForm_scan.
 */
using ZENRATEC.NASInfo;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace CalleTix
{
    public partial class Form_scan : Form
    {
        /// <summary>
        /// The main window: this form registers itself there while open and uses its SetBackColor
        /// after each row.
        /// </summary>
        private Form_main form_main;
        private NasUtil nasUtil = new NasUtil();
        /// <summary>
        /// Kept so FormClosing can join every thread it started.
        /// </summary>
        private List<Thread> scanThreads = new List<Thread>();

        public Form_scan(Form_main form_main, DataGridView dataGridView)
        {
            InitializeComponent();
            this.form_main = form_main;
        }

        private void Form_scan_Load(object sender, EventArgs e)
        {
            // Set here and cleared at the end of FormClosing.
            form_main.gForm_scan = this;

            List<string> acceptIPList = new List<string>();
            List<string> denyIPList = new List<string>();
            nasUtil.CheckNetworkInterface(acceptIPList, denyIPList);
            // With no accepted interface, no scan starts. The label tells apart having no
            // interface at all (both lists empty) from having only denied ones.
            if (acceptIPList.Count == 0)
            {
                label_interface.Text = (denyIPList.Count == 0) ? Global.noNetwork : Global.noNetworkInterface;
                return;
            }

            label_interface.Text = Global.partialNetworkInterfaceAccept + string.Join(", ", acceptIPList);
            if (denyIPList.Count > 0)
            {
                label_interface.Text += Environment.NewLine + Global.partialNetworkInterfaceDeny + string.Join(", ", denyIPList)
                    + Environment.NewLine + Global.partialNetworkInterfaceCheck;
            }

            // One thread a network interface; each adds what it finds through showNasInfo.
            nasUtil.showNasInfo = new NasUtil.functionPointer(ShowNasInfo);
            // Raised before any thread starts; FormClosing lowers it before joining them.
            threadIndex.runIndex = true;
            foreach (string ip in acceptIPList)
            {
                Thread scanThread = new Thread(new ParameterizedThreadStart(nasUtil.BroadcastAllAdapter));
                scanThread.IsBackground = true;
                // The interface address reaches BroadcastAllAdapter as its object argument.
                scanThread.Start(ip);
                scanThreads.Add(scanThread);
            }
        }

        /// <summary>
        /// Runs on a scan thread. BeginInvoke returns without waiting, so a scan thread never
        /// blocks on the UI thread while that thread sits in Join in FormClosing.
        /// </summary>
        private void ShowNasInfo(NasUtil.SearchConfig sconfig)
        {
            BeginInvoke(new Action(() =>
            {
                string model = sconfig.modelName;
                string firmware = sconfig.sfirmware;
                // An unsupported model or firmware is still listed, with a note appended, e.g.
                // "TS-231" becomes "TS-231 " plus modelNotSupport1.
                if (!nasUtil.CheckSupportNAS(sconfig.modelName))
                {
                    model = model + " " + Global.modelNotSupport1;
                }
                if (!nasUtil.CheckFirmware(sconfig.modelName, sconfig.sfirmware))
                {
                    firmware = firmware + " " + Global.firmwareNotSupport1;
                }

                // Sub-items 4 to 6 are for form_credentials: no port yet, no SSL, and where it comes from.
                listView_nas.Items.Add(new ListViewItem(new[] { sconfig.name, model, sconfig.IP, firmware, "", "False", "scan" }));
                form_main.SetBackColor(listView_nas);
            }));
        }

        /// <summary>
        /// Shared by the Add button and a double-click on the list. With MultiSelect off,
        /// SelectedItems[0] is the only selection, and nothing happens when none is selected.
        /// </summary>
        private void button_add_Click(object sender, EventArgs e)
        {
            if (listView_nas.SelectedItems.Count == 0)
            {
                return;
            }

            form_credentials formcre = new form_credentials(listView_nas.SelectedItems[0], form_main);
            // The dialog sets OK only after a NAS is saved; cancelling or a failed registration
            // leaves this list open.
            if (formcre.ShowDialog(this) == DialogResult.OK)
            {
                Close();
            }
        }

        private void Form_scan_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Join blocks the UI thread until each scan thread has returned.
            threadIndex.runIndex = false;
            foreach (Thread scanThread in scanThreads)
            {
                scanThread.Join();
            }
            form_main.gForm_scan = null;
        }
    }
}
